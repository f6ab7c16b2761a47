using System;

using UnityEngine;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// A simple camera that observes the explorer camera.
  /// </summary>
  [Serializable]
  public class ContextCamera : CameraState
  {
    private Camera _targetCamera;

    private Vector3d position = Vector3d.zero;
    /// <summary>
    /// Looks straight down until the first TryUpdate.
    /// </summary>
    private UnityEngine.Quaternion orientation = UnityEngine.Quaternion.Euler(90.0f, 0.0f, 0.0f);

    public ContextCamera(Camera parent, Camera targetCamera) : base(parent)
    {
      _targetCamera = targetCamera;
    }

    [EcmaScript.ExposedMember]
    public Camera targetCamera
    {
      get { return _targetCamera; }
    }

    public override Vector3d GetPosition()
    {
      return position;
    }

    public override UnityEngine.Quaternion GetOrientation()
    {
      return orientation;
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed && disposing)
      {
        _targetCamera = null;
      }
      base.Dispose(disposing);
    }

    public override void TryUpdate(bool ignoreUser)
    {
      // Make the context camera always face north, but otherwise be the same
      UnityEngine.Vector3 direction = _targetCamera.transform.forward;
      // Dropping y keeps only the horizontal heading, which becomes the view's up direction while
      // looking straight down.
      direction.y = 0.0f;

      float viewHalfAngle = _targetCamera.fieldOfView * Mathf.Deg2Rad * 0.5f;
      double viewHalfLength = _targetCamera.position.magnitude;

      // The height is the distance from the origin divided by the tan of half the field of view,
      // with 25% added. Example: 1000 away with a 60° field of view gives 1000 / tan 30° × 1.25 ≈
      // 2165.
      position = _targetCamera.position;
      // Raise the context camera above the scene based on the main camera's
      // field of view
      position.y = viewHalfLength / Math.Tan(viewHalfAngle) * 1.25;
      orientation = UnityEngine.Quaternion.LookRotation(UnityEngine.Vector3.down, direction);
    }
  }
}
