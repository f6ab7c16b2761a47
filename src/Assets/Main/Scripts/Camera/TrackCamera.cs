/*
 * Plays back a recorded camera path. Each TryUpdate samples the animation track at the time
 * source's current time and stores the position and orientation it returns. It then writes the
 * returned time into the global time manager and sets the time rate to 0, so time moves only as
 * the track sets it. The transition hooks do nothing, so the camera stays at its last sample, or
 * at the origin with identity rotation before the first one.
 */
using System;
using UnityEngine;

namespace Explorer.Camera
{

public class TrackCamera : CameraState  
{
	public TrackCamera(Camera parent, Common.Animation.AnimationTrack animationTrack, Common.Time.ITimeSource timeSource) : base(parent)
	{
		this._animationTrack = animationTrack;
		this._timeSource = timeSource;
	}
		
	#region Public properties
	public Common.Animation.AnimationTrack animationTrack
	{
		get { return _animationTrack; }
	}
	
    public Common.Time.ITimeSource timeSource
	{
		get { return _timeSource; }
	}

	public override Vector3d GetPosition()
	{
		return position;
	}
	
	public override Quaternion GetOrientation()
	{
		return orientation;
	}
	#endregion

	#region IDisposable implementation
	protected override void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			_animationTrack = null;
			_timeSource = null;		
		}
		base.Dispose(disposing);
	}
	#endregion
	#region ICameraState implementation
	public override void TryUpdate(bool ignoreUser)
	{
		double newTime;
		//ignore camera orientation
		Vector3d ignoredOrientation;
		// The third output is discarded. The fourth becomes the orientation this camera reports.
		animationTrack.GetState(timeSource.time, out position, out ignoredOrientation, out orientation, out newTime);
		TimeManager.Get().time = newTime;
		TimeManager.Get().timeRate = 0.0;

	}

	public override void UpdateDuringTransitionFrom()
	{
	}

	public override void UpdateDuringTransitionTo()
	{
	}
	#endregion
	#region Implementation
	private Common.Animation.AnimationTrack _animationTrack;
	private Common.Time.ITimeSource _timeSource;
	private Vector3d position = Vector3d.zero;
	public Quaternion orientation = Quaternion.identity;

	#endregion
}

} // namespace Explorer.Camera
