using UnityEngine;

using EcmaScript;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// In thinkin about how to represent a camera trained on, say, a stationary
  /// lander, I went down the road of how to frame a camera's position and
  /// orientation in terms of a local reference frame.  Hence, the Fixed Frame
  /// Camera (FFC) in all its glory - a camera attached to a system object, but
  /// whose position and orientation do not dynamically change with the
  /// attached object.  This object could be scaled to facilitate attaching
  /// cameras to planets if necessary, e.g. a normal would not need scaling but
  /// a camera position most likely would.
  /// </summary>
  public class FixedFrameCamera : CameraState
  {
    private WeakSystemObject _frameParent;

    /// <summary>
    /// Expressed in the frame parent's local axes and rotated with it on every TryUpdate.
    /// </summary>
    [ExposedMember]
    public Vector3d offset = Vector3d.zero;

    /// <summary>
    /// Boresight and up are local to the frame parent. The final orientation is the parent's
    /// rotation applied after the LookRotation of these two vectors.
    /// </summary>
    [ExposedMember]
    public UnityEngine.Vector3 boresightVector = UnityEngine.Vector3.forward;

    [ExposedMember]
    public UnityEngine.Vector3 upVector = UnityEngine.Vector3.up;

    public FixedFrameCamera(Camera parent, SystemObject frameParent) : base(parent)
    {
      this.frameParent = frameParent;
    }

    [ExposedMember]
    public SystemObject frameParent
    {
      get { return _frameParent; }
      set { _frameParent = value; }
    }

    private Vector3d position = new Vector3d();
    private UnityEngine.Quaternion orientation = new UnityEngine.Quaternion();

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
        frameParent = null;
      }
      base.Dispose(disposing);
    }

    public override void TryUpdate(bool ignoreUser)
    {
      // With no frameParent, the last computed pose is kept.
      if (frameParent != null)
      {
        position = frameParent.worldPosition + Vector3d.TransformAsDirection(frameParent.transform, offset);
        orientation = frameParent.transform.rotation * (UnityEngine.Quaternion.LookRotation(boresightVector, upVector));
      }
    }
  }
}
