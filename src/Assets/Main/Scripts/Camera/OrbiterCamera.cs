/*
 * Orbits a target like the orbit camera, but in a frame that moves with the target's flight.
 * correctionRotation points forward along the target's velocity, with up pointing away from its
 * parent body. The pitch/yaw controller turns within that frame, and its direction sets the
 * camera's offset at zoom × target radius. TryUpdate and Restore follow the same save, update and
 * recompute order as the other camera states.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

[Serializable]
public class OrbiterCamera : CameraState, IHasCameraLookTarget
{
	public OrbiterCamera(Camera parent, SystemObject target, bool inheritRotation, Vector3d localPosition) : base(parent)
	{
		_target = target;
		if (this.target == null)
		{
			throw new ApplicationException("Error: Orbiter camera can not be created with an invalid target");
		}
		
		// Multiplying by the inverse correction first makes correction × look equal the current
		// camera-to-target direction, so the view does not jump when this camera takes over.
		pitchYawLook = new PitchYawLookController(Quaternion.Inverse(correctionRotation) * Quaternion.LookRotation(target.worldPosition - parent.position), true, false);
		
		// Only the length of localPosition is used, as the starting zoom in target radii. Its
		// direction is ignored.
		zoomController = new ZoomController( (float)(localPosition.magnitude / targetOrbitRadius) );
		zoomController.minZoomLevel = 1.05f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / targetOrbitRadius);  
	}
	
	#region Public properties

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
		get
		{
			return zoomController.zoomLevel * targetOrbitRadius;
		}
	}

	[ExposedMember]
	public virtual Quaternion correctionRotation
	{
		get
		{
			if (target == null)
			{
				return Quaternion.identity;
			}
			// Reads target.parent, so the target must have a parent. Velocity gives forward, and
			// the outward vector from the parent gives up.
			return Quaternion.LookRotation(target.localVelocity, target.worldPosition - target.parent.worldPosition);
		}
	}

	public override Vector3d GetPosition()
	{
		return position;
	}
	
	public override Quaternion GetOrientation()
	{
		return correctionRotation * pitchYawLook.GetOrientation();
	}
	#endregion

	#region IDisposable implementation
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
	#endregion
	#region ICameraState implementation
	public override void TryUpdate(bool ignoreUser)
	{
		if (target == null)
		{	
			Console.Get().Write("Warning: Orbiter camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		oldPosition = position;
		
		pitchYawLook.Update(parent, ignoreUser);
		// if we happen to be flying backward, let's be nice about it...
		pitchYawLook.SetFrameParent(null);	

		zoomController.Update(parent, ignoreUser);		
		UpdatePosition();
	}

	public override void Restore()
	{
		position = oldPosition;
		zoomController.Restore();
		pitchYawLook.Restore();
		    
		// Recomputes with user input ignored. oldPosition becomes the restored position.
		TryUpdate(true);
	}
	
	private void UpdatePosition()
	{		
		// Uses the same product as GetOrientation, so the reported direction and the position
		// agree.
		Quaternion correctedOrientation = correctionRotation * pitchYawLook.GetOrientation();
		Vector3d orbitVector = correctedOrientation * Vector3.forward;
		double orbitDistance = realDistanceFromTarget;
		Vector3d targetPosition = target.worldPosition;
		Vector3d offset = (-orbitVector * orbitDistance);
		position = targetPosition + offset;
	}
	#endregion
	
	#region Public fields
	
	[ExposedMember]
	public PitchYawLookController pitchYawLook;
	
	[ExposedMember]
	public ZoomController zoomController;
	
	#endregion
	#region Implementation

	private Explorer.Objects.WeakSystemObject _target;
	private Vector3d position = Vector3d.zero; //this is the saved result of the last update
	private Vector3d oldPosition;
	#endregion
}

} // namespace Explorer.Camera
