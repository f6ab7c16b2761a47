/*
 * Circles a centre at a fixed distance in the plane of rightVector and forwardVector, always
 * facing the centre. The centre is the target's position, or the world origin when there is no
 * target. Each TryUpdate advances angle by angularVelocity × frame time, in radians, then
 * recomputes position and orientation. Unlike the other states, it never falls back to free fly.
 */
using System;
using EcmaScript;
using UnityEngine;
using Explorer.Objects;

namespace Explorer.Camera
{

public class SpinCamera : CameraState
{
	public SpinCamera(Camera parent)
		: base(parent)
	{
		target = parent.lookTarget;
	}

	public SpinCamera(Camera parent, SystemObject target)
		: base(parent)
	{
		this.target = target;
	}
	
	[ExposedMember]
	public SystemObject target
	{
		get { return _target; }
		set { _target = value; }
	}

	[ExposedMember]
	public double angle;
	
	[ExposedMember]
	public double angularVelocity;
	
	[ExposedMember]
	public double distance;
	
	[ExposedMember]
	public bool useTargetFrame;
	
	[ExposedMember]
	public Vector3d rightVector = Vector3d.right;
	
	[ExposedMember]
	public Vector3d forwardVector = Vector3d.forward;
	
	[ExposedFunction]
	public override Vector3d GetPosition()
	{
		return position;
	}
	
	[ExposedFunction]
	public override Quaternion GetOrientation()
	{
		return orientation;
	}

	public override void TryUpdate(bool ignoreUser)
	{
		UpdateAngle();
		UpdatePositionAndOrientation();
	}

	private void UpdateAngle()
	{
		double dt = Common.Time.DeltaTimeManager.dtAsDouble;
		
		// For example, 0.5 rad/s at dt = 0.02 adds 0.01 rad.
		angle += angularVelocity * dt;
	}

	private void UpdatePositionAndOrientation()
	{
		Vector3d right = rightVector;
		Vector3d forward = forwardVector;
		if (useTargetFrame && target != null)
		{
			// With useTargetFrame, the circle's axes turn with the target.
			right = Vector3d.TransformAsDirection(target.transform, right);
			forward = Vector3d.TransformAsDirection(target.transform, forward);
		}
		// Angle 0 puts the camera at right × distance, and angle π/2 at forward × distance.
		// distance starts at 0.
		Vector3d offset = right * System.Math.Cos(angle) * distance
				 + forward * System.Math.Sin(angle) * distance;
		
		if (target != null)
		{
			position = target.worldPosition + offset;
		}
		else
		{
			position = offset;
		}
		// Up is forward × right, which is +Y for the default axes.
		orientation = Quaternion.LookRotation(-(Vector3)offset, Vector3.Cross(forward, right));
	}

	public override void UpdateDuringTransitionFrom()
	{
		// Leaving this camera freezes the angle, while entering it keeps the spin going.
		UpdatePositionAndOrientation();
	}

	public override void UpdateDuringTransitionTo()
	{
		UpdateAngle();
		UpdatePositionAndOrientation();
	}
	
	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			target = null;
		}
		base.Dispose(disposing);
	}

	#region Implementation
	private Vector3d position = Vector3d.zero;
	private Quaternion orientation = Quaternion.identity;
	private Explorer.Objects.WeakSystemObject _target;
	#endregion
}

} // namespace Explorer.Camera
