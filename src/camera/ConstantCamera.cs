/*
 * A CameraState that takes its camera's position and rotation when built and never changes them on
 * its own. The public fields let scripts set a fixed pose directly.
 */
using System;

using EcmaScript;

namespace Explorer.Camera
{
  /// <summary>
  /// Constant camera state - a camera that cannot move.
  /// </summary>
  [Serializable]
  public class ConstantCamera : CameraState
  {
    [ExposedMember]
    public Vector3d position;

    [ExposedMember]
    public UnityEngine.Quaternion orientation;

    public ConstantCamera(Camera parent) : base(parent)
    {
      position = parent.position;
      orientation = parent.transform.rotation;
    }

    public override Vector3d GetPosition()
    {
      return position;
    }

    public override UnityEngine.Quaternion GetOrientation()
    {
      return orientation;
    }

    /// <summary>
    /// Nothing is recomputed; the pose changes only through the public fields.
    /// </summary>
    public override void TryUpdate(bool ignoreUser = false)
    {
    }

    public override void UpdateDuringTransitionFrom()
    {
      TryUpdate();
    }

    public override void UpdateDuringTransitionTo()
    {
      TryUpdate();
    }
  }
}
