using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Stays at the point of the target's frame where it started and looks at the target (up: the target's up);
// a drag turns the view away from the target within the pitch limits.
[Serializable]
public class LocalPointLimitedLookAtCamera : CameraState, IHasCameraLookTarget
{
	public LocalPointLimitedLookAtCamera(Camera parent, SystemObject target) : base(parent)
	{
		_target = target;
		if (this.target == null)
		{
			throw new ApplicationException("Error: Local point camera can not be created with an invalid target");
		}
		localPoint = Vector3d.InverseTransformAsDirection(target.transform, parent.position - target.worldPosition);
		offsetLook = new PitchYawLookController(Quaternion.identity, true, true);
		UpdatePosition();
	}

	[ExposedMember]
	public SystemObject target
	{
		get { return _target; }
	}

	public override Vector3d GetPosition()
	{
		return position;
	}

	public override Quaternion GetOrientation()
	{
		return lookAtOrientation * offsetLook.GetOrientation();
	}

	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			offsetLook.Dispose();
			_target = null;
		}
		base.Dispose(disposing);
	}

	public override void TryUpdate(bool ignoreUser)
	{
		if (target == null)
		{
			Console.Get().Write("Warning: Local point camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		offsetLook.Update(parent, ignoreUser);
		UpdatePosition();
	}

	public override void Restore()
	{
		offsetLook.Restore();
		TryUpdate(true);
	}

	private void UpdatePosition()
	{
		position = target.worldPosition + Vector3d.TransformAsDirection(target.transform, localPoint);
		lookAtOrientation = Quaternion.LookRotation((Vector3)(target.worldPosition - position), target.transform.up);
	}

	// The camera's point in the target's frame.
	[ExposedMember]
	public Vector3d localPoint;

	[ExposedMember]
	public PitchYawLookController offsetLook;

	private WeakSystemObject _target;
	private Vector3d position = Vector3d.zero;
	private Quaternion lookAtOrientation = Quaternion.identity;
}

} // namespace Explorer.Camera
