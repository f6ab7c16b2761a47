/*
 * Moves the parent object around a circle of fixed radius centred on its own parent's origin, in a
 * plane picked at random when the source is constructed. The position depends only on simulated
 * time and the period, and it is recomputed in LateUpdate. Update only checks that the parent is
 * still attached.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
    public class OrbitAroundParent : AnimationSource
    {
        [ExposedMember]public float rotation;
        [ExposedMember]public float rotationPeriod;
        /// <summary>
        /// The constructor turns v1 and v2 into a random perpendicular pair that spans the circle's
        /// plane.
        /// </summary>
        private Vector3d v1 = Vector3d.up;
        private Vector3d v2 = Vector3d.forward;
        [ExposedMember]public float radius = 0.005f;

		public OrbitAroundParent(SystemObject parentBody) : base(parentBody)
        {
			rotationPeriod = 5;
            v1 = UnityEngine.Random.onUnitSphere;
            v2 = UnityEngine.Random.onUnitSphere;

            //double-cross product: just double up the perpendicular lines: no need for a third rotation axis
            v2 = Vector3d.Cross(v1, v2).normalized;
        }

        /// <summary>
        /// Speed in degrees per time unit, stored as a period. Speed 72 gives period 5, and speed 0
        /// gives an infinite period, which freezes the angle at 0.
        /// </summary>
        [ExposedMember]
        public float rotationSpeed
        {
            get { return 360f / rotationPeriod; }
            set
            {
                if (value != 0)
                {
                    rotationPeriod = 360f / value;
                }
                else
                {
                    rotationPeriod = float.PositiveInfinity;
                }
            }
        }
        
        public static OrbitAroundParent Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            if (parentSystemObject != null)
            {
                OrbitAroundParent o = new OrbitAroundParent(parentSystemObject);
                o.Parse(rootElem);
                return o;
            }

            return null;
        }


        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                // Speed is read first and period second, so a rotationPeriod attribute overrides
                // rotationSpeed when both are present.
                rotationSpeed = XmlParser.ParseFloatAttribute("rotationSpeed", rootElem, rotationSpeed);
                rotationPeriod = XmlParser.ParseFloatAttribute("rotationPeriod", rootElem, rotationPeriod);
                radius = XmlParser.ParseFloatAttribute("radius", rootElem, radius);
                
                base.Parse(rootElem);
            }
        }


        public override void Update()
        {
            if (parent == null)
                throw new System.ApplicationException("Animation source lost parent!");
        }


        public override void LateUpdate()
        {
            // This is the fraction of the current turn, in [0, 1), converted to radians;
            // Math.Floor keeps it in range for negative times or periods. Example: period 5 at
            // time 7.5 gives 0.5, so rotation is π and the position is −v2 × radius.
            double time = TimeManager.Get().time / rotationPeriod;
            rotation = 2f * Mathf.PI * (float)(time - Math.Floor(time));

            float f1 = Mathf.Sin(rotation);
            float f2 = Mathf.Cos(rotation);

            Vector3d newPosition = (v1 * f1 + v2 * f2) * radius;

			parent.localPosition = newPosition;
        }	
    }
}
