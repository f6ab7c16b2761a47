/*
 * An animation source that writes its object's local position and zero velocity each Update.
 * LateUpdate does nothing. Parse reads the offset and the inheritOrientation flag, and a source is
 * made only when a parent object is given.
 */
using System;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

namespace Explorer.Animation
{
	// Holds the object at a fixed offset from its parent, in the parent's axes when inheritOrientation is set.
	public class ConstantPosition : AnimationSource
	{
		[ExposedMember] public Vector3d position = Vector3d.zero;
		[ExposedMember] public bool inheritOrientation = false;

		public ConstantPosition(SystemObject parentBody) : base(parentBody)
		{
		}

		/// <summary>
		/// With no parent object the result is null.
		/// </summary>
		public static ConstantPosition Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if (parentSystemObject != null)
			{
				ConstantPosition source = new ConstantPosition(parentSystemObject);
				source.Parse(rootElem);
				return source;
			}
			return null;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				position = XmlParser.ParseVector3dAttribute("position", rootElem, position);
				inheritOrientation = XmlParser.ParseBoolAttribute("inheritOrientation", rootElem, inheritOrientation);
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if (parent == null)
				throw new ApplicationException("Animation source lost parent!");

			// Only the direction turns with the parent's parent's transform. No translation is
			// added, because localPosition is already relative to that parent.
			if (inheritOrientation && parent.parent != null)
				parent.localPosition = Vector3d.TransformAsDirection(parent.parent.transform, position);
			else
				parent.localPosition = position;
			// Velocity is set to zero every frame, even when the turned offset changes.
			parent.localVelocity = Vector3d.zero;
		}

		public override void LateUpdate()
		{
		}
	}
}
