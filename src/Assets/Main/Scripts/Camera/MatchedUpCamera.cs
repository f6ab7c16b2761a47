using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Orbits its target (drag to orbit, scroll to zoom) with the view's up matched to the target's up axis.
[Serializable]
public class MatchedUpCamera : CameraState, IHasCameraLookTarget
{
	public MatchedUpCamera(Camera parent, SystemObject target, bool inheritRotation, Vector3d localPosition) : base(parent)
	{
		_target = target;
		if (this.target == null)
		{
			throw new ApplicationException("Error: Matched up camera can not be created with an invalid target");
		}
		this.inheritRotation = inheritRotation;

		pitchYawLook = new PitchYawLookController(Quaternion.Inverse(upRotation) * Quaternion.LookRotation(-(Vector3)localPosition), true, true);

		zoomController = new ZoomController((float)(localPosition.magnitude / targetOrbitRadius));
		zoomController.minZoomLevel = 1.05f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / targetOrbitRadius);
	}

	[ExposedMember]
	public SystemObject target
	{
		get { return _target; }
	}

	[ExposedMember]
	public double targetOrbitRadius
	{
		get
		{
			if (target == null)
			{
				return 0.0;
			}
			return (target.flyToRadius == 0.0) ? target.objectRadius : target.flyToRadius;
		}
	}

	[ExposedMember]
	public double realDistanceFromTarget
	{
		get { return zoomController.zoomLevel * targetOrbitRadius; }
	}

	// A frame whose up is the target's up; it turns with the target only when inheriting its rotation.
	[ExposedMember]
	public Quaternion upRotation
	{
		get
		{
			if (target == null)
			{
				return Quaternion.identity;
			}
			return inheritRotation ? target.transform.rotation : Quaternion.FromToRotation(Vector3.up, target.transform.up);
		}
	}

	public override Vector3d GetPosition()
	{
		return position;
	}

	public override Quaternion GetOrientation()
	{
		return upRotation * pitchYawLook.GetOrientation();
	}

	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			pitchYawLook.Dispose();
			zoomController = null;
			_target = null;
		}
		base.Dispose(disposing);
	}

	public override void TryUpdate(bool ignoreUser)
	{
		if (target == null)
		{
			Console.Get().Write("Warning: Matched up camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		oldPosition = position;

		pitchYawLook.Update(parent, ignoreUser);
		zoomController.Update(parent, ignoreUser);
		position = target.worldPosition - (Vector3d)(GetOrientation() * Vector3.forward) * realDistanceFromTarget;
	}

	public override void Restore()
	{
		position = oldPosition;
		zoomController.Restore();
		pitchYawLook.Restore();

		TryUpdate(true);
	}

	[ExposedMember]
	public PitchYawLookController pitchYawLook;

	[ExposedMember]
	public ZoomController zoomController;

	public bool inheritRotation;

	private WeakSystemObject _target;
	private Vector3d position = Vector3d.zero;
	private Vector3d oldPosition;
}

} // namespace Explorer.Camera
