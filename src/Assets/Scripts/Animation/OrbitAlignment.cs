/*
 * Orients the parent object in LateUpdate from its local position and velocity, which orbit
 * sources such as KeplerianOrbit write in Update. Update only checks that the parent is still
 * attached, and the class keeps no fields of its own.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	/// <summary>
	/// Keeps the rendered object's forward axis along its orbital velocity
	/// and its up axis along the normal of the orbital plane.
	/// </summary>
	public class OrbitAlignment : AnimationSource
	{
		public OrbitAlignment(SystemObject parentBody)
            : base(parentBody)
        {
        }
        
        public static OrbitAlignment Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            if (parentSystemObject != null)
            {
                OrbitAlignment o = new OrbitAlignment(parentSystemObject);
                o.Parse(rootElem);
                return o;
            }

            return null;
        }


        public override void Update()
        {
			if (parent == null)
                throw new System.ApplicationException("Animation source lost parent!");
        }


        public override void LateUpdate()
        {
            // LookRotation needs non-zero vectors, so an object with no parent or with zero
            // position or velocity gets the identity rotation instead. Example: position (1,0,0)
            // and velocity (0,0,1) give up = position × velocity = (0,−1,0).
            if (parent.parent != null && parent.localVelocity != Vector3d.zero && parent.localPosition != Vector3d.zero)
                parent.transform.rotation = Quaternion.LookRotation(parent.localVelocity, Vector3.Cross(parent.localPosition, parent.localVelocity));
            else
                parent.transform.rotation = Quaternion.identity;
        }


		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				
			}
			
			base.Dispose(disposing);
		}
	}
}
