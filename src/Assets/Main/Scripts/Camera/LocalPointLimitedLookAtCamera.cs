using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Stays at the point of the target's frame where it started and looks at the target (up: the target's up);
// a drag turns the view away from the target within the pitch limits.
[Serializable]
public class LocalPointLimitedLookAtCamera : OrbiterCamera
{
	public LocalPointLimitedLookAtCamera(Camera parent, SystemObject target) : base(parent, target, false, Vector3d.zero)
	{
		localPoint = Vector3d.InverseTransformAsDirection(target.transform, parent.position - target.worldPosition);
		pitchYawLook = new PitchYawLookController(Quaternion.identity, true, true);
		UpdatePosition();
	}

	public override Vector3d GetPosition()
	{
		return position;
	}

	public override Quaternion GetOrientation()
	{
		return lookAtOrientation * pitchYawLook.GetOrientation();
	}

	public override void TryUpdate(bool ignoreUser)
	{
		if (target == null)
		{
			base.TryUpdate(ignoreUser);
			return;
		}
		pitchYawLook.Update(parent, ignoreUser);
		UpdatePosition();
	}

	public override void Restore()
	{
		pitchYawLook.Restore();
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

	private Vector3d position = Vector3d.zero;
	private Quaternion lookAtOrientation = Quaternion.identity;
}

} // namespace Explorer.Camera
