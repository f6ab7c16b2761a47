/*
 * A double-precision 3-vector with arithmetic, the cross product and exact equality. It converts
 * explicitly to UnityEngine.Vector3 as floats, and both ways with Vector3d.
 */
namespace Ranger
{
	public struct Vector3
	{
		public double x;
		public double y;
		public double z;

		/// <summary>
		/// z defaults to 0, so a call with two arguments makes a vector in the xy plane.
		/// </summary>
		public Vector3(double x, double y, double z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1, 1, 1); }
		}

		public double magnitude
		{
			get { return System.Math.Sqrt(x * x + y * y + z * z); }
		}

		public Vector3 normalized
		{
			// Multiplies by 1 / magnitude, so a zero vector gives NaN components, from 0 times
			// infinity.
			get { return this * (1 / magnitude); }
		}

		// True if any component is not zero
		public bool any
		{
			get { return x != 0 || y != 0 || z != 0; }
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			// Right-handed: Cross((1, 0, 0), (0, 1, 0)) = (0, 0, 1).
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public override string ToString()
		{
			return string.Format("{0:g}, {1:g}, {2:g}", x, y, z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, double b)
		{
			return new Vector3(a.x * b, a.y * b, a.z * b);
		}

		public static Vector3 operator *(double a, Vector3 b)
		{
			return b * a;
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			// Components are compared exactly, with no tolerance; any NaN component makes == false
			// and != true.
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public static explicit operator UnityEngine.Vector3(Vector3 a)
		{
			// Each component is narrowed to float.
			return new UnityEngine.Vector3((float)a.x, (float)a.y, (float)a.z);
		}

		public static explicit operator Vector3(Vector3d a)
		{
			return new Vector3(a.x, a.y, a.z);
		}

		public static explicit operator Vector3d(Vector3 a)
		{
			return new Vector3d(a.x, a.y, a.z);
		}
	}
}
