/*
 * Moves the parent object along an elliptical orbit defined by classical orbital elements. The
 * static Parse reads the elements from XML attributes, converts them to radians and scaled
 * distances, and passes them to the constructor, which stores them and calls GenerateOrbit.
 * GenerateOrbit derives the ellipse's axes and two unit directions that lie in the orbit plane.
 * Update rebuilds these every frame. It then solves Kepler's equation in CalculatePositionAtTime
 * to set the parent's local position, and sets its velocity as the position difference over one
 * time unit.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;
using Common.Time;


namespace Explorer.Animation
{
    /// <summary>
    /// Describes the orbit of a celestial object around another celestial object based on Newtonian-
    /// derived equations for gravitation simulation.
    /// </summary>
    public class KeplerianOrbit : AnimationSource
    {
		//(apoapsisDistance + periapsisDistance)/2
		[ExposedMember]public double semiMajorAxis;
		//semimajoraxis * (1-eccentricity^2)^0.5
		[ExposedMember]public double semiMinorAxis;
		/// <summary>
		/// Farthest distance from the rotation center of this orbit
		/// </summary>
		[ExposedMember]public double apoapsisDistance;
		/// <summary>
		/// Closest distance from the rotation center of this orbit
		/// </summary>
		[ExposedMember]public double periapsisDistance;
		[ExposedMember]public double inclination;
		[ExposedMember]public double rightAscension;
		[ExposedMember]public double eccentricity;
		[ExposedMember]public double argumentOfPeriapsis;
		/// <summary>
		/// meanMotion, meanAnomalyReference and timeReference together give the mean anomaly in
		/// radians at any time as meanMotion * (time - timeReference) + meanAnomalyReference.
		/// </summary>
		[ExposedMember]public double meanMotion;
		[ExposedMember]public double meanAnomalyReference;
		[ExposedMember]public double timeReference;
		/// <summary>
		/// Both vectors are set by GenerateOrbit and span the orbit plane. The first points from
		/// the focus toward periapsis and the second is perpendicular to it within the plane, so
		/// both must be regenerated after any element changes.
		/// </summary>
		[ExposedMember]public Vector3d periapsisDirection;
		[ExposedMember]public Vector3d semiLatusRectumDirection;

        public KeplerianOrbit(SystemObject parentBody,
			double time,
			double apoapsisDistance,
			double periapsisDistance,
			double inclination,
			double rightAscension,
			double eccentricity,
			double argumentOfPeriapsis,
			double meanAnomaly,
			double meanMotion) : base(parentBody)
        {
			this.meanMotion = meanMotion;
			this.meanAnomalyReference = meanAnomaly;
			this.timeReference = time;
			this.apoapsisDistance = apoapsisDistance;
			this.periapsisDistance = periapsisDistance;
			this.inclination = inclination;
			this.rightAscension = rightAscension;
			this.eccentricity = eccentricity;
			this.argumentOfPeriapsis = argumentOfPeriapsis;
			// Called last so that the derived axes and directions see every element stored above.
			GenerateOrbit();
        }

		/// <summary>
		/// Builds the orbit frame by successive rotations. X is turned by Omega about Y to give the
		/// node line Xperp. The direction Yperp across that line is tilted toward Y by the
		/// inclination to give Xpp. Ypp = Xpp × Xperp is then the orbit-plane normal. The periapsis
		/// direction is turned from the node line by w within the plane, and its cross product with
		/// the normal gives the in-plane perpendicular.
		/// </summary>
		public void GenerateOrbit()
		{
			double omega = inclination;
			double Omega = rightAscension + (Math.PI / 2);	//longitude of the ascending node: the angle that locates the orbit plane relative to a reference plane
			double w = argumentOfPeriapsis;	//the angle that locates the periapsis of the orbit relative to the line of nodes

			// Example: periapsis 1 and apoapsis 3 give semiMajorAxis 2. With eccentricity 0.5 the
			// semi-minor axis is 2 × √0.75 ≈ 1.732. Eccentricity is used as stored and is not
			// recomputed from the two distances.
			semiMajorAxis = (apoapsisDistance + periapsisDistance) / 2;
			semiMinorAxis = semiMajorAxis * Math.Sqrt(1 - eccentricity * eccentricity);

			Vector3d X = Vector3d.right;
			Vector3d Y = Vector3d.up;
			Vector3d Z = Vector3d.Cross(X, Y).normalized;			
			
			Vector3d Xperp = (X * Math.Cos(Omega) + Z * Math.Sin(Omega)).normalized;
			Vector3d Yperp = Vector3d.Cross(Xperp, Y).normalized;
			
			Vector3d Xpp = (Yperp * Math.Cos(omega) + Y * Math.Sin(omega)).normalized;
			Vector3d Ypp = Vector3d.Cross(Xpp, Xperp).normalized;

			periapsisDirection = (Xperp * Math.Cos(w) + Xpp * Math.Sin(w)).normalized;
			semiLatusRectumDirection = Vector3d.Cross(periapsisDirection, Ypp).normalized;
			
			// DrawRay is called without a duration, so each ray lasts one frame; Update calling
			// GenerateOrbit every frame keeps them visible.
			Debug.DrawRay(Vector3.zero, X * 2, Color.red * 0.25f);
			Debug.DrawRay(Vector3.zero, Z * 2, Color.green * 0.25f);
			Debug.DrawRay(Vector3.zero, Y * 2, Color.blue * 0.25f);
			
			Debug.DrawRay(Vector3.zero, Xperp, Color.red * 0.75f);
			Debug.DrawRay(Vector3.zero, Xpp, Color.green * 0.75f);
			Debug.DrawRay(Vector3.zero, Ypp, Color.blue * 0.75f);

			Debug.DrawRay(Vector3.zero, periapsisDirection, Color.magenta);
			Debug.DrawRay(Vector3.zero, semiLatusRectumDirection, Color.yellow);
		}
		
        public static KeplerianOrbit Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
			// Any missing attribute defaults to 0. Angles are converted from degrees to radians,
			// both distances are multiplied by 1.49598e8, and the daily rate is divided by 86400,
			// the seconds in a day.
			double epoch = TimeUtil.JulianDateToJ2000(XmlParser.ParseDoubleAttribute("tJD", rootElem, 0));
			double eccentricity = XmlParser.ParseDoubleAttribute("e", rootElem, 0);
			double periapsisDistance = XmlParser.ParseDoubleAttribute("qAU", rootElem, 0) * 1.49598e8;
			double inclination = XmlParser.ParseDoubleAttribute("iDeg", rootElem, 0) * Math.PI / 180;
			double rightAscension = XmlParser.ParseDoubleAttribute("nodeDeg", rootElem, 0) * Math.PI / 180;
			double argumentOfPeriapsis = XmlParser.ParseDoubleAttribute("periDeg", rootElem, 0) * Math.PI / 180;
			double meanAnomalySinceEpoch = XmlParser.ParseDoubleAttribute("MDeg", rootElem, 0) * Math.PI / 180;
			double meanMotion = XmlParser.ParseDoubleAttribute("nDegDay", rootElem, 0) * Math.PI / 180 / 86400;
			double apoapsisDistance = XmlParser.ParseDoubleAttribute("QAU", rootElem, 0) * 1.49598e8;

			// Without a parent no orbit is built and null is returned.
			if (parentSystemObject != null)
			{
				KeplerianOrbit orbit = new KeplerianOrbit(parentSystemObject,
					epoch,
					apoapsisDistance,
					periapsisDistance,
					inclination,
					rightAscension,
					eccentricity,
					argumentOfPeriapsis,
					meanAnomalySinceEpoch,
					meanMotion);
				orbit.Parse(rootElem);
				return orbit;
			}

            return null;
        }

        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
				//---------- do not parse any additional elements, they should be explicitly passed into the constructor
                base.Parse(rootElem);
            }
        }

        public override void Update()
        {
            if (parent == null)
				throw new System.ApplicationException("Animation source lost parent!");
			
            double time = TimeManager.Get().time;

			// Regenerating every frame lets edits to the exposed elements take effect at once.
			GenerateOrbit();
			
			parent.localPosition = CalculatePositionAtTime(time);
			// Velocity is the change in position one time unit ahead, not an analytic derivative.
			parent.localVelocity = CalculatePositionAtTime(time + 1) - parent.localPosition;
        }

        public override void LateUpdate()
        {
            
        }

		private Vector3d CalculatePositionAtTime(double time)
		{
			// Mean anomaly M at the requested time. Newton's method then solves E − e·sin E = M
			// for the eccentric anomaly E. It starts from M shifted by 0.85·e toward the sign of
			// sin M and stops when a step falls below 0.00001 or after 100 iterations.
			double params_mu = meanMotion * (time - timeReference) + meanAnomalyReference;
			double E = params_mu + 0.85 * eccentricity * (Math.Sin(params_mu) < 0 ? -1 : 1);	

			double delta = 10000000;
			int iterations = 0;
			// Example with M = 0 and e = 0.5: E starts at 0.425, and the first step gives f ≈
			// 0.219, fp ≈ 0.545 and delta ≈ −0.402. E then converges toward 0.
			while (Math.Abs(delta) > 0.00001 && iterations++ < 100)
			{
				double f = E - eccentricity * Math.Sin(E) - params_mu;
				double fp = 1 - eccentricity * Math.Cos(E);
				delta = -(f / fp);
				E = E + delta;
			}

			// The ellipse centre lies a·e behind the focus along periapsisDirection. At E = 0 this
			// gives a(1 − e) toward periapsis; at E = π it gives a(1 + e) the opposite way. For a
			// = 2 and e = 0.5 those are 1 and 3, the stored periapsis and apoapsis distances.
			return periapsisDirection * (-semiMajorAxis * eccentricity) + 
				periapsisDirection * semiMajorAxis * Math.Cos(E) + 
					semiLatusRectumDirection * semiMinorAxis * Math.Sin(E);
		}
    }
}
