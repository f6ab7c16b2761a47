/*
 * Lets the user roll a camera about its own view axis by dragging horizontally with the left mouse
 * button. The roll goal lives on the transform of a hidden GameObject made in the constructor.
 * Update snapshots the state and rotates that transform, then PostPositioningUpdate or
 * SettleDuringTransition moves the reported orientation toward it, either at once or smoothed.
 * Restore returns everything to the snapshot taken at the start of the last Update. Dispose
 * destroys the GameObject.
 */
using UnityEngine;
using System;

namespace Explorer.Camera
{

public class FreeRollController : IDisposable, IMouseLookController
{
	/// <summary>
	/// Smoothing starts on. The goal transform and the reported orientation both begin at the given
	/// rotation, so nothing moves until the user drags.
	/// </summary>
	public FreeRollController(Quaternion worldOrientation)
	{
		smooth = true;
		transformGameObject = new GameObject();
		targetTransform = transformGameObject.transform;
		targetTransform.rotation = worldOrientation;
		
		orientation = worldOrientation;
	}
	
	public FreeRollController(Quaternion worldOrientation, bool smooth)
	{
		this.smooth = smooth;
		transformGameObject = new GameObject();
		targetTransform = transformGameObject.transform;
		targetTransform.rotation = worldOrientation;
		
		orientation = worldOrientation;
	}
	
	public void Restore()
	{
		targetTransform.position = oldTransformPosition;
		targetTransform.rotation = oldTransformOrientation;
		orientation = oldOrientation;
	}
	
	public Transform GetTargetTransform()
	{
		return targetTransform;
	}
	
	public Quaternion GetOrientation()
	{
		return orientation;
	}
	
	#region IDisposable implementation
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}   

	protected void Dispose(bool disposing)
	{
	    if (!disposed)
		{
			// The GameObject is destroyed on both paths. Only an explicit Dispose also clears the
			// transform reference, so later calls to Update or GetTargetTransform then see null.
			UnityEngine.Object.Destroy(transformGameObject);
			if (disposing)
			{
			    targetTransform = null;
			}
			disposed = true;         
		}
	}
	#endregion
	
	public void Update(Camera explorerCamera, bool ignoreUser)
	{
		// The snapshot is taken before any change this frame, so a following Restore undoes
		// exactly this Update and nothing earlier.
		oldTransformPosition = targetTransform.position;
		oldTransformOrientation = targetTransform.rotation;
		oldOrientation = orientation;
		
		// Button 0 is the left mouse button. ignoreUser makes the test false, so scripted updates
		// never roll.
		if (IsDragging(explorerCamera, 0, ignoreUser))
		{
			// Yaw
			float yaw = MouseDrag(explorerCamera).x;
			// Only the horizontal drag is used. It rotates about the transform's current forward
			// axis, so rolls add on top of earlier rolls and on top of any aiming done by the
			// owning camera.
			targetTransform.RotateAround(targetTransform.forward, yaw);
		}
	}

	// True while the mouse button drags in the camera's viewport, over no GUI control
	internal static bool IsDragging(Camera explorerCamera, int mouseButton, bool ignoreUser)
	{
		return explorerCamera.pixelViewport.Contains(InputManager.Get().mousePosition3)
			&& GUIUtility.hotControl == 0
			&& Input.GetMouseButton(mouseButton)
			&& !ignoreUser;
	}

	// The mouse's movement this frame times the look speeds (radians)
	internal static Vector3 MouseDrag(Camera explorerCamera)
	{
		float speed = explorerCamera.lookSpeed;
		float speedMultiplier = InputManager.Get().lookSpeedMultiplier;
		if (InputManager.Get().useCustomMouseMovement)
		{
			return CustomMouseMovement.GetMouseMovement() * speed * speedMultiplier * speedMultiplier;
		}
		return new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0f) * speed * speedMultiplier;
	}
	
	public void PostPositioningUpdate()
	{
		UpdateSmoothing();
	}

	public void SettleDuringTransition(Camera explorerCamera)
	{
		UpdateSmoothing();
	}
	
	private void UpdateSmoothing()
	{
		orientation = Smoothed(smooth, orientation, targetTransform.rotation);
	}

	// The orientation a frame closer to the target, or the target itself when not smooth
	internal static Quaternion Smoothed(bool smooth, Quaternion orientation, Quaternion target)
	{
		if (smooth)
		{
			// With smoothing, each call covers 10 × dt of the remaining angle. At dt = 0.02 that
			// is 20%. At dt of 0.1 or more, Slerp clamps t to 1 and returns the target.
			float dt = Common.Time.DeltaTimeManager.dt;
			return Quaternion.Slerp(orientation, target, 10f * dt);
		}
		return target;
	}
	
	private GameObject transformGameObject;
	private Transform targetTransform;
	
	private Quaternion orientation;
	private Vector3 oldTransformPosition;
	private Quaternion oldTransformOrientation;
	private Quaternion oldOrientation;
	
	private bool disposed;
	private bool smooth = true;
}

} // namespace Explorer.Camera
