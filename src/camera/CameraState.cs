using System;

using EcmaScript;

namespace Explorer.Camera
{
  /// <summary>
  /// A pose source for a Camera, either driving it directly or serving as one end of a
  /// CameraTransition.
  /// </summary>
  public abstract class CameraState : IDisposable
  {
    protected Camera parent;
    public bool disposed = false;

    public abstract Vector3d GetPosition();
    public abstract UnityEngine.Quaternion GetOrientation();

    public abstract void TryUpdate(bool ignoreUser = false);

    protected CameraState(Camera parent)
    {
      this.parent = parent;
    }

    public virtual void Restore()
    {
    }

    /// <summary>
    /// This Update is called during a transition if the calling
    /// CameraState is the transition's starting state.
    /// </summary>
    public virtual void UpdateDuringTransitionFrom()
    {
      // By default a state keeps updating as usual while it is either end of a transition.
      TryUpdate();
    }

    /// <summary>
    /// This Update is called during a transition if the calling
    /// CameraState is the transition's ending state.
    /// </summary>
    public virtual void UpdateDuringTransitionTo()
    {
      TryUpdate();
    }

    public virtual string Encode()
    {
      return string.Empty;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the first call does any work. It clears parent, so code that reads parent must not run
    /// after disposal.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          parent = null;
        }
        disposed = true;
      }
    }
  }
}
