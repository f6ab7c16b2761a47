/*
 * A double-precision 3-vector with just enough operations for length, normalising, linear
 * interpolation and an explicit conversion to Ranger.Vector3.
 */
namespace Precise
{
	public struct Double3
	{
		public double x;
		public double y;
		public double z;

		public Double3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public double magnitude
		{
			get { return System.Math.Sqrt(x * x + y * y + z * z); }
		}

		public Double3 normalized
		{
			// Divides by magnitude, so a zero vector gives NaN components.
			get { return this / magnitude; }
		}

		public static Double3 Lerp(Double3 a, Double3 b, double c)
		{
			// c is not clamped: 0 gives a, 1 gives b, and 2 extrapolates to 2b - a.
			return a * (1.0 - c) + b * c;
		}

		public override string ToString()
		{
			return string.Format("{0:g}, {1:g}, {2:g}", x, y, z);
		}

		public static Double3 operator +(Double3 a, Double3 b)
		{
			return new Double3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Double3 operator *(Double3 a, double b)
		{
			return new Double3(a.x * b, a.y * b, a.z * b);
		}

		public static Double3 operator /(Double3 a, double b)
		{
			return new Double3(a.x / b, a.y / b, a.z / b);
		}

		public static explicit operator Ranger.Vector3(Double3 a)
		{
			return new Ranger.Vector3(a.x, a.y, a.z);
		}
	}
}
