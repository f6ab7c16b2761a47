/*
 * Keeps a free-look view as two rotations relative to the frame parent: a target rotation held in
 * the transform of a hidden GameObject, and a smoothed orientation that follows it. Update saves
 * both rotations for Restore, turns the target by the mouse drag and the roll keys, then moves the
 * smoothed orientation toward it. GetOrientation returns the smoothed orientation in world axes.
 * SetFrameParent rewrites both rotations in the new frame so the world orientation stays the same.
 * Dispose destroys the hidden GameObject.
 */
using UnityEngine;
using System;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Free look: a left drag turns the view about its own axes, the roll keys roll it.
// The target transform and the smoothed orientation are relative to the frame parent (the world when null).
public class FreeLookController : IDisposable, IMouseLookController
{
	/// <summary>
	/// No frame parent is set yet, so worldOrientation is also the frame-relative rotation. The
	/// target and the smoothed orientation start equal, so the first frames do not swing.
	/// </summary>
	public FreeLookController(Quaternion worldOrientation, bool smooth)
	{
		this.smooth = smooth;
		transformGameObject = new GameObject();
		targetTransform = transformGameObject.transform;
		targetTransform.rotation = worldOrientation;

		orientation = worldOrientation;
	}

	private SystemObject frameParent
	{
		get { return _frameParent; }
	}

	public void SetFrameParent(SystemObject newFrameParent)
	{
		if (frameParent != newFrameParent)
		{
			// Since world = R_old * q = R_new * (R_new⁻¹ * R_old * q), this change keeps
			// GetOrientation the same. For example, going from no parent to a parent turned 90°
			// about y gives a change of −90° about y.
			Quaternion change = Quaternion.Inverse(FrameRotation(newFrameParent)) * FrameRotation(frameParent);
			targetTransform.rotation = change * targetTransform.rotation;
			orientation = change * orientation;
			_frameParent = newFrameParent;
		}
	}

	public static Quaternion FrameRotation(SystemObject frame)
	{
		return (frame == null) ? Quaternion.identity : frame.transform.rotation;
	}

	/// <summary>
	/// Undoes only the latest Update, because Update saves these values before it turns anything.
	/// Calling it twice restores the same state.
	/// </summary>
	public void Restore()
	{
		targetTransform.rotation = oldTransformOrientation;
		orientation = oldOrientation;
	}

	public Transform GetTargetTransform()
	{
		return targetTransform;
	}

	[ExposedFunction]
	public Quaternion GetOrientation()
	{
		return FrameRotation(frameParent) * orientation;
	}

	// Turns to a world orientation at once.
	[ExposedFunction]
	public void SetOrientation(Quaternion worldOrientation)
	{
		targetTransform.rotation = Quaternion.Inverse(FrameRotation(frameParent)) * worldOrientation;
		orientation = targetTransform.rotation;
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
			// The hidden GameObject is destroyed whether or not disposing is true.
			UnityEngine.Object.Destroy(transformGameObject);
			if (disposing)
			{
				targetTransform = null;
				_frameParent = null;
			}
			disposed = true;
		}
	}
	#endregion

	public void Update(Camera explorerCamera, bool ignoreUser)
	{
		oldTransformOrientation = targetTransform.rotation;
		oldOrientation = orientation;

		Vector3 turn = Vector3.zero;
		if (FreeRollController.IsDragging(explorerCamera, 0, ignoreUser) && explorerCamera.isMouseControllable)
		{
			// Yaw and pitch (radians)
			Vector3 movement = FreeRollController.MouseDrag(explorerCamera);
			// Horizontal drag yaws about the view's local y axis. Vertical drag pitches about
			// local x with the opposite sign.
			turn = new Vector3(-movement.y, movement.x, 0f);
		}
		if (explorerCamera.isKeyboardControllable && !ignoreUser)
		{
			// Roll
			float roll = (InputManager.Get().rollClockwiseKey ? 1f : 0f) - (InputManager.Get().rollCounterClockwiseKey ? 1f : 0f);
			// The roll is 0 when both keys or neither are held. The multiplier is scaled by dt, so
			// it acts as a rate per second of time.
			turn.z = roll * InputManager.Get().keyLookSpeedMultiplier * Common.Time.DeltaTimeManager.dt;
		}
		// Multiplying on the right turns about the target's own axes. The radians become degrees
		// for Quaternion.Euler.
		targetTransform.rotation = targetTransform.rotation * Quaternion.Euler(turn * Mathf.Rad2Deg);
		UpdateSmoothing();
	}

	/// <summary>
	/// Only the smoothing moves. The target stays fixed, so the view keeps settling on it.
	/// </summary>
	public void SettleDuringTransition(Camera explorerCamera)
	{
		UpdateSmoothing();
	}

	private void UpdateSmoothing()
	{
		orientation = FreeRollController.Smoothed(smooth, orientation, targetTransform.rotation);
	}

	private GameObject transformGameObject;
	private Transform targetTransform;
	private WeakSystemObject _frameParent;

	/// <summary>
	/// The smoothed frame-relative rotation. GetOrientation and SetOrientation work with it, not
	/// with the target.
	/// </summary>
	private Quaternion orientation;
	/// <summary>
	/// Snapshots taken at the start of each Update, used by Restore.
	/// </summary>
	private Quaternion oldTransformOrientation;
	private Quaternion oldOrientation;

	private bool disposed;
	private bool smooth = true;
}

} // namespace Explorer.Camera
