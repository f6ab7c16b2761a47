/*
 * Turns the parent object about one of its own axes, in LateUpdate, by a signed angle derived from
 * the direction to a target object found by id. Parse builds a source only when there is a parent
 * and a non-empty target attribute, then reads the two local axis vectors. The target is resolved
 * lazily on each LateUpdate until it is found, and Dispose drops the reference.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	public class OneDegreeAlignPlane : AnimationSource
	{
        /// <summary>
        /// Resolved from lookTargetId in LateUpdate. It stays null, and nothing rotates, while no
        /// object with that id exists.
        /// </summary>
        private WeakSystemObject _lookTarget;
        /// <summary>
        /// Both axis vectors are in the parent's local space and are turned into world directions
        /// each frame.
        /// </summary>
        [ExposedMember]public Vector3 rotationAxisVector = Vector3.forward;
        [ExposedMember]public Vector3 planeNormalVector = Vector3.right;

        private string lookTargetId = string.Empty;

		public OneDegreeAlignPlane(SystemObject parentBody, string lookTargetName) : base(parentBody)
        {
            lookTargetId = lookTargetName;
        }

        [ExposedMember]
        public SystemObject lookTarget
        {
            get
            { return _lookTarget; }
        }

        public static OneDegreeAlignPlane Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            string setAlignOrbitTarget = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);

			if (parentSystemObject != null && setAlignOrbitTarget != string.Empty)
			{
				OneDegreeAlignPlane planeAlignment = new OneDegreeAlignPlane(parentSystemObject, setAlignOrbitTarget);
				planeAlignment.Parse(rootElem);
				return planeAlignment;
			}

            return null;
        }


        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                rotationAxisVector = XmlParser.ParseVector3Attribute("rotationAxisVector", rootElem, rotationAxisVector);
                planeNormalVector = XmlParser.ParseVector3Attribute("planeNormalVector", rootElem, planeNormalVector);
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
                //Plane to point in
                Vector3 rotationAxis = parent.transform.TransformDirection(rotationAxisVector);
                Vector3 planeNormal = parent.transform.TransformDirection(planeNormalVector);
                
				// p is the world direction to the target. p2 removes p's component along the
				// rotation axis. p3 first removes the component along the plane normal and then
				// the one along the axis, so p2 and p3 both lie in the plane perpendicular to the
				// axis.
				Vector3 p = (Vector3) (lookTarget.worldPosition - parent.worldPosition);
				Vector3 p1 = p - Vector3.Project(p, planeNormal);
				Vector3 p2 = p - Vector3.Project(p, rotationAxis);
				Vector3 p3 = p1 - Vector3.Project(p1, rotationAxis);
				// Vector3.Angle gives the unsigned angle in degrees, and the sign of the cross
				// product along the axis picks the direction. Mathf.Sign returns 1 when that dot
				// product is zero.
				float rotVector = Vector3.Angle(p2, p3) * Mathf.Sign(Vector3.Dot(rotationAxis, Vector3.Cross(p3, p2)));

				// Multiplying on the right applies the rotation in the parent's local frame, which
				// is why the local rotationAxisVector is used here rather than the world-space
				// rotationAxis.
				Quaternion rotation = Quaternion.AngleAxis(rotVector, rotationAxisVector);
				parent.transform.rotation *= rotation;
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
