/*
 * Follows a target from behind and slightly above it. The free-look orientation sets the view
 * direction. UpdatePosition places the camera back along it by three target radii times the zoom,
 * plus a lift that shrinks with a wider field of view and grows slowly with zoom. An optional
 * second object is used only while transitioning in, to turn the view toward it. Encode and Decode
 * save the target and orientation as a comma-separated string.
 */
using System;
using UnityEngine;
using Explorer.Objects;

namespace Explorer.Camera
{

[Serializable]
public class OverShoulderCamera : CameraState
{
	public OverShoulderCamera(Camera parent, SystemObject followTarget) : base(parent)
	{
		// Starts from the parent camera's current rotation. Zoom begins at 1 and may go down to
		// half the normal distance.
		freeLook = new FreeLookController(parent.transform.rotation, true);
		
		FollowTarget = followTarget;
		if(FollowTarget == null)
			throw new ApplicationException("Error: Over shoulder camera must be created with a valid target");
		
		zoomController = new ZoomController(1.0f);
		zoomController.minZoomLevel = 0.5f;
		// Maximum zoom is the camera's maximum distance measured in target radii. It is computed
		// after the target check, so shoulderRadius has a target to read.
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / shoulderRadius);
	}
	
	public OverShoulderCamera(Camera parent, SystemObject followTarget, Quaternion orientation) : base(parent)
	{
		freeLook = new FreeLookController(orientation, true);
		
		FollowTarget = followTarget;
		if(FollowTarget == null)
			throw new ApplicationException("Error: Over shoulder camera must be created with a valid target");
		
		zoomController = new ZoomController(1.0f);
		zoomController.minZoomLevel = 0.5f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / shoulderRadius);
	}
	
	public OverShoulderCamera(Camera parent, SystemObject followTarget, SystemObject lookTargetDuringTransition) : base(parent)
	{
		freeLook = new FreeLookController(parent.transform.rotation, true);
		
		FollowTarget = followTarget;
		if (FollowTarget == null)
		{
			throw new ApplicationException("Error: Over shoulder camera must be created with a valid target");
		}		
		
		zoomController = new ZoomController(1.0f);
		zoomController.minZoomLevel = 0.5f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / shoulderRadius);
		
		// Only this constructor sets a look target. Without one, UpdateLookAtDuringTransition does
		// nothing.
		LookTargetDuringTransition = lookTargetDuringTransition;
	}
	
	#region Public properties

	private SystemObject FollowTarget
	{
		get { return _followTarget; }
		set { _followTarget = value; }
	}
	
	private SystemObject LookTargetDuringTransition
	{
		get { return _lookTargetDuringTransition; }
		set { _lookTargetDuringTransition = value; }
	}

	public override Vector3d GetPosition()
	{
		return position;
	}
	
	public override Quaternion GetOrientation()
	{
		return freeLook.GetOrientation();
	}

	public double shoulderRadius
	{
		get
		{
			if (FollowTarget == null)
			{
				return 0.0;
			}
			// Same radius rule as the orbit cameras: flyToRadius, unless it is exactly 0, then
			// objectRadius.
			return (FollowTarget.flyToRadius == 0.0) ? FollowTarget.objectRadius : FollowTarget.flyToRadius;
		}
	}
	#endregion

	#region IDisposable implementation
	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			freeLook.Dispose();
			zoomController = null;
			FollowTarget = null;
			LookTargetDuringTransition = null;
		}
		base.Dispose(disposing);
	}
	#endregion
	#region ICameraState implementation
	public override void TryUpdate(bool ignoreUser)
	{
		if (FollowTarget == null)
		{
			Console.Get().Write("Warning: Over shoulder camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		oldPosition = position;
		
		freeLook.Update(parent, ignoreUser);
		freeLook.SetFrameParent(null);	
	
		zoomController.Update(parent, ignoreUser);		
		UpdatePosition();
	}

	public override void Restore()
	{
		position = oldPosition;
		zoomController.Restore();
		freeLook.Restore();
		    
		// Recomputes with user input ignored. oldPosition becomes the restored position.
		TryUpdate(true);
	}

	public override void UpdateDuringTransitionFrom()
	{
		freeLook.SettleDuringTransition(parent);
		zoomController.SettleDuringTransition(parent);
		UpdatePosition();
	}

	public override void UpdateDuringTransitionTo()
	{
		freeLook.SettleDuringTransition(parent);
		zoomController.SettleDuringTransition(parent);
		// The view is redirected after the controllers settle and before the position is computed.
		UpdateLookAtDuringTransition();
		UpdatePosition();
	}
	
	private void UpdatePosition()
	{
		double zoomFactor = zoomController.zoomLevel;
		Quaternion rotation = freeLook.GetOrientation();
		Vector3d back = (Vector3d)(rotation * Vector3.forward);
		Vector3d up = (Vector3d)(rotation * Vector3.up);
		
		// This will compute the proper back offset as if we were always looking at the target.  
		// Add up vector offset and interpolate between full and a fraction based on zoom level
		Vector3d offset =  -back * (shoulderRadius * 3.0 * zoomFactor)
			+ up * (shoulderRadius * (1.0 - 0.25 * System.Math.Sin(parent.fieldOfView * Mathf.Deg2Rad)) * (0.8 + 0.2 * zoomFactor));
		
		// Example for the offset above, with radius 10, zoom 1 and a 60° field of view: back 30
		// units, and up 10 × (1 − 0.25 × 0.866) × 1.0 ≈ 7.8 units. At zoom 2, back is 60 and up is
		// about 9.4.
		position = FollowTarget.worldPosition + offset;
	}

	private void UpdateLookAtDuringTransition()
	{
		// Note: this is a hack.
		if (LookTargetDuringTransition != null)
		{
			Transform targetTransform = freeLook.GetTargetTransform();
			Vector3 targetForward = (Vector3)(LookTargetDuringTransition.worldPosition - parent.position).normalized;
			Vector3 targetUp = targetTransform.up;
			// Rotates the free-look controller's own target transform, keeping its current up
			// vector.
			targetTransform.LookAt(targetForward, targetUp);
		}
	}
	
	#region Encoding
	public override string Encode()
	{
		string str = string.Empty;
		
		// The layout is "c,<target id>,<orientation>". Zoom and the transition look target are not
		// stored, so a decoded camera starts at zoom 1.
		string camType = "c";
		str += camType;
		str += ",";
		
		str += FollowTarget.id;
		str += ",";

		str += Common.BasicTypeEncoding.Encode(GetOrientation());
		
		return str;
	}
	
	public static CameraState Decode(string str, Camera parent)
	{
		string[] components = str.Split(new char[]{','});
		
		// Indexing starts at the target id, so the type tag must already be removed. A null lookup
		// makes the constructor throw.
		SystemObject target = Application.Get().GetObjectById(components[0]);
		Quaternion frameOrientation = Common.BasicTypeEncoding.DecodeToQuaternion(components[1]);
		
		return new OverShoulderCamera(parent, target, frameOrientation);
	}
	#endregion
	#endregion
	
	#region Public fields
	public FreeLookController freeLook;
	public ZoomController zoomController;
	#endregion
	#region Implementation

	private Explorer.Objects.WeakSystemObject _followTarget;
	private Explorer.Objects.WeakSystemObject _lookTargetDuringTransition;
	private Vector3d position = Vector3d.zero;
	private Vector3d oldPosition;
	#endregion
}

} // namespace Explorer.Camera
