/*
 * A double-precision 4-vector with a length and casts to and from Vector3.
 */
namespace Ranger
{
	public struct Vector4
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public Vector4(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public double magnitude
		{
			get { return System.Math.Sqrt(x * x + y * y + z * z + w * w); }
		}

		public static explicit operator Vector3(Vector4 a)
		{
			// Drops w.
			return new Vector3(a.x, a.y, a.z);
		}

		public static explicit operator Vector4(Vector3 a)
		{
			// w is set to 0; casting back to Vector3 gives the same x, y and z.
			return new Vector4(a.x, a.y, a.z, 0);
		}
	}
}
