using System;

namespace Explorer.Objects
{
	// The two-body conic through a state vector (km, km/s, relative to the attracting body of mass kg).
	// A geometric angle is measured about the focus from the apoapsis direction (the true anomaly plus pi), so an
	// ellipse runs over 0..2pi and a hyperbola's branch over acos(1/e)..2pi-acos(1/e); theta is the object's own.
	public class OsculatingOrbit
	{
		// km^3 / (kg s^2), as OrbitLine's gravity force
		public const double G = 6.673e-20;

		/// <summary>
		/// Below this eccentricity the orbit counts as circular, and the periapsis direction is
		/// taken from the position.
		/// </summary>
		private const double circularEccentricity = 1e-6;

		private bool _isValid = false;
		private double _eccentricity = 0.0;
		private double _semiLatusRectum = 0.0;
		private double _theta = 0.0;
		private Vector3d periapsisDirection = Vector3d.right;
		private Vector3d quadratureDirection = Vector3d.forward;

		public bool isValid { get { return _isValid; } }
		public bool isCircular { get { return _isValid && _eccentricity < circularEccentricity; } }
		public bool isElliptical { get { return _isValid && _eccentricity >= circularEccentricity && _eccentricity < 1.0; } }
		/// <summary>
		/// Eccentricity exactly 1, a parabola, is neither elliptical nor hyperbolic.
		/// </summary>
		public bool isHyperbolic { get { return _isValid && _eccentricity > 1.0; } }
		public double eccentricity { get { return _eccentricity; } }
		public double theta { get { return _theta; } }

		public void UpdateFromStateVector(Vector3d position, Vector3d velocity, double mass)
		{
			double mu = G * mass;
			double r = position.magnitude;
			Vector3d angularMomentum = Vector3d.Cross(position, velocity);
			// Zero mass, a position at the focus or purely radial velocity leave no orbit plane;
			// the other fields then keep their last values.
			_isValid = mu > 0.0 && r > 0.0 && angularMomentum.sqrMagnitude > 0.0;
			if (!_isValid)
			{
				return;
			}
			// e = (v x h) / mu - r/|r| points at periapsis, and its length is the eccentricity.
			Vector3d eccentricityVector = Vector3d.Cross(velocity, angularMomentum) / mu - position / r;
			_eccentricity = eccentricityVector.magnitude;
			_semiLatusRectum = angularMomentum.sqrMagnitude / mu;
			periapsisDirection = _eccentricity < circularEccentricity ? position / r : eccentricityVector / _eccentricity;
			quadratureDirection = Vector3d.Cross(angularMomentum.normalized, periapsisDirection);
			double trueAnomaly = Math.Atan2(Vector3d.Dot(position, quadratureDirection), Vector3d.Dot(position, periapsisDirection));
			// Atan2 gives -pi..pi, so theta runs 0..2pi, with 0 at the apoapsis direction.
			_theta = trueAnomaly + Math.PI;
		}

		public Vector3d EllipticalRadialVectorFromGeometricAngle(double angle)
		{
			return RadialVector(angle - Math.PI);
		}

		public Vector3d HyperbolicRadialVectorFromGeometricAngle(double angle)
		{
			return RadialVector(angle - Math.PI);
		}

		// The point of the conic at a true anomaly, from the focus.
		private Vector3d RadialVector(double trueAnomaly)
		{
			// r = p / (1 + e cos nu): p = 1, e = 0.5 at geometric angle 0 (nu = -pi) gives r = 2.
			double r = _semiLatusRectum / (1.0 + _eccentricity * Math.Cos(trueAnomaly));
			return (periapsisDirection * Math.Cos(trueAnomaly) + quadratureDirection * Math.Sin(trueAnomaly)) * r;
		}
	}
}
