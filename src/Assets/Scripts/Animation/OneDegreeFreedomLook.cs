using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	/// <summary>
	/// Turns the parent toward a target using only rotation about one axis. That axis is defined in
	/// the grandparent's frame, so parent.parent must exist.
	/// </summary>
	public class OneDegreeFreedomLook : AnimationSource
	{
        private WeakSystemObject _lookTarget;
        private string lookTargetId = string.Empty;

        private Vector3 _axisVector = Vector3.up;
        private Vector3 _forwardVector = Vector3.forward;
        private Vector3 _axisAlignedVector = Vector3.up;
        [ExposedMember] public Quaternion nonPointingRotation = Quaternion.identity;
        private Quaternion alignRotation = Quaternion.identity; //initial is the identity quaternion


        public OneDegreeFreedomLook(SystemObject parentBody, string lookTargetName) : base(parentBody)
        {
            lookTargetId = lookTargetName;
            // Caches the inverse of the model's own forward/up frame. Both setters that change
            // those vectors recompute it; axisVector does not affect it.
            alignRotation = Quaternion.Inverse(Quaternion.LookRotation(_forwardVector, _axisAlignedVector));
        }

		#region PROPERTIES
        
        [ExposedMember]
        public SystemObject lookTarget
        {
            get
            { return _lookTarget; }
        }

        [ExposedMember]
        public Vector3 axisVector
        {
            get
            { return _axisVector; }
            set 
            { _axisVector = value; }
        }


        [ExposedMember]
        public Vector3 forwardVector
        {
            get
            { return _forwardVector; }
            set
            { _forwardVector = value;
                    alignRotation = Quaternion.Inverse(Quaternion.LookRotation(_forwardVector, _axisAlignedVector));
            }
        }

        [ExposedMember]
        public Vector3 axisAlignedVector
        {
            get
            { return _axisAlignedVector; }
            set
            { _axisAlignedVector = value;
                    alignRotation = Quaternion.Inverse(Quaternion.LookRotation(_forwardVector, _axisAlignedVector));
            }
        }

		#endregion


        public static OneDegreeFreedomLook Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            string setLookTarget = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);

			if (parentSystemObject != null && setLookTarget != string.Empty)
			{
				OneDegreeFreedomLook look = new OneDegreeFreedomLook(parentSystemObject, setLookTarget);
				look.Parse(rootElem);
				return look;
			}

            return null;
        }

        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                axisVector = XmlParser.ParseVector3Attribute("axisVector", rootElem, axisVector);
                forwardVector = XmlParser.ParseVector3Attribute("forwardVector", rootElem, forwardVector);
                axisAlignedVector = XmlParser.ParseVector3Attribute("axisAlignedVector", rootElem, axisAlignedVector);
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
			if (lookTarget == null)
				_lookTarget = (WeakSystemObject) Application.Get().GetObjectById(lookTargetId);
			

            if (lookTarget != null)
            {
				Vector3 v = (Vector3) (lookTarget.worldPosition - parent.worldPosition);
				// A zero vector means the target sits exactly at the parent. It is skipped because
				// it gives no direction to look along.
				if (v.sqrMagnitude != 0)
                {
					//Compute rotation as if the look target were directly in front of the object (assuming it was already looking at the right point)
					Vector3 rotationAxis = parent.parent.transform.TransformDirection(_axisVector);

					Vector3 projectedV = v - Vector3.Project(v, rotationAxis);
					parent.transform.rotation = Quaternion.LookRotation(projectedV, rotationAxis);

                    //Now correct for the planet facing the wrong way
					parent.transform.rotation *= alignRotation;
				}
            }
        }	


		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_lookTarget = null;
			}
			
			base.Dispose(disposing);
		}
    }
}
