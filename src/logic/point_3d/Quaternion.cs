using Double3x3 = Ranger.Matrix3x3;

namespace Precise
{
    /// <summary>
    /// A four-component quaternion data type representing a three-space rotation and intermediary operator definition (Hamilton product instead of Cartesian product etc.)
    /// </summary>
    public struct Quaternion
    {
        /// <summary>
        /// The real scalar component.
        /// </summary>
        public double a;
        /// <summary>
        /// The first imaginary scalar component.
        /// </summary>
        public double i;
        /// <summary>
        /// The second imaginary scalar component.
        /// </summary>
        public double j;
        /// <summary>
        /// The third imaginary scalar component.
        /// </summary>
        public double k;
        /// <summary>
        /// Parameterized component constructor of Quaternion.
        /// </summary>
        /// <param name="a">The real scalar component.</param>
        /// <param name="i">The first imaginary scalar component.</param>
        /// <param name="j">The second imaginary scalar component.</param>
        /// <param name="k">The third imaginary scalar component.</param>
        /// <returns>Returns this component construction of the Quaternion.</returns>
        public Quaternion(double a, double i, double j, double k)
        {
            this.a = a; this.i = i; this.j = j; this.k = k;
        }
        /// <summary>
        /// A static associated identity Quaternion, initialized to 1 + 0i + 0j + 0k.
        /// </summary>
        public static Quaternion identity = new Quaternion(1,0,0,0);
        /// <summary>
        /// Static method to construct a Quaternion from four scalars.
        /// </summary>
        /// <param name="a">The real scalar component.</param>
        /// <param name="i">The first imaginary scalar component.</param>
        /// <param name="j">The second imaginary scalar component.</param>
        /// <param name="k">The third imaginary scalar component.</param>
        /// <returns>Returns a new Quaternion constructed from the scalar component parameters of this method.</returns>
        public static Quaternion FromComponents(double a, double i, double j, double k)
        {
            return new Quaternion(a, i, j, k);
        }
        /// <summary>
        /// Static method to construct a Quaternion from an array of four scalars.
        /// </summary>
        /// <param name="a">The four-member array of scalar values.</param>
        /// <returns>Returns a new Quaternion constructed from the scalar component parameters of this method.</returns>
        public static Quaternion FromDoubleArray(double[] a)
        {
            // Needs at least four elements. Extra elements are ignored, and a shorter array throws
            // IndexOutOfRangeException.
            return new Quaternion(a[0], a[1], a[2], a[3]);
        }
        /// <summary>
        /// Packs four scalars from a Quaternion into a linear, four-member array.
        /// </summary>
        /// <returns>Returns a new four-member array of scalars.</returns>
        public double[] ToDoubleArray()
        {
            return new double[4] { this.a, this.i, this.j, this.k };
        }
        /// <summary>
        /// Constructs a Quaternion from a Double4.
        /// </summary>
        /// <param name="a">Four-member array of scalars.</param>
        /// <returns>Returns a new Quaternion constructed from a Double4.</returns>
        public static Quaternion FromDouble4(Double4 a)
        {
            return new Quaternion(a.x, a.y, a.z, a.w);
        }
        /// <summary>
        /// Constructs a new Double4 from a Quaternion.
        /// </summary>
        /// <returns>Returns a new Double4 structure.</returns>
        public Double4 ToDouble4()
        {
            return new Double4(a, i, j, k);
        }
        /// <summary>
        /// Constructs a new Quaternion from a Unity3D Quaternion.
        /// </summary>
        /// <param name="a">A Quaternion instance.</param>
        /// <returns>Returns a new Quaternion constructed off the parameters' fields.</returns>
        public static Quaternion FromUnityQuaternion(UnityEngine.Quaternion a)
        {
            // Unity stores the scalar in w, so w becomes a, and x, y, z become i, j, k.
            return new Quaternion(a.w, a.x, a.y, a.z);
        }
        /// <summary>
        /// Constructs a new UnityEngine.Quaternion from this instance of Quaternion.
        /// </summary>
        /// <returns>Returns a UnityEngine.Quaternion structure.</returns>
        public UnityEngine.Quaternion ToUnityQuaternion()
        {
            // Unity's constructor takes (x, y, z, w), so the scalar goes last. Components are
            // narrowed to float, so precision is lost on a round trip.
            return new UnityEngine.Quaternion((float)i, (float)j, (float)k, (float)a);
        }
        /// <summary>
        /// Returns a new USC said Double3x3 from this instance of a Quaternion.
        /// </summary>
        /// <returns>Returns a new USC said Double3x3 from a Quaternion.</returns>
        public Double3x3 ToDouble3x3USC()
        {

            // Homogeneous form. For a unit quaternion it matches the NAIF form, since a² + i² + j²
            // + k² = 1 turns a² + i² - j² - k² into 1 - 2(j² + k²). For a non-unit quaternion this
            // form gives the rotation scaled by the squared magnitude, which the NAIF form does
            // not.
            return new Double3x3(
                  this.a * this.a + this.i * this.i - this.j * this.j - this.k * this.k
                , 2 * this.i * this.j - 2 * this.a * this.k
                , 2 * this.i * this.k + 2 * this.a * this.j
                , 2 * this.i * this.j + 2 * this.a * this.k
                , this.a * this.a - this.i * this.i + this.j * this.j - this.k * this.k
                , 2 * this.j * this.k - 2 * this.a * this.i
                , 2 * this.i * this.k - 2 * this.a * this.j
                , 2 * this.j * this.k + 2 * this.a * this.i
                , this.a * this.a - this.i * this.i - this.j * this.j + this.k * this.k
            );
        }
        /// <summary>
        /// Returns a new Double3x3 rotation matrix from this Quaternion in the NAIF SPICE convention.
        /// </summary>
        /// <returns>New quaternion double component matrix.</returns>
        public Double3x3 ToDouble3x3NAIF()
        {

            // Off-diagonal entries match the USC form, while the diagonal assumes a unit
            // quaternion. The explicit cast to Double3x3 uses this form.
            return new Double3x3(
                  1 - 2 * (this.j * this.j + this.k * this.k)
                , 2 * (this.i * this.j - this.a * this.k)
                , 2 * (this.i * this.k + this.a * this.j)
                , 2 * (this.i * this.j + this.a * this.k)
                , 1 - 2 * (this.i * this.i + this.k * this.k)
                , 2 * (this.j * this.k - this.a * this.i)
                , 2 * (this.i * this.k - this.a * this.j)
                , 2 * (this.j * this.k + this.a * this.i)
                , 1 - 2 * (this.i * this.i + this.j * this.j)
            );
        }
        /// <summary>
        /// Static method to construct a Quaternion from a string.
        /// </summary>
        /// <param name="a">Four components, comma deliminated.</param>
        /// <returns>Returns a new Quaternion.</returns>
        public static Quaternion FromString(string a)
        {
            // Example: "1, 0, 0, 0" yields identity. Exactly four comma-separated parts are
            // required; any other count throws ArgumentException. A part that is not a number
            // makes double.Parse throw FormatException.
            string[] parts = a.Split(',');
            if (parts.Length != 4)
            {
                throw new System.ArgumentException();
            }
            double[] arr = new double[4];
            for (int i = 0; i < 4; ++i)
            {
                // Invariant culture keeps '.' as the decimal separator on any machine locale,
                // matching ToString.
                arr[i] = double.Parse(parts[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }
            return Quaternion.FromDoubleArray(arr);
        }
        /// <summary>
        /// Returns a formatted string representation of this Quaternion.
        /// </summary>
        /// <returns>Returns a string in the format of "{a scalar}, {i scalar}, {j scalar}, {k scalar}".</returns>
        public override string ToString()
        {
            // The g format under invariant culture gives text that FromString parses back.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:g}, {1:g}, {2:g}, {3:g}", a, i, j, k);
        }
        /// <summary>
        /// Create a Quaternion from an Axis-Angle definition.
        /// </summary>
        /// <param name="axis">Axis more vector, defined as a Double3.</param>
        /// <param name="angle">Angle about axis in Radians.</param>
        /// <returns>Returns a new Quaternion.</returns>
        public static Quaternion FromAxisAngle(Double3 axis, double angle)
        {
            // The axis is normalized, so its length has no effect and only angle sets the amount
            // of rotation. Example: axis (0, 0, 2) with angle π gives approximately (0, 0, 0, 1).
            axis = axis.normalized;
            double halfAngle = 0.5 * angle;
            double sinHalfAngle = System.Math.Sin(halfAngle);
            double cosHalfAngle = System.Math.Cos(halfAngle);
            return new Quaternion
            (
                cosHalfAngle,
                axis.x * sinHalfAngle,
                axis.y * sinHalfAngle,
                axis.z * sinHalfAngle
            );
        }
        /// <summary>
        /// Array-index component accessor. Quaternion[0] returns a, Quaternion[1] returns i, Quaternion[2] returns j, Quaternion[3] returns k.
        /// </summary>
        /// <param name="index">Constantly 0-3</param>
        /// <returns>Component double</returns>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return a;
                    case 1: return i;
                    case 2: return j;
                    case 3: return k;
                    // Any index outside 0 to 3 throws.
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }
        /// <summary>
        /// Hash code from the XORed integer parts of each field.
        /// </summary>
        /// <returns>Quaternion hashcode.</returns>
        public override int GetHashCode()
        {
            // Each component is truncated to a whole number before the XOR, so quaternions that
            // differ only in fractional parts share a hash. Equal quaternions always hash equally,
            // as Equals requires.
            return (int)(((long)k) ^ ((long)i) ^ ((long)j) ^ ((long)a));
        }
        /// <summary>
        /// Component equality comparison for each field.
        /// </summary>
        /// <param name="b">Other quaternion.</param>
        /// <returns>Component field equality evaluates to true, else false.</returns>
        public bool Equals(Quaternion b)
        {
            // Exact component comparison with no tolerance. q and -q describe the same rotation
            // yet compare unequal.
            return this.a == b.a && this.i == b.i && this.j == b.j && this.k == b.k;
        }
        /// <summary>
        /// Type equality comparison (is a Quaternion) and comparison to an evaluated Equals().
        /// </summary>
        /// <param name="b">Other quaternion.</param>
        /// <returns>Type comparison, component field comparison evaluates to true, else false.</returns>
        public override bool Equals(object b)
        {
            return b != null && b is Quaternion && ((Quaternion)b).Equals(this);
        }
        public static double Dot(Quaternion a, Quaternion b)
        {
            return a.a * b.a + a.i * b.i + a.j * b.j + a.k * b.k;
        }
        public double Dot(Quaternion b)
        {
            return Quaternion.Dot(this, b);
        }
        public static double SqrMagnitude(Quaternion a)
        {
            return a.a * a.a + a.i * a.i + a.j * a.j + a.k * a.k;
        }
        public double sqrMagnitude
        {
            get { return Quaternion.SqrMagnitude(this); }
        }
        public static double Magnitude(Quaternion a)
        {
            return System.Math.Sqrt(a.a * a.a + a.i * a.i + a.j * a.j + a.k * a.k);
        }
        public double magnitude
        {
            get { return Quaternion.Magnitude(this); }
        }
        public static Quaternion Normalized(Quaternion a)
        {
            // A zero quaternion divides 0 by 0 and returns NaN components.
            return a / Quaternion.Magnitude(a);
        }
        public Quaternion normalized
        {
            get { return Quaternion.Normalized(this); }
        }
        public static Quaternion Lerp(Quaternion a, Quaternion b, double c)
        {
            // Component-wise blend, not renormalized, and c outside [0, 1] extrapolates. Example:
            // identity and (0, 0, 0, 1) at c = 0.5 give (0.5, 0, 0, 0.5), with magnitude about
            // 0.707.
            return a * (1 - c) + b * c;
        }
        public Quaternion Lerp(Quaternion b, double c)
        {
            return Quaternion.Lerp(this, b, c);
        }
        public static Double3 RotateDouble3(Quaternion a, Double3 b)
        {
            // The conjugate equals the inverse only for a unit quaternion. For magnitude m, the
            // rotated vector is scaled by m².
            Quaternion ai = Quaternion.Conjugate(a);
            // Sandwich product a · (0, b) · a*. Its scalar part is zero for any input, so only i,
            // j and k are returned.
            Quaternion r = a * new Quaternion(0, b.x, b.y, b.z) * ai;
            return new Double3
            (
                r.i,
                r.j,
                r.k
            );
        }
        public static Quaternion Conjugate(Quaternion a)
        {
            return new Quaternion(a.a, -a.i, -a.j, -a.k);
        }
        public Quaternion conjugate
        {
            get { return Quaternion.Conjugate(this); }
        }
        public static Quaternion Inverse(Quaternion a)
        {
            // The conjugate over the squared magnitude is the inverse of any non-zero quaternion;
            // zero yields NaN components.
            return Quaternion.Conjugate(a) / Quaternion.SqrMagnitude(a);
        }
        public Quaternion inverse
        {
            get { return Quaternion.Inverse(this); }
        }
        public static Quaternion SlerpUnity(Quaternion a, Quaternion b, double c)
        {
            // Goes through Unity's single-precision slerp, so the inputs and the result are
            // narrowed to float.
            return (Quaternion)UnityEngine.Quaternion.Slerp(a.ToUnityQuaternion(), b.ToUnityQuaternion(), (float)c);
        }
        public static Quaternion SlerpUSC(Quaternion a, Quaternion b, double c)
        {
            // The dot product is clamped because rounding can push it just past ±1, where Acos
            // returns NaN.
            double omega = System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, Dot(a, b))));
            // sin(omega) is zero when the inputs are parallel or opposite, and the slerp weights
            // would then divide by zero, so a normalized lerp is used instead. No sign flip is
            // made here, unlike SlerpWillPerone.
            if (System.Math.Sin(omega) == 0)
            {
                return Normalized(Lerp(a, b, c));
            }
            return Normalized(System.Math.Sin((1-c) * omega) / System.Math.Sin(omega) * a +
                    System.Math.Sin(c * omega) / System.Math.Sin(omega) * b);
        }
        /// <summary>
        /// Spherical linear interpolation along the shorter arc between two quaternions,
        /// falling back to linear interpolation when they are nearly parallel.
        /// </summary>
        /// <param name="q1">First quaternion</param>
        /// <param name="q2">Second quaternion</param>
        /// <param name="t">Time</param>
        /// <returns>The interpolated quaternion.</returns>
        public static Quaternion SlerpWillPerone(Quaternion q1, Quaternion q2, double t)
        {
            // cosine of the half angle between q1 and q2
            double cosHalfTheta = Dot(q1, q2);
            Quaternion q2_;
            // q and -q give the same rotation. Negating q2 when the dot is negative makes the
            // interpolation take the shorter arc.
            if (cosHalfTheta < 0)
            {
                cosHalfTheta = -cosHalfTheta;
                // we have to travel this arc backwards
                q2_ = -q2;

            }
            else
            {
                q2_ = q2;
            }
            // Below 0.95 the half angle is above about 18 degrees, so sin(halfTheta) is well away
            // from zero. At or above 0.95 the weights would divide by a small sine, so a plain
            // lerp is used.
            if (cosHalfTheta < 0.95)
            {
                double halfTheta = System.Math.Acos(cosHalfTheta);
                return (q1 * System.Math.Sin(halfTheta * (1 - t)) + q2_ * System.Math.Sin(halfTheta * t))
                    / System.Math.Sin(halfTheta);
            }
            else
            {
                // Uses the flipped q2_, so the shorter-arc choice holds here too.
                return Lerp(q1, q2_, t);
            }
        }
        public static explicit operator Quaternion(double[] a)
        {
            return FromDoubleArray(a);
        }
        public static explicit operator double[](Quaternion a)
        {
            return a.ToDoubleArray();
        }
        /// <summary>
        /// Implicit, so a Double4 can be passed wherever a Quaternion is expected, with x taken as
        /// the scalar.
        /// </summary>
        public static implicit operator Quaternion(Double4 a)
        {
            return FromDouble4(a);
        }
        public static explicit operator Quaternion(UnityEngine.Quaternion a)
        {
            return FromUnityQuaternion(a);
        }
        public static explicit operator UnityEngine.Quaternion(Quaternion a)
        {
            return a.ToUnityQuaternion();
        }
        public static explicit operator Double3x3(Quaternion a)
        {
            return a.ToDouble3x3NAIF();
        }
        public static explicit operator Quaternion(string a)
        {
            return FromString(a);
        }
        public static explicit operator string(Quaternion a)
        {
            return a.ToString();
        }
        public static bool operator ==(Quaternion a, Quaternion b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !a.Equals(b);
        }
        public static Quaternion operator -(Quaternion a)
        {
            return new Quaternion(-a.a, -a.i, -a.j, -a.k);
        }
        public static Quaternion operator +(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.a + b.a, a.i + b.i, a.j + b.j, a.k + b.k);
        }
        /// <summary>
        /// Adds the scalar to all four components, not only to a.
        /// </summary>
        public static Quaternion operator +(Quaternion a, double b)
        {
            return new Quaternion(a.a + b, a.i + b, a.j + b, a.k + b);
        }
        public static Quaternion operator +(double a, Quaternion b)
        {
            return new Quaternion(a + b.a, a + b.i, a + b.j, a + b.k);
        }
        public static Quaternion operator -(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.a - b.a, a.i - b.i, a.j - b.j, a.k - b.k);
        }
        public static Quaternion operator -(Quaternion a, double b)
        {
            return new Quaternion(a.a - b, a.i - b, a.j - b, a.k - b);
        }
        public static Quaternion operator -(double a, Quaternion b)
        {
            return new Quaternion(a - b.a, a - b.i, a - b.j, a - b.k);
        }
        public static Quaternion operator *(double a, Quaternion b)
        {
            return new Quaternion(a * b.a, a * b.i, a * b.j, a * b.k);
        }
        public static Quaternion operator *(Quaternion a, double b)
        {
            return new Quaternion(a.a * b, a.i * b, a.j * b, a.k * b);
        }
        /// <summary>
        /// Divides the scalar by each component separately, so a zero component gives infinity or
        /// NaN.
        /// </summary>
        public static Quaternion operator /(double a, Quaternion b)
        {
            return new Quaternion(a / b.a, a / b.i, a / b.j, a / b.k);
        }
        public static Quaternion operator /(Quaternion a, double b)
        {
            return new Quaternion(a.a / b, a.i / b, a.j / b, a.k / b);
        }
        /// <summary>
        /// Hamilton product, which is not commutative. Applied through RotateDouble3, a * b rotates
        /// by b first and then by a.
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion
            (
                a.a * b.a - a.i * b.i - a.j * b.j - a.k * b.k,
                a.a * b.i + a.i * b.a + a.j * b.k - a.k * b.j,
                a.a * b.j - a.i * b.k + a.j * b.a + a.k * b.i,
                a.a * b.k + a.i * b.j - a.j * b.i + a.k * b.a
            );
        }
        public static Double3 operator *(Quaternion a, Double3 b)
        {
            return Quaternion.RotateDouble3(a, b);
        }
        public static Quaternion operator /(Quaternion a, Quaternion b)
        {
            // Right division a * b⁻¹, which differs from b⁻¹ * a.
            return a * Quaternion.Inverse(b);
        }
    }
}
