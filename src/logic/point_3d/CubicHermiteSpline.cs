namespace Precise
{
    /// <summary>
    /// A cubic spline defines a curve between fixed points with a similar tangent on each side of a fixed point and is much better for defining semi-authomatic geometry with a curvature recommendation which can be easily overruled by manual input.
    /// </summary>
    public class CubicHermiteSpline
    {
        /// <summary>
        /// Canonical Hermite spline, the first Double3 point.
        /// </summary>
        private Double3 p1;
        /// <summary>
        /// Canonical Hermite spline, the first Double3 tangent.
        /// </summary>
        private Double3 t1;
        /// <summary>
        /// Canonical Hermite spline, the second Double3 point.
        /// </summary>
        private Double3 p2;
        /// <summary>
        /// Canonical Hermite spline, the second Double3 tangent.
        /// </summary>
        private Double3 t2;
        /// <summary>
        /// Tangents are used as given, with no scaling for the length of the parameter interval.
        /// </summary>
        public CubicHermiteSpline(Double3 p1, Double3 t1, Double3 p2, Double3 t2)
        {
            this.p1 = p1; this.t1 = t1;
            this.p2 = p2; this.t2 = t2;
        }

        /// <summary>
        /// Given a scalar value 0 &lt;= t &lt;= 1, evaluate the interpolating spline at that point.
        /// </summary>
        /// <param name="t">The scalar value to evaluate.</param>
        public Double3 Interpolate(double t)
        {
            return CubicHermiteSpline.StaticInterpolate(this.p1, this.t1, this.p2, this.t2, t);
        }
        /// <summary>
        /// Interpolates with the four Hermite basis functions. t = 0 gives p1 and t = 1 gives p2.
        /// Values outside [0, 1] are not clamped and extrapolate the cubic.
        /// </summary>
        public static Double3 StaticInterpolate(Double3 p1, Double3 t1, Double3 p2, Double3 t2, double t)
        {
            // I simply follow the mathemetical expansion r(t) with no more cleverness than currently proposed

            double squareOfT = t * t;
            double squareOfInverseT = (1 - t) * (1 - t);
            // At t = 0.5: h00 = 0.5, h10 = 0.125, h01 = 0.5 and h11 = -0.125, so the midpoint is
            // the mean of the two points plus (t1 - t2) / 8.
            double h00 = (1 + 2 * t) * squareOfInverseT;
            double h10 = t * squareOfInverseT;
            double h01 = squareOfT * (3 - 2 * t);
            double h11 = squareOfT * (t - 1);

            return new Double3(
                h00 * p1.x + h10 * t1.x + h01 * p2.x + h11 * t2.x,
                h00 * p1.y + h10 * t1.y + h01 * p2.y + h11 * t2.y,
                h00 * p1.z + h10 * t1.z + h01 * p2.z + h11 * t2.z
            );
        }
    }
}
