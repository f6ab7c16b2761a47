/*
 * Spins the parent object about a chosen axis, with a period measured in simulated time. The axis
 * is random unless XML supplies one. Each Update rebuilds the rotation from scratch, so nothing
 * accumulates between frames. alignRotation is cached and recomputed whenever either alignment
 * vector is set.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
    /// <summary>
    /// A kludge class to roughly simulate a random tumble used for asteroids and comets.
    /// </summary>
    public class RandomTumble : AnimationSource
    {
        [ExposedMember]public float rotation;
        [ExposedMember]public float phaseAngle;
        [ExposedMember]public float rotationPeriod;
        /// <summary>
        /// Axis in the object's own space about which it spins; the constructor sets it to a random
        /// direction.
        /// </summary>
        [ExposedMember]public Vector3 rotationAxis = Vector3.zero;
        [ExposedMember]public bool inheritOrientation;

        private Vector3 _axisAlignedVector = Vector3.up;
        private Vector3 _zeroAlignedVector = Vector3.forward;
        /// <summary>
        /// Maps local forward onto axisAlignedVector, with zeroAlignedVector as up. The property
        /// setters keep it in step with the two vectors.
        /// </summary>
        private Quaternion alignRotation = Quaternion.identity; //initial is the identity quaternion

        public RandomTumble(SystemObject parentBody) : base(parentBody)
        {
            rotationAxis = UnityEngine.Random.onUnitSphere;    //Random axis
            rotation = 0;
            rotationPeriod = 1;

            alignRotation = Quaternion.LookRotation(_axisAlignedVector, _zeroAlignedVector);
        }

		#region PROPERTIES
        [ExposedMember]
        public float rotationSpeed
        {
            // Degrees per time unit, stored as a period, so speed 36 gives period 10.
            get { return 360f / rotationPeriod; }
            set { rotationPeriod = 360f / value; }
        }

        [ExposedMember]
        public Vector3 zeroAlignedVector
        {
            get
            { return _zeroAlignedVector; }
            set
            { _zeroAlignedVector = value;
                alignRotation = Quaternion.LookRotation(_axisAlignedVector, _zeroAlignedVector);   //recompute
            }
        }

        [ExposedMember]
        public Vector3 axisAlignedVector
        {
            get
            { return _axisAlignedVector; }
            set
            { _axisAlignedVector = value;
                alignRotation = Quaternion.LookRotation(_axisAlignedVector, _zeroAlignedVector);   //recompute
            }
        }

		#endregion
        
        public static RandomTumble Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            if (parentSystemObject != null)
            {
                RandomTumble r = new RandomTumble(parentSystemObject);
                r.Parse(rootElem);
                return r;
            }

            return null;
        }


        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                rotationAxis = XmlParser.ParseVector3Attribute("rotationAxis", rootElem, rotationAxis);

                // Speed is read before period, so a rotationPeriod attribute overrides
                // rotationSpeed when both are given.
                rotationSpeed = XmlParser.ParseFloatAttribute("rotationSpeed", rootElem, rotationSpeed);
                rotationPeriod = XmlParser.ParseFloatAttribute("rotationPeriod", rootElem, rotationPeriod);
                phaseAngle = XmlParser.ParseFloatAttribute("phaseAngle", rootElem, phaseAngle);
                inheritOrientation = XmlParser.ParseBoolAttribute("inheritOrientation", rootElem, inheritOrientation);

                // Both are assigned through the properties, so alignRotation is recomputed after
                // each vector is read.
                axisAlignedVector = XmlParser.ParseVector3Attribute("axisAlignedVector", rootElem, axisAlignedVector);
                zeroAlignedVector = XmlParser.ParseVector3Attribute("zeroAlignedVector", rootElem, zeroAlignedVector);

                base.Parse(rootElem);
            }
        }

        public override void Update()
        {
            if (parent == null)
				throw new System.ApplicationException("Animation source lost parent!");

            double time = TimeManager.Get().time / rotationPeriod;
            // Degrees into the current turn plus phaseAngle. For example, period 10 at time 25
            // with phase 30 is half a turn: 180 + 30 = 210°.
            rotation = 360f * (float) (time - Math.Floor(time)) + phaseAngle;
            
            // Starting from identity each frame means last frame's rotation is not built upon.
            parent.transform.rotation = Quaternion.identity;

            // With inheritOrientation, the spin is expressed in the orientation of the parent
            // object's own parent.
            if(inheritOrientation && parent.parent != null)
                parent.transform.rotation *= parent.parent.transform.rotation;

            parent.transform.rotation *= alignRotation;
            parent.transform.rotation *= Quaternion.AngleAxis(rotation, Vector3.forward);
			// Read right to left on a local vector: the inverse look rotation carries rotationAxis
			// onto forward, the spin turns about forward, and alignRotation carries forward onto
			// axisAlignedVector. The object's rotationAxis therefore ends up along
			// axisAlignedVector and spins about it.
			parent.transform.rotation *= Quaternion.Inverse(Quaternion.LookRotation(rotationAxis));
        }
		
		public override void LateUpdate()
		{
			
		}
	}
}
