/*
 * An animation source that sets its object's world rotation every Update, and sets it again in
 * LateUpdate when the parent's orientation may have changed later in the frame. Parse reads a
 * quaternion and then Euler angles. The rotation is either taken as world or composed with the
 * parent's current rotation.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	// Holds the object at a fixed orientation, relative to its parent's when inheritOrientation is set. Unless
	// assumeParentOrientationIsConstant, it is set again in LateUpdate, after the parent's sources turned the parent.
	public class ConstantOrientation : AnimationSource
	{
		[ExposedMember] public Quaternion orientation = Quaternion.identity;
		[ExposedMember] public bool inheritOrientation = false;
		[ExposedMember] public bool assumeParentOrientationIsConstant = true;

		public ConstantOrientation(SystemObject parentBody) : base(parentBody)
		{
		}

		/// <summary>
		/// Without a parent no source is made and the result is null.
		/// </summary>
		public static ConstantOrientation Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if (parentSystemObject != null)
			{
				ConstantOrientation source = new ConstantOrientation(parentSystemObject);
				source.Parse(rootElem);
				return source;
			}
			return null;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				orientation = XmlParser.ParseQuaternionAttribute("quaternion", rootElem, orientation);
				// Read after the quaternion, so when both attributes are present the Euler angles
				// win.
				orientation = XmlParser.ParseEulerAnglesAttribute("eulerAngles", rootElem, orientation);
				inheritOrientation = XmlParser.ParseBoolAttribute("inheritOrientation", rootElem, inheritOrientation);
				assumeParentOrientationIsConstant = XmlParser.ParseBoolAttribute("assumeParentOrientationIsConstant", rootElem, assumeParentOrientationIsConstant);
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			// Update needs a parent and throws without one. LateUpdate does not check.
			if (parent == null)
				throw new ApplicationException("Animation source lost parent!");

			Apply();
		}

		public override void LateUpdate()
		{
			if (!assumeParentOrientationIsConstant)
				Apply();
		}

		private void Apply()
		{
			// Rotation is parent's rotation first, then orientation in the parent's axes. With no
			// grandparent the stored orientation is used as the world rotation.
			if (inheritOrientation && parent.parent != null)
				parent.transform.rotation = parent.parent.transform.rotation * orientation;
			else
				parent.transform.rotation = orientation;
		}
	}
}
