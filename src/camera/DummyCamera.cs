/*
 * A CameraState for scripts that either copies another camera's pose and targets or takes an
 * explicit world pose. With a follow target, it stores its offset from that target and restores
 * the offset on each update, so it moves with the object. With a look target, it re-aims at it
 * using a stored up vector, while orientation is never made relative to the follow target.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

using EcmaScript;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// A camera used in the scripting API to set up initial viewing and
  /// transition states.
  /// </summary>
  [Serializable]
  public class DummyCamera : CameraState
  {
    private Vector3d position;

    [ExposedMember]
    public ZoomController zoomController;

    private WeakSystemObject _followTarget;
    private WeakSystemObject _lookTarget;

    private UnityEngine.Quaternion orientation;

    /// <summary>
    /// Offset from the follow target, fixed when the target is set. For example, a camera at
    /// (10,0,0) with its target at (4,0,0) gives (6,0,0).
    /// </summary>
    private Vector3d relativePosition = Vector3d.zero;
    /// <summary>
    /// Stays world up unless Initialize copies it from another camera.
    /// </summary>
    private UnityEngine.Vector3 upVector = UnityEngine.Vector3.up;

    public DummyCamera(Camera parent) : base(parent)
    {
      Initialize(parent);
    }

    public DummyCamera(Camera parent, Camera other) : base(parent)
    {
      Initialize(other);
    }

    public DummyCamera(Camera parent, Vector3d worldPosition, UnityEngine.Quaternion worldOrientation) : base(parent)
    {
      position = worldPosition;
      // Has neither a follow target nor a look target, so TryUpdate leaves this pose unchanged.
      followTarget = null;
      orientation = worldOrientation;
      lookTarget = null;
    }

    public DummyCamera(Camera parent, Vector3d worldPosition, SystemObject followTarget, UnityEngine.Quaternion worldOrientation) : base(parent)
    {
      position = worldPosition;
      this.followTarget = followTarget;
      orientation = worldOrientation;
      lookTarget = null;

      if (this.followTarget != null)
      {
        relativePosition = position - this.followTarget.worldPosition;
      }
    }

    public override Vector3d GetPosition()
    {
      return position;
    }

    private SystemObject followTarget
    {
      get { return _followTarget; }
      set { _followTarget = value; }
    }

    // Going to make the gross assumption that this camera will not have a
    // relative orientation
    public override UnityEngine.Quaternion GetOrientation()
    {
      return orientation;
    }

    private SystemObject lookTarget
    {
      get { return _lookTarget; }
      set { _lookTarget = value; }
    }

    private void Initialize(Camera explorerCamera)
    {
      position = explorerCamera.position;
      followTarget = explorerCamera.followTarget;
      orientation = explorerCamera.transform.rotation;
      // A camera in mid-transition supplies no look target, so the copy keeps the copied rotation
      // instead of re-aiming.
      lookTarget = explorerCamera.isTransitioning ? null : explorerCamera.lookTarget;
      upVector = explorerCamera.transform.up;

      if (followTarget == null)
      {
        // Without a follow target, the camera's frame drag object becomes the object to follow.
        followTarget = explorerCamera.frameDragObject;
      }

      if (followTarget != null)
      {
        relativePosition = position - followTarget.worldPosition;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed && disposing)
      {
        followTarget = null;
        lookTarget = null;
      }
      base.Dispose(disposing);
    }

    public override void TryUpdate(bool ignoreUser = false)
    {
      if (followTarget != null)
      {
        position = followTarget.worldPosition + relativePosition;
      }

      if (lookTarget != null)
      {
        orientation = UnityEngine.Quaternion.LookRotation(
            (UnityEngine.Vector3)(lookTarget.worldPosition - position),
            upVector);
      }
    }

    public override void UpdateDuringTransitionFrom()
    {
      if (followTarget != null)
      {
        position = followTarget.worldPosition + relativePosition;
      }

      if (lookTarget != null)
      {
        // Unlike TryUpdate, this aims from the parent camera's current position rather than from
        // this state's own position.
        orientation = UnityEngine.Quaternion.LookRotation(
            (UnityEngine.Vector3)(lookTarget.worldPosition - parent.position),
            upVector);
      }
    }

    public override void UpdateDuringTransitionTo()
    {
      TryUpdate();
    }
  }
}
