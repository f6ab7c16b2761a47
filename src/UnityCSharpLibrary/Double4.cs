/*
 * Four-component double-precision vector used both as a homogeneous point or direction and as a
 * carrier for quaternions. It converts to and from Double3, Quaternion, Unity's Vector4 and
 * Quaternion, Ranger's Vector3 and Vector4, and a comma-separated text form. Arithmetic operators
 * act on all four components, while Dot, SqrMagnitude, Magnitude, Normalized and AngleBetween use
 * only x, y and z. Conversions from three-component types set w to 0, conversions to them drop w,
 * and conversions to Unity types narrow each component to float.
 */
using System;
using System.Globalization;

namespace Precise {
	public struct Double4 : IEquatable<Double4> {
		public double x;
		public double y;
		public double z;
		public double w;

		public Double4(double x, double y, double z, double w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Double4 zero = new Double4(0d, 0d, 0d, 0d);
		/// <summary>
		/// Affine variants carry w = 1 as homogeneous points.
		/// </summary>
		public static Double4 zeroAffine = new Double4(0d, 0d, 0d, 1d);
		public static Double4 one = new Double4(1d, 1d, 1d, 1d);
		public static Double4 i = new Double4(1d, 0d, 0d, 0d);
		public static Double4 j = new Double4(0d, 1d, 0d, 0d);
		public static Double4 k = new Double4(0d, 0d, 1d, 0d);
		public static Double4 iAffine = new Double4(1d, 0d, 0d, 1d);
		public static Double4 jAffine = new Double4(0d, 1d, 0d, 1d);
		public static Double4 kAffine = new Double4(0d, 0d, 1d, 1d);

		// construction
		
		// Double4 <-> double[4]
		public static Double4 FromDoubles(double x, double y, double z, double w) {
			return new Double4(x, y, z, w);
		}
		public static Double4 FromDoubleArray(double[] a) {
			return new Double4(a[0], a[1], a[2], a[3]);
		}
		public double[] ToDoubleArray() {
			return new double[] {x, y, z, w};
		}
		
		// Double4 <-> Double3
		public static Double4 FromDouble3(Double3 a) {
			return new Double4(a.x, a.y, a.z, 0d);
		}
		public Double3 ToDouble3() {
			return new Double3(x, y, z);
		}

		// Double4 <-> Quaternion
		public static Double4 FromQuaternion(Quaternion a) {
			// The scalar part a goes to x and i, j, k go to y, z, w, whereas the Unity quaternion
			// conversion keeps its scalar w in w.
			return new Double4(a.a, a.i, a.j, a.k);
		}
		public Quaternion ToQuaternion() {
			return new Quaternion(x, y, z, w);
		}

		// Double4 <-> UnityEngine.Vector4
		public static Double4 FromUnityVector4(UnityEngine.Vector4 a) {
			return new Double4(a.x, a.y, a.z, a.w);
		}
		public UnityEngine.Vector4 ToUnityVector4() {
			return new UnityEngine.Vector4((float)x, (float)y, (float)z, (float)w);
		}
		
		// Double4 <-> UnityEngine.Quaternion
		public static Double4 FromUnityQuaternion(UnityEngine.Quaternion a) {
			return new Double4(a.x, a.y, a.z, a.w);
		}
		public UnityEngine.Quaternion ToUnityQuaternion() {
			return new UnityEngine.Quaternion((float)x, (float)y, (float)z, (float)w);
		}
		
		// Double4 <-> Ranger.Vector3
		public static Double4 FromRangerVector3(Ranger.Vector3 a) {
			return new Double4(a.x, a.y, a.z, 0d);
		}
		public Ranger.Vector3 ToRangerVector3() {
			return new Ranger.Vector3(x, y, z);
		}
		
		// Double4 <-> Ranger.Vector4
		public static Double4 FromRangerVector4(Ranger.Vector4 a) {
			return new Double4(a.x, a.y, a.z, a.w);
		}
		public Ranger.Vector4 ToRangerVector4() {
			return new Ranger.Vector4(x, y, z, w);
		}

		// Double4 <-> string
		public static Double4 FromString(string a) {
			// Needs exactly four comma-separated parts, or it throws ArgumentException. Each part
			// is trimmed and parsed with the invariant culture, so "1, 2.5, -3, 0" gives (1, 2.5,
			// -3, 0), and a bad part throws from Double.Parse.
			string[] comps = a.Split(new char[] {','});
			if (comps.Length != 4) {
				throw new ArgumentException();
			}
			
			double[] parts = new double[4];
			for (int i = 0; i < 4; i++) {
				parts[i] = Double.Parse(comps[i].Trim(), CultureInfo.InvariantCulture);
			}
			
			return Double4.FromDoubleArray(parts);
		}
		public override string ToString() {
			// Writes the same comma-separated layout that FromString reads, using the invariant
			// culture regardless of locale.
			return String.Format(CultureInfo.InvariantCulture, "{0:g}, {1:g}, {2:g}, {3:g}", x, y, z, w);
		}
		
		// Methods
		public double this [int index] {
			get {
				// Read-only; only indices 0 to 3 are valid, and any other index throws
				// IndexOutOfRangeException.
				switch (index) {
				case 0:
					return this.x;
				case 1:
					return this.y;
				case 2:
					return this.z;
				case 3:
					return this.w;
				default:
					throw new IndexOutOfRangeException();
				}
			}
		}
		
		// IEquatable
		public override int GetHashCode() {
			// Multiplication binds tighter than XOR, so this is x ^ (3·y) ^ (5·z) ^ (7·w) on the
			// component hashes.
			return x.GetHashCode() ^ 3 * y.GetHashCode() ^ 5 * z.GetHashCode() ^ 7 * w.GetHashCode();
		}
		public override bool Equals(object b) {
			return Equals((Double4)b);
		}
		public bool Equals(Double4 b) {
			// Exact component comparison, so a vector holding NaN is not equal to itself under ==
			// either.
			return x == b.x && y == b.y && z == b.z && w == b.w;
		}
		
		// Dot
		public static double Dot(Double4 a, Double4 b) {
			// Uses x, y and z only; w does not contribute.
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}
		public double Dot(Double4 b) {
			return Dot(this, b);
		}
		
		// SqrMagnitude
		public static double SqrMagnitude(Double4 a) {
			return a.x * a.x + a.y * a.y + a.z * a.z;
		}
		public double sqrMagnitude {
			get {
				return SqrMagnitude(this);
			}
		}
		
		// Magnitude
		public static double Magnitude(Double4 a) {
			return Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
		}
		public double magnitude {
			get {
				return Magnitude(this);
			}
		}

		// Normalized
		public static Double4 Normalized(Double3 a) {
			// Divides the three-component part by its magnitude, and the explicit conversion back
			// sets w to 0.
			return (Double4)(a / a.magnitude);
		}
		public Double4 normalized {
			get {
				return Normalized((Double3)this);
			}
		}
		
		// Project
		public static Double4 Project(Double4 a, Double4 b) {
			// Scales all four components of b by (a·b)/|b|² over x, y, z; a = (3,4,0,0) and b =
			// (1,0,0,0) give (3,0,0,0), and a zero b gives NaN components.
			return b * Double4.Dot(a, b) / SqrMagnitude(b);
		}
		public Double4 Project(Double3 b) {
			return Project(this, (Double4)b);
		}

		// Angle
		public static double AngleBetween(Double4 a, Double4 b) {
			// The cosine is clamped to [-1, 1] so rounding cannot push it outside Acos's domain; a
			// zero-length input still yields NaN.
			return Math.Acos(Math.Max(Math.Min(Dot(a, b) / (Magnitude(a) * Magnitude(b)), 1), -1));
		}
		public double AngleBetween(Double4 b) {
			return AngleBetween(this, b);
		}

		// Lerp
		public static Double4 Lerp(Double4 a, Double4 b, double c) {
			// c is not clamped: 0 gives a, 1 gives b, and 2 extrapolates to 2b − a.
			return (a) * (1.0 - c) + (b) * c;
		}
		public Double4 Lerp(Double4 b, double c) {
			return Lerp(this, b, c);
		}

		// Tests
		public static void Test() {
		}
		
		// Operators

		// direct conversion
		public static explicit operator Double4(double[] a) {
			return FromDoubleArray(a);
		}
		public static explicit operator double[](Double4 a) {
			return a.ToDoubleArray();
		}
		public static explicit operator Double4(Double3 a) {
			return FromDouble3(a);
		}
		/// <summary>
		/// Implicit, so any Double4 passes silently where a Double3 is expected, losing w.
		/// </summary>
		public static implicit operator Double3(Double4 a) {
			return a.ToDouble3();
		}
		public static implicit operator Double4(Quaternion a) {
			return FromQuaternion(a);
		}
		public static explicit operator Double4(UnityEngine.Vector4 a) {
			return FromUnityVector4(a);
		}
		public static explicit operator UnityEngine.Vector4(Double4 a) {
			return a.ToUnityVector4();
		}
		public static explicit operator Double4(UnityEngine.Quaternion a) {
			return FromUnityQuaternion(a);
		}
		public static explicit operator UnityEngine.Quaternion(Double4 a) {
			return a.ToUnityQuaternion();
		}
		/// <summary>
		/// Implicit conversion from a Ranger Vector3 gives w = 0.
		/// </summary>
		public static implicit operator Double4(Ranger.Vector3 a) {
			return FromRangerVector3(a);
		}
		public static implicit operator Ranger.Vector4(Double4 a) {
			return a.ToRangerVector4();
		}
		public static implicit operator Double4(Ranger.Vector4 a) {
			return FromRangerVector4(a);
		}
		public static explicit operator Double4(string a) {
			return FromString(a);
		}
		public static explicit operator string(Double4 a) {
			return a.ToString();
		}

		// logical operators
		public static bool operator == (Double4 a, Double4 b) {
			return a.Equals(b);
		}
		public static bool operator != (Double4 a, Double4 b) {
			return !a.Equals(b);
		}
		
		// arithmetic operators
		public static Double4 operator - (Double4 a) {
			return new Double4(-a.x, -a.y, -a.z, -a.w);
		}
		
		public static Double4 operator + (Double4 a, Double4 b) {
			return new Double4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		}
		public static Double4 operator + (Double4 a, double b) {
			// The scalar is added to w too, so zeroAffine + 1 gives (1,1,1,2).
			return new Double4(a.x + b, a.y + b, a.z + b, a.w + b);
		}
		public static Double4 operator + (double a, Double4 b) {
			return new Double4(a + b.x, a + b.y, a + b.z, a + b.w);
		}

		public static Double4 operator - (Double4 a, Double4 b) {
			return new Double4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		}
		public static Double4 operator - (Double4 a, double b) {
			return new Double4(a.x - b, a.y - b, a.z - b, a.w - b);
		}
		public static Double4 operator - (double a, Double4 b) {
			return new Double4(a - b.x, a - b.y, a - b.z, a - b.w);
		}

		public static Double4 operator * (Double4 a, Double4 b) {
			return new Double4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
		}
		public static Double4 operator * (double a, Double4 b) {
			return new Double4(a * b.x, a * b.y, a * b.z, a * b.w);
		}
		public static Double4 operator * (Double4 a, double b) {
			return new Double4(a.x * b, a.y * b, a.z * b, a.w * b);
		}

		public static Double4 operator / (Double4 a, Double4 b) {
			// Componentwise; a zero component in b gives an infinite or NaN result in that slot.
			return new Double4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
		}
		public static Double4 operator / (double a, Double4 b) {
			return new Double4(a / b.x, a / b.y, a / b.z, a / b.w);
		}
		public static Double4 operator / (Double4 a, double b) {
			return new Double4(a.x / b, a.y / b, a.z / b, a.w / b);
		}
	}
}
