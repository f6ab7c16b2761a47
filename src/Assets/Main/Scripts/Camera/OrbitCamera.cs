/*
 * Keeps the camera on a sphere around a target object and pointed at it. The free-look
 * controller's orientation gives the direction from camera to target, and the zoom controller
 * gives the distance as a multiple of the target's radius. A second pitch/yaw controller, on the
 * right mouse button, turns the view on top of that without moving the camera. TryUpdate saves the
 * previous position, updates the controllers (or, after repeated constraint failures, steers the
 * camera away), then recomputes the position; Restore rolls back to the saved state. Encode and
 * Decode turn the state into a comma-separated string.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

[Serializable]
public class OrbitCamera : CameraState, IHasCameraLookTarget
{
	/// <summary>
	/// The given orientation is used as-is for the orbit direction. Zoom is clamped between 1.05
	/// radii, just outside the object, and the parent camera's maximum distance expressed in radii.
	/// A null target throws before any controller is built.
	/// </summary>
	public OrbitCamera(Camera parent, SystemObject target, bool inheritRotation, Quaternion orientation, float zoomLevel) : base(parent)
	{
		_target = target;
		if (this.target == null)
		{
			throw new ApplicationException("Error: Orbit camera can not be created with an invalid target");
		}
		this.inheritRotation = inheritRotation;
		startingPosition = Vector3d.zero;
		
		freeLook = new FreeLookController(orientation, true);
		offsetFreeLook = new PitchYawLookController(Quaternion.identity, false, false);
		offsetFreeLook.mouseButton = 1;
		
		zoomController = new ZoomController(zoomLevel);
		zoomController.minZoomLevel = 1.05f;
		zoomController.maxZoomLevel = (float)(Camera.maxDistance / targetOrbitRadius);
	}
	
	public OrbitCamera(Camera parent, SystemObject target, bool inheritRotation, Vector3d localPosition) : base(parent)
	{
		_target = target;
		if (this.target == null)
		{
			throw new ApplicationException("Error: Orbit camera can not be created with an invalid target");
		}
		this.inheritRotation = inheritRotation;
		startingPosition = localPosition;
		
		// Looking along -localPosition faces the target from the starting offset, so the first
		// frame shows the target centred.
		freeLook = new FreeLookController(Quaternion.LookRotation(-(Vector3)startingPosition, this.parent.transform.up), true);
		offsetFreeLook = new PitchYawLookController(Quaternion.identity, false, false);
		offsetFreeLook.mouseButton = 1;
		
		// Zoom is the starting distance in target radii. For example, an offset of length 3000
		// around a target of radius 1000 gives zoom 3.
		zoomController = new ZoomController((float)(localPosition.magnitude / targetOrbitRadius));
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
			// flyToRadius is preferred, and objectRadius is used only when flyToRadius is exactly
			// 0. Once the target is gone this returns 0.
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
			// For example, zoom 3 on a radius of 1000 gives 3000 units.
			return zoomController.zoomLevel * targetOrbitRadius;
		}
	}

	public override Vector3d GetPosition()
	{
		return position;
	}
	
	public override Quaternion GetOrientation()
	{
		if (target == null)
		{
			return UnityEngine.Quaternion.identity;
		}
		// offsetFreeLook starts at identity, so until the user drags with the right button the
		// camera looks straight at the target.
		return _baseOrientation * offsetFreeLook.GetOrientation();
	}
	#endregion

	#region IDisposable implementation
	protected override void Dispose(bool disposing)
	{
		// Children are disposed only on an explicit, first Dispose. The target reference is
		// dropped, so a later TryUpdate takes the lost-target path.
		if (!disposed && disposing)
		{
			freeLook.Dispose();	
			offsetFreeLook.Dispose();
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
			Console.Get().Write("Warning: Orbit camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		oldPosition = position;
		// Recovery runs only for scripted updates, and only once the parent has counted more than
		// one constraint failure.
		if (ignoreUser && parent.constraintFailures > 1)
		{
			// hack to unstick the camera from trying to put it somewhere that will cause a constraint failure,
			// put the camera point opposite the constraint at a slight bias, and zoom out
			Quaternion frameOrientation = freeLook.GetOrientation();
			
			Vector3d orbitVector = frameOrientation * Vector3.forward;
			Vector3d constraintVectorN = -parent.constraintEscapeVector.normalized;
			// A dot above 0.9 (within about 26 degrees) means the camera already sits on the
			// escape side of the target, so it only zooms out, faster with more failures. At dt =
			// 0.02 and 5 failures, the target zoom grows by 10% per frame.
			if (Vector3.Dot(orbitVector.normalized, constraintVectorN) > 0.9)
			{
				zoomController.targetZoomLevel *= 1f + Time.deltaTime * parent.constraintFailures;
				zoomController.Update(parent, ignoreUser);
				// position will be updated later
			}
			else
			{
				// Otherwise the orbit direction is turned toward the one that puts the camera
				// along the escape vector, by failures/500 of the way per frame. 50 failures move
				// it 10%; 500 or more jump all the way.
				Quaternion fix = Quaternion.FromToRotation(Vector3.forward, -parent.constraintEscapeVector);
				Quaternion biased = Quaternion.Slerp(frameOrientation, fix, Mathf.Clamp01(parent.constraintFailures / 500f));
				freeLook.SetOrientation(biased);
			}
		}
		else
		{
			// do everything like normal
			freeLook.Update(parent, ignoreUser);
			// The target is passed as the frame parent only when inheritRotation is set, and null
			// is passed otherwise.
			freeLook.SetFrameParent((inheritRotation ? _target : null));
			offsetFreeLook.Update(parent, ignoreUser);
			zoomController.Update(parent, ignoreUser);
		}
		// Runs after both branches, so the position always reflects this frame's controller state.
		UpdatePosition();
	}

	public override void Restore()
	{
		position = oldPosition;
		zoomController.Restore();
		freeLook.Restore();
		offsetFreeLook.Restore();
		    
		// Recomputes the position from the restored controllers with user input ignored. This also
		// sets oldPosition to the restored position.
		TryUpdate(true);
	}

	public override void UpdateDuringTransitionFrom()
	{
		// Unlike the other paths, this one does not switch the parent to free fly when the target
		// is missing.
		if (target == null)
		{
			Console.Get().Write("Warning: Orbit camera lost target", false);
			return;
		}
		freeLook.SettleDuringTransition(parent);
		offsetFreeLook.SettleDuringTransition(parent);
		zoomController.SettleDuringTransition(parent);
		UpdatePosition();
	}

	public override void UpdateDuringTransitionTo()
	{
		if (target == null)
		{
			Console.Get().Write("Warning: Orbit camera lost target", false);
			parent.SetFreeFly();
			return;
		}
		// While transitioning in, the camera sits at the target position plus startingPosition,
		// not at the zoom distance. For a camera built from an orientation, startingPosition is
		// zero, so that is the target's own position.
		_baseOrientation = freeLook.GetOrientation();
		position = (target.worldPosition + startingPosition);
		zoomController.SettleDuringTransition(parent);
	}
	
	private void UpdatePosition()
	{
		_baseOrientation = freeLook.GetOrientation();
		// The camera goes behind the target along the view direction: position = target − forward
		// × zoom × radius.
		Vector3d orbitVector = _baseOrientation * Vector3.forward;
		double orbitDistance = realDistanceFromTarget;
		Vector3d targetPosition = target.worldPosition;
		Vector3d offset = (-orbitVector * orbitDistance);
		position = targetPosition + offset;
		
		// This is a hack to prevent the camera from going through Dynamic Plane.
		// This *should* be generalized, and should probably be a constraint.  But it's not.
		SystemObject dp = Application.Get().GetObjectById("dp_landing_site");
		// The landing-site correction applies only when the object with this id exists and is not
		// suppressed. Otherwise the minimum zoom is left unchanged.
		if (dp != null && !dp.isSuppressedAtAll)
		{
			// n is the direction of the site's local position, r is the camera's height along n
			// above the site, and v is its offset across n. bounds is the lowest allowed height at
			// that sideways distance, taken from one curve near the centre and another farther
			// out.
			Vector3d n = dp.localPosition.normalized;
			Vector3d toDP = position - dp.worldPosition;
			if (toDP.magnitude < 248.0) // 248m = tower radius
			{
				double r = Vector3d.Dot(toDP, n);
				Vector3d v = toDP - n * r;
				double v_mag = v.magnitude;
				double bounds;
				if (v_mag < 32.0) // 32m = bridge half-length
				{ // solve horizontal bounds for bridge as a flipped, shifted, and scaled logistic function
					bounds = 10.0 / (1.0 + System.Math.Exp(-(v_mag - 18.125) * 0.16)) - 0.52103563;
				}
				else
				{ // solve horizontal bounds for tower as the tower's radius
					bounds = System.Math.Sqrt(1.1498881e7 - v_mag * v_mag) - 3391d + 9.48;
				}
				if (r - bounds < 0.0)
				{
					// When the camera is below that height, it is lifted to height bounds in its
					// sideways direction, then pulled back onto the sphere of the current orbit
					// distance. It is re-aimed at the target with its old up vector, and the zoom
					// snaps to the new distance without smoothing.
					toDP = v.normalized * orbitDistance + n * bounds;
					position = dp.worldPosition + toDP;
					position = targetPosition + (position - targetPosition).normalized * orbitDistance;
					_baseOrientation = Quaternion.LookRotation(targetPosition - position, _baseOrientation * Vector3.up);
					freeLook.SetOrientation(_baseOrientation);
					zoomController.targetZoomLevel = (float)((position - targetPosition).magnitude / targetOrbitRadius);
					zoomController.zoomLevel = zoomController.targetZoomLevel; // this is a hack to make zoom work while the camera is "stuck"
					// Lowering the minimum to the current zoom (never above 1.05) stops the zoom
					// clamp from pulling the camera back inside the limit.
					zoomController.minZoomLevel = Mathf.Min(zoomController.zoomLevel, 1.05f);
				}
				else
				{
					// When the camera is nearer than 1.05 radii, the minimum zoom drops to about
					// its current distance plus a tiny frame-time margin, so it is not pushed back
					// out to 1.05.
					zoomController.minZoomLevel = Mathf.Min((float)(((position - targetPosition).magnitude + 1e-3 * Common.Time.DeltaTimeManager.dtAsDouble) / targetOrbitRadius), 1.05f);
				}
			}
			else
			{
				zoomController.minZoomLevel = Mathf.Min((float)(((position - targetPosition).magnitude + 1e-3 * Common.Time.DeltaTimeManager.dtAsDouble) / targetOrbitRadius), 1.05f);
			}
		}
	}
	
	#region Encoding
	public override string Encode()
	{
		// The layout is "a,<target id>,<1 or 0 for inheritRotation>,<free-look
		// orientation>,<zoom>". The offset look and the starting position are not stored.
		string str = "a,";
		str += target.id;
		str += ",";
		str += inheritRotation ? "1" : "0";
		str += ",";
		str += Common.BasicTypeEncoding.Encode(freeLook.GetOrientation());
		str += ",";
		str += Common.BasicTypeEncoding.Encode(zoomController.zoomLevel);
		return str;
	}
	
	public static CameraState Decode(string str, Camera parent)
	{
		string[] components = str.Split(new char[]{','});
		// Indexing starts at the target id, so the leading type tag must already be removed. A
		// lookup that yields null makes the constructor throw.
		string target = components[0];
		
		bool inheritRotation = (components[1] != "0");
		Quaternion frameOrientation = Common.BasicTypeEncoding.DecodeToQuaternion(components[2]);
		
		float zoomLevel = Common.BasicTypeEncoding.DecodeToSingle(components[3]);
		
		return new OrbitCamera(parent, Application.Get().GetObjectById(target), inheritRotation, frameOrientation, zoomLevel);
	}
	#endregion
	#endregion
	
	#region Public fields
	[ExposedMember]
	public FreeLookController freeLook;
	
	[ExposedMember]
	public PitchYawLookController offsetFreeLook;
	
	[ExposedMember]
	public ZoomController zoomController;
	
	#endregion

	private Explorer.Objects.WeakSystemObject _target;
	public bool inheritRotation;
	
	private Quaternion _baseOrientation;
	private Vector3d position = Vector3d.zero;
	private Vector3d oldPosition;
	
	private Vector3d startingPosition = Vector3d.zero;
}

} // namespace Explorer.Camera
