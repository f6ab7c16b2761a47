/*
 * Sets the parent object's rotation every LateUpdate by spinning it about an axis, optionally
 * re-aiming that axis each frame at another object looked up by lookTargetId. The angle either
 * accumulates from rotationSpeed times the frame's time delta when isSimulatingRotation is set, or
 * is derived from absolute time modulo rotationPeriod. Parse fills the fields from XML attributes
 * and then lets the base class read the coverage window; Update only checks that the parent still
 * exists.
 */
using System;
using UnityEngine;
using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation 
{
	public class RotateAroundVector : AnimationSource
	{
		[EcmaScript.ExposedMember]
		public bool isSimulatingRotation = false;
		private double _rotation = 0.0;

		[EcmaScript.ExposedMember]
		public double rotationPhase = 0.0;
		[EcmaScript.ExposedMember]
		public bool inheritOrientation = false;
		[EcmaScript.ExposedMember]
		public double rotationPeriod = 10.0;
		[EcmaScript.ExposedMember]
		public Vector3d rotationAxis = Vector3d.forward;
        [EcmaScript.ExposedMember]
        public bool isLockedOntoLookTarget = true;
        [EcmaScript.ExposedMember]
        public string lookTargetId = string.Empty;

		public RotateAroundVector(SystemObject parentBody) 
		: base(parentBody) { }
		
		[EcmaScript.ExposedMember]
		public double rotation
        { get { return _rotation; } }
		[EcmaScript.ExposedMember]
		public double rotationSpeed
        {
            // Degrees per time unit, so a period of 10 gives 36; an infinite period gives 0.
            get { return (360.0 / rotationPeriod); }
            set
            {
                // A zero speed is stored as an infinite period, which the getter turns back into a
                // speed of 0.
                if (value != 0.0)
                {
                    rotationPeriod = (360.0 / value);
                }
                else // Not moving, equals infinite period
                {
                    rotationPeriod = double.PositiveInfinity;
                }
            }
        }
        [EcmaScript.ExposedMember]
        public Vector3d vectorToLookTarget
        { 
            get {
                // The target is looked up by id on every read; with no target or no parent the
                // current axis is returned, so a locked axis stays unchanged.
                var target = Application.Get().GetObjectById(this.lookTargetId);
                if (target != null && parent != null)
                {
                    return (target.worldPosition - parent.worldPosition).normalized;
                }
                else
                {
                    return this.rotationAxis;
                }
            }            
        }

		/// <summary>
		/// Returns null when there is no parent, without reading the XML.
		/// </summary>
		public static RotateAroundVector Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if (parentSystemObject != null)
			{
				RotateAroundVector nanimationSource = new RotateAroundVector(parentSystemObject);
				nanimationSource.Parse(rootElem);
				
				return nanimationSource;
			}
			
			return null;
		}
		
		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				this.isSimulatingRotation = XmlParser.ParseBoolAttribute("isSimulatingRotation", rootElem, this.isSimulatingRotation);
				this.inheritOrientation = XmlParser.ParseBoolAttribute("inheritOrientation", rootElem, this.inheritOrientation);
				this.rotationPhase = XmlParser.ParseDoubleAttribute("rotationPhase", rootElem, this.rotationPhase);
				// Speed is applied before period, so if both attributes are present the period
				// read next overrides the speed.
				this.rotationSpeed = XmlParser.ParseDoubleAttribute("rotationSpeed", rootElem, this.rotationSpeed);
				this.rotationPeriod = XmlParser.ParseDoubleAttribute("rotationPeriod", rootElem, this.rotationPeriod);
				this.rotationAxis = XmlParser.ParseVector3dAttribute("rotationAxis", rootElem, this.rotationAxis);
                this.isLockedOntoLookTarget = XmlParser.ParseBoolAttribute("isLockedOntoLookTarget", rootElem, this.isLockedOntoLookTarget);
                this.lookTargetId = XmlParser.ParseStringAttribute("lookTargetId", rootElem, this.lookTargetId);

				base.Parse(rootElem);
			}
		}

		override public void Update()
		{
			if ( parent == null ) { throw new ApplicationException("Animation source lost parent!"); }
		}

		override public void LateUpdate()
		{
            if (this.isLockedOntoLookTarget)
            {
                this.rotationAxis = this.vectorToLookTarget;
            }
            if (this.isSimulatingRotation)
            {
                _rotation += this.rotationSpeed * Explorer.TimeManager.Get().timeDelta;
                // Wraps the angle into [0, 360): 370 becomes 10 and -30 becomes -30 + 360 = 330.
                _rotation -= Math.Floor(_rotation / 360.0) * 360.0;
            }
            // Non-simulation updates only when needed
            else if (this.rotationPeriod != 0)
            {
                // Time 25 with period 10 gives 2.5 periods, so the fractional 0.5 yields 180
                // degrees.
                double periods = (Explorer.TimeManager.Get().time / this.rotationPeriod);
                _rotation = 360f * (float)(periods - Math.Floor(periods));
            }
            // A zero or NaN axis would give no usable rotation, so the transform is left alone.
            if ((this.rotationAxis != Vector3d.zero) && (!double.IsNaN(this.rotationAxis.x)))
            {					
				Quaternion quat = Quaternion.AngleAxis((float)(_rotation + this.rotationPhase), this.rotationAxis);					

				// Inheriting composes the angle-axis turn onto the grandparent's rotation;
				// otherwise LookRotation points forward along the axis and the angle is applied as
				// a roll about local z.
				if (this.inheritOrientation && (parent.parent != null))
				{
					parent.transform.rotation = parent.parent.transform.rotation * quat;
				}
				else
				{
					parent.transform.rotation = Quaternion.LookRotation(this.rotationAxis) * Quaternion.Euler(0f, 0f, (float)(_rotation + this.rotationPhase));;
				}
			}
		}
	}
}
