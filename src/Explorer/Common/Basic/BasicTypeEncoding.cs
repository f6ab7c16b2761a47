using System;

namespace Common
{
  /// <summary>
  /// Returns base-64 string encodings for the basic types.  Sizes are
  /// recorded by conventions in the network layer.
  /// 
  /// We can consider altering the encoding type later and compressing the
  /// representation if we want to reduce the message bit-length.
  /// </summary>
  public static class BasicTypeEncoding
  {
    #region Encode types
    public static string Encode(bool b)
    {
      return b ? "1" : "0";
    }
    
    /// <summary>
    /// Four bytes are always 8 base-64 characters with padding, and the decoders rely on these
    /// fixed widths. Byte order is the machine's, so both ends must share it.
    /// </summary>
    public static string Encode(int i)
    {
      return Convert.ToBase64String(BitConverter.GetBytes(i));
    }

    public static string Encode(float f)
    {
      return Convert.ToBase64String(BitConverter.GetBytes(f));
    }

    public static string Encode(double d)
    {
      // Eight bytes give 12 characters.
      return Convert.ToBase64String(BitConverter.GetBytes(d));
    }
    
    public static string Encode(string i)
    {
      // An 8-character length prefix, then the raw text. The length counts chars.
      return Encode(i.Length) + i;
    }

    public static string Encode(Vector3d v3d)
    {
      string vec3 = string.Empty;

      for (int i = 0; i < 3; i++)
      {
        vec3 += Convert.ToBase64String(BitConverter.GetBytes(v3d[i]));
      }

      return vec3;
    }

    public static string Encode(UnityEngine.Quaternion q)
    {
      string quat = string.Empty;

      for (int i = 0; i < 4; i++)
      {
        quat += Convert.ToBase64String(BitConverter.GetBytes(q[i]));
      }

      return quat;
    }

    #endregion
    
    #region Decode Types

    public static bool DecodeToBoolean(string s)
    {
      // Anything other than "0" decodes as true.
      return s == "0" ? false : true;
    }

    public static int DecodeToInteger(string s)
    {
      return BitConverter.ToInt32(Convert.FromBase64String(s), 0);
    }

    public static float DecodeToSingle(string s)
    {
      return BitConverter.ToSingle(Convert.FromBase64String(s), 0);
    }

    public static double DecodeToDouble(string s)
    {
      return BitConverter.ToDouble(Convert.FromBase64String(s), 0);
    }
    
    public static string DecodeToString(string s)
    {
      int len = DecodeToInteger(s.Substring(0, 8));

      // Characters after len are ignored.
      return s.Substring(8, len);
    }

    public static Vector3d DecodeToVector3d(string s)
    {
      Vector3d v3d = Vector3d.zero;
      // Three 12-character doubles, 36 characters in all.
      int len = 12;
      for (int i = 0; i < 3; i++)
      {
        //we are expecting 3 12-byte strings of base-64
        v3d[i] = BitConverter.ToDouble(Convert.FromBase64String(s.Substring(i * len, len)), 0);
      }

      return v3d;
    }

    public static UnityEngine.Quaternion DecodeToQuaternion(string s)
    {
      UnityEngine.Quaternion q = UnityEngine.Quaternion.identity;
      for (int i = 0; i < 4; i++)
      {
        //we are expecting 4 8-byte strings of base-64
        q[i] = BitConverter.ToSingle(Convert.FromBase64String(s.Substring(i * 8, 8)), 0);
      }

      return q;
    }
    #endregion
  }
}
