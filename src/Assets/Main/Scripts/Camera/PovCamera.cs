/*
 * Keeps one object in view past another. The camera sits behind a follow target, shifted sideways
 * by an angle that depends on the follow target's radius, and is aimed at a look target. The user
 * can only roll, through an unsmoothed roll controller, and zoom. Each update runs roll input,
 * zoom, position, aiming and finally PostPositioningUpdate, in that order. The position uses the
 * roll transform's right axis, and aiming overwrites that transform's rotation before it is copied
 * into the reported orientation.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

[Serializable]
public class PovCamera : CameraState
{
	public PovCamera(Camera parent, SystemObject followTarget, SystemObject lookTarget) : base(parent)
	{
		// Passing false turns smoothing off, so after every PostPositioningUpdate the reported
		// orientation equals the aimed roll transform.
		freeRoll = new FreeRollController(parent.transform.rotation, false);
		
		FollowTarget = followTarget;
		LookTarget = lookTarget;
		// Both targets are required. If either is missing, the constructor throws before the zoom
		// limits are computed.
		if(FollowTarget == null || LookTarget == null)
			throw new ApplicationException("Error: POV camera must be created with valid follow and look targets");
		
		zoomController = new ZoomController(1.0f);
		zoomController.minZoomLevel = 0.5f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / shoulderRadius);
	}
	
	#region Public properties

	private SystemObject FollowTarget
	{
		get { return _followTarget; }
		set { _followTarget = value; }
	}
	
	private SystemObject LookTarget
	{
		get { return _lookTarget; }
		set { _lookTarget = value; }
	}

	public override Vector3d GetPosition()
	{
		return position;
	}
	
	public override Quaternion GetOrientation()
	{
		return freeRoll.GetOrientation();
	}

	public double shoulderRadius
	{
		get
		{
			if (FollowTarget == null)
			{
				return 0.0;
			}
			return (FollowTarget.flyToRadius == 0.0) ? FollowTarget.objectRadius : FollowTarget.flyToRadius;
		}
	}
	#endregion

	#region IDisposable implementation
	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			freeRoll.Dispose();
			zoomController = null;
			FollowTarget = null;
			LookTarget = null;
		}
		base.Dispose(disposing);
	}
	#endregion
	#region ICameraState implementation
	public override void TryUpdate(bool ignoreUser)
	{
		if (FollowTarget == null || LookTarget == null)
		{
			Console.Get().Write("Warning: POV camera lost a target", false);
			parent.SetFreeFly();
			return;
		}
		oldPosition = position;
		
		freeRoll.Update(parent, ignoreUser);
		zoomController.Update(parent, ignoreUser);		
		UpdatePosition();
		UpdateOrientation();
		freeRoll.PostPositioningUpdate();
	}

	public override void Restore()
	{
		position = oldPosition;
		zoomController.Restore();
		freeRoll.Restore();
		    
		// Recomputes with user input ignored. oldPosition becomes the restored position.
		TryUpdate(true);
	}

	public override void UpdateDuringTransitionFrom()
	{
		if (FollowTarget == null || LookTarget == null)
		{
			Console.Get().Write("Warning: POV camera lost a target", false);
			parent.SetFreeFly();
			return;
		}
		freeRoll.SettleDuringTransition(parent);
		zoomController.SettleDuringTransition(parent);
		UpdatePosition();
		UpdateOrientation();
		freeRoll.PostPositioningUpdate();
	}

	public override void UpdateDuringTransitionTo()
	{
		if (FollowTarget == null || LookTarget == null)
		{
			Console.Get().Write("Warning: POV camera lost a target", false);
			parent.SetFreeFly();
			return;
		}
		freeRoll.SettleDuringTransition(parent);
		zoomController.SettleDuringTransition(parent);
		// Only the transition into this camera passes forceUp.
		UpdatePosition(true);
		UpdateOrientation();
		freeRoll.PostPositioningUpdate();
	}
	
	private void UpdatePosition()
	{
		UpdatePosition(false);
	}
	
	private void UpdatePosition(bool forceUp)
	{
		double zoomFactor = zoomController.zoomLevel;
		Transform rollTransform = freeRoll.GetTargetTransform();
		
		if (forceUp)
		{
			rollTransform.LookAt(rollTransform.forward, Vector3.up);
		}
		
		Vector3d followWorld = FollowTarget.worldPosition;
		Vector3d lookWorld = LookTarget.worldPosition;

		// dirBack is the unit direction from the follow target to the look target. left is
		// perpendicular to both it and the roll transform's right axis.
		Vector3d dirBack = (lookWorld - followWorld).normalized;
		Vector3d proxyDir = dirBack;
		Vector3d left = Vector3d.Cross(dirBack, rollTransform.right).normalized;
		// The angle grows as the look target gets closer. A radius of 10 at a distance of 20 gives
		// asin(0.5) = 30°, and any distance at or below the radius is clamped to 90°.
		double shoulderAngle = System.Math.Asin(System.Math.Min(1.0, shoulderRadius / (lookWorld - followWorld).magnitude));
		Vector3d proxyBackVector = proxyDir * System.Math.Cos(shoulderAngle) - left * System.Math.Sin(shoulderAngle);

		// The direction is tilted by that angle, away from left. The offset is then built with the
		// over-shoulder formula, using the tilted direction and an up axis perpendicular to it and
		// the roll transform's right.
		Vector3d proxyUp = Vector3d.Cross(proxyBackVector, rollTransform.right);
		Vector3d offset = -proxyBackVector * (shoulderRadius * 3.0 * zoomFactor) + proxyUp * (shoulderRadius * (1.0 - 0.25 * System.Math.Sin(parent.fieldOfView * Mathf.Deg2Rad)) * (0.8 + 0.2 * zoomFactor));

		position = FollowTarget.worldPosition + offset;
	}

	private void UpdateOrientation()
	{
		Transform targetTransform = freeRoll.GetTargetTransform();
		Vector3d t = LookTarget.worldPosition;
		// Uses the position just computed, so UpdatePosition must run first. The roll transform's
		// current up is passed, so the user's roll is carried into the new aim.
		Vector3 targetForward = (Vector3)(t - GetPosition()).normalized;
		Vector3 targetUp = targetTransform.up;
		targetTransform.LookAt(targetForward, targetUp);
	}
	
	#region Encoding
	public override string Encode()
	{
		string str = string.Empty;
		
		// The layout is "d,<follow id>,<look id>". Zoom and roll are not stored.
		string camType = "d";
		str += camType;
		str += ",";
		
		str += FollowTarget.id;
		str += ",";

		str += LookTarget.id;
		
		return str;
	}
	
	public static CameraState Decode(string str, Camera parent)
	{
		string[] components = str.Split(new char[]{','});
		
		// Indexing starts at the follow id, so the type tag must already be removed. If either
		// lookup yields null, the constructor throws.
		SystemObject target = Application.Get().GetObjectById(components[0]);
		SystemObject lookTarget = Application.Get().GetObjectById(components[1]);

		return new PovCamera(parent, target, lookTarget);
	}
	#endregion
	#endregion
	
	#region Public fields
	
	[ExposedMember]
	public FreeRollController freeRoll;

	[ExposedMember]
	public ZoomController zoomController;
	#endregion
	#region Implementation

	private Explorer.Objects.WeakSystemObject _followTarget;
	private Explorer.Objects.WeakSystemObject _lookTarget;
	private Vector3d position = Vector3d.zero;
	private Vector3d oldPosition;
	#endregion
}

} // namespace Explorer.Camera
