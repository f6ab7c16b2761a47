/*
 * Holds the settings a CameraTransition reads in its constructor: speed multiplier, ease level,
 * interpolation type, and the object that the great-circle types orbit. The defaults give a
 * traditional transition at normal speed with two ease passes.
 */
using System;

using EcmaScript;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// A POCO defining customizable parameters for a camera transition.  Scoped
  /// to mirror enums for rapid iteration during implementation.
  /// </summary>
  public class CameraTransitionParameters
  {
    public enum TransitionType
    {
      Traditional,
      GreatCircle,
      OutAndInGreatCircle
    }

    [ExposedMember]
    public double transitionSpeedMultiplier;

    [ExposedMember]
    public int transitionEaseLevel;

    [ExposedMember]
    public TransitionType transitionType;

    /// <summary>
    /// Backing store for parent. The property converts between SystemObject and this weak reference
    /// on each get and set.
    /// </summary>
    public WeakSystemObject _parent;

    private bool disposed = false;

    public CameraTransitionParameters()
    {
      transitionSpeedMultiplier = 1.0;
      transitionEaseLevel = 2;
      transitionType = TransitionType.Traditional;
    }

    [ExposedMember]
    public SystemObject parent
    {
      get
      {
        return _parent;
      }
      set
      {
        _parent = value;
      }
    }

    [ExposedFunction]
    public void SetGreatCircleTransitionAround(SystemObject parent)
    {
      // Sets the orbit center and the type together, because great-circle interpolation reads the
      // parent.
      this.parent = parent;
      transitionType = TransitionType.GreatCircle;
    }

    [ExposedFunction]
    public void SetOutAndInGreatCircleTransitionAround(SystemObject parent)
    {
      this.parent = parent;
      transitionType = TransitionType.OutAndInGreatCircle;
    }

    [ExposedFunction]
    public static CameraTransitionParameters CreateCameraTransitionParameters()
    {
      CameraTransitionParameters params1 = new CameraTransitionParameters();
      return params1;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          // Only parent is cleared; the other settings keep their values.
          parent = null;
        }
        disposed = true;
      }
    }
  }
}
