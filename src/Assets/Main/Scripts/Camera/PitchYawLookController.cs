/*
 * Keeps the look as yaw and pitch angles in degrees and rebuilds the target rotation from them
 * after each change, so roll is always zero. A smoothed orientation follows that target. Update
 * saves the angles and orientation for Restore, adds the drag, clamps the pitch and smooths.
 * SetFrameParent converts the angles and the smoothed orientation into the new frame.
 * GetOrientation turns the result back into world axes.
 */
using UnityEngine;
using System;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Camera
{

// Pitch and yaw look: a drag with mouseButton yaws about the fixed up axis and pitches (clamped when limited), no roll.
// The angles and the smoothed orientation are relative to the frame parent (the world when null).
public class PitchYawLookController : IDisposable
{
	[ExposedMember]
	public int mouseButton = 0;

	[ExposedMember]
	public float upperPitchLimit = 89f;

	/// <summary>
	/// Only the upper limit is exposed. The lower one is fixed.
	/// </summary>
	private const float lowerPitchLimit = -89f;

	public PitchYawLookController(Quaternion worldOrientation, bool smooth, bool limitPitch)
	{
		this.smooth = smooth;
		this.limitPitch = limitPitch;
		SetAngles(worldOrientation);
		// Starting the smoothed orientation at the target avoids an opening swing.
		orientation = targetOrientation;
	}

	public void SetFrameParent(SystemObject newFrameParent)
	{
		if (frameParent != newFrameParent)
		{
			Quaternion change = Quaternion.Inverse(FreeLookController.FrameRotation(newFrameParent)) * FreeLookController.FrameRotation(frameParent);
			// The angles are read back from the rotated target, so any roll the change adds is
			// dropped.
			SetAngles(change * targetOrientation);
			orientation = change * orientation;
			_frameParent = newFrameParent;
		}
	}

	private SystemObject frameParent
	{
		get { return _frameParent; }
	}

	public void Restore()
	{
		yaw = oldYaw;
		pitch = oldPitch;
		ApplyAngles();
		orientation = oldOrientation;
	}

	[ExposedFunction]
	public Quaternion GetOrientation()
	{
		return FreeLookController.FrameRotation(frameParent) * orientation;
	}

	public void Dispose()
	{
		_frameParent = null;
	}

	public void Update(Camera explorerCamera, bool ignoreUser)
	{
		oldYaw = yaw;
		oldPitch = pitch;
		oldOrientation = orientation;

		if (FreeRollController.IsDragging(explorerCamera, mouseButton, ignoreUser) && explorerCamera.isMouseControllable)
		{
			// The drag comes in radians and is converted to degrees. Yaw accumulates without
			// wrapping, and pitch is clamped only in ApplyAngles.
			Vector3 movement = FreeRollController.MouseDrag(explorerCamera) * Mathf.Rad2Deg;
			yaw += movement.x;
			pitch -= movement.y;
		}
		ApplyAngles();
		UpdateSmoothing();
	}

	public void SettleDuringTransition(Camera explorerCamera)
	{
		UpdateSmoothing();
	}

	private void SetAngles(Quaternion rotation)
	{
		Vector3 euler = rotation.eulerAngles;
		// eulerAngles gives x in 0–360. Values above 180 become negative so the ±89 clamp works,
		// for example 350 becomes −10 and 300 becomes −60.
		pitch = (euler.x > 180f) ? euler.x - 360f : euler.x;
		yaw = euler.y;
		ApplyAngles();
	}

	private void ApplyAngles()
	{
		if (limitPitch)
		{
			// The pitch field itself is clamped, so the next drag starts from the limit.
			pitch = Mathf.Clamp(pitch, lowerPitchLimit, upperPitchLimit);
		}
		// Unity's Euler applies pitch first and then yaw about the fixed up axis. Roll is always
		// zero.
		targetOrientation = Quaternion.Euler(pitch, yaw, 0f);
	}

	private void UpdateSmoothing()
	{
		orientation = FreeRollController.Smoothed(smooth, orientation, targetOrientation);
	}

	private WeakSystemObject _frameParent;

	private float yaw;
	private float pitch;
	private float oldYaw;
	private float oldPitch;
	private Quaternion targetOrientation;
	private Quaternion orientation;
	private Quaternion oldOrientation;

	private bool smooth = true;
	private bool limitPitch;
}

} // namespace Explorer.Camera
