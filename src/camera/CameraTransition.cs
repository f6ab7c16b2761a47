/*
 * Moves a camera between two CameraStates over time. Each Update advances a clamped progress
 * value, eases it, and passes it first to a position delegate and then to an orientation delegate,
 * then pushes the results to the moving camera. The constructor chooses one of three interpolation
 * pairs by assigning static delegates and a static parent reference: a spline with slerped
 * rotation, a great-circle arc around a parent, or an arc that swings out and back in. Because
 * that state is static, building a transition changes the interpolation used by every live
 * CameraTransition.
 */
using System;

using UnityEngine;
using EcmaScript;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// Defines an instance of a transition between two CameraStates.
  /// Responsible for updating the camera during the transition.
  /// </summary>
  public class CameraTransition {
    /// <summary>
    /// Computes an orientation for eased progress t. It is handed the position already produced for
    /// the same t, so it can aim from the camera's current point.
    /// </summary>
    public delegate void OrientationInterpolationDelegate(
      CameraState startingState,
      CameraState endingState,
      double t,
      Vector3d position,
      ref Quaternion rotation
    );

    public delegate void PositionInterpolationDelegate(
      CameraState startingState,
      CameraState endingState,
      double t,
      ref Vector3d position
    );

    /// <summary>
    /// Static, so whichever Use...Interpolation call ran last decides the blending for every
    /// transition.
    /// </summary>
    public static OrientationInterpolationDelegate orientationInterpolationDelegate;
    public static PositionInterpolationDelegate positionInterpolationDelegate = null;

    /// <summary>
    /// Base progress per second of dt. With a speed multiplier of 1, a transition ends once dt sums
    /// to 2, for example after 20 frames of 0.1.
    /// </summary>
    private const double TRANSITION_SPEED = 0.5;

    /// <summary>
    /// Raw linear progress in [0,1], which scripts read through transitionParameter. The eased
    /// value used for blending is recomputed from it on each Update.
    /// </summary>
    private double _transitionParameter;
    private double transitionSpeedMultiplier;
    private int transitionEaseLevel;
    private CameraState startingState;
    private CameraState endingState;
    /// <summary>
    /// Center of the great-circle arcs, shared statically and read through
    /// greatCircleInterpolationParent.
    /// </summary>
    private static WeakSystemObject _greatCircleInterpolationParent;

    private bool disposed = false;

    public CameraTransition(CameraState startingCamera,
                            CameraState endingCamera)
        : this(startingCamera, endingCamera, new CameraTransitionParameters())
    {

    }

    public CameraTransition(CameraState startingCamera,
                            CameraState endingCamera,
                            CameraTransitionParameters parameters)
    {
      _transitionParameter = 0;
      startingState = startingCamera;
      endingState = endingCamera;

      transitionEaseLevel = parameters.transitionEaseLevel;
      transitionSpeedMultiplier = parameters.transitionSpeedMultiplier;

      // A type outside these cases assigns no delegates, so whatever the static fields already
      // hold is kept.
      switch (parameters.transitionType)
      {
        case CameraTransitionParameters.TransitionType.Traditional:
          UseTraditionInterpolation();
          break;
        case CameraTransitionParameters.TransitionType.GreatCircle:
          UseGreatCircleInterpolation(parameters.parent);
          break;
        case CameraTransitionParameters.TransitionType.OutAndInGreatCircle:
          UseOutAndInGreatCircleInterpolation(parameters.parent);
          break;
      }
    }

    [ExposedMember]
    public double transitionParameter
    {
      get
      {
        return _transitionParameter;
      }
    }

    private static SystemObject greatCircleInterpolationParent
    {
      get { return _greatCircleInterpolationParent; }
    }

    private static void GreatCirclePositionInterpolation(CameraState startingState,
                                                         CameraState endingState,
                                                         double t,
                                                         ref Vector3d position)
    {
      // Each endpoint is split into a direction and a distance from the parent, so the arc follows
      // a sphere while the radius blends linearly. For example, distances 10 and 20 at t 0.5 give
      // the slerped middle direction scaled to 15.
      Vector3d startingVector = startingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
      Vector3d endingVector = endingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
      Vector3d start = startingVector.normalized;
      double startLength = startingVector.magnitude;
      Vector3d end = endingVector.normalized;
      double endLength = endingVector.magnitude;

      position = Vector3d.Slerp(start, end, t) * DoubleUtil.Lerp(startLength, endLength, t);

      position = position + greatCircleInterpolationParent.worldPosition;
    }

    private static void GreatCircleOrientationInterpolation(CameraState startingState,
                                                 CameraState endingState,
                                                 double t,
                                                 Vector3d position,
                                                 ref Quaternion rotation)
    {
      // Both states must expose a look target. The camera aims at a point blended linearly between
      // the two targets, with an up vector blended from the two orientations.
      if (startingState is IHasCameraLookTarget && endingState is IHasCameraLookTarget)
      {
        Vector3d startLookTarget = ((IHasCameraLookTarget)startingState).target.worldPosition;
        Vector3d endLookTarget = ((IHasCameraLookTarget)endingState).target.worldPosition;
        Vector3d currentLookTarget = Vector3d.Lerp(startLookTarget, endLookTarget, t);
        Vector3 startUpVector = startingState.GetOrientation() * Vector3.up;
        Vector3 endUpVector = endingState.GetOrientation() * Vector3.up;
        Vector3 currentUpVector = Vector3.Lerp(startUpVector, endUpVector, (float)t);

        Vector3 currentEyeTarget = (Vector3)(currentLookTarget - position).normalized;

        rotation = Quaternion.LookRotation(currentEyeTarget, currentUpVector);
      }
      else
      {
        Console.Log("Camera state lacks look target - falling back to traditional rotation.", false);
        TraditionalOrientationInterpolation(startingState, endingState, t, position, ref rotation);
      }
    }

    private static void OutAndInGreatCircleOrientationInterpolation(CameraState startingState,
                                                 CameraState endingState,
                                                 double t,
                                                 Vector3d position,
                                                 ref Quaternion rotation)
    {
      // Progress is passed doubled, so at t 0.5 the blended look target and up vector already
      // equal the ending state's values.
      GreatCircleOrientationInterpolation(startingState, endingState, t * 2.0,
                                          position, ref rotation);
    }

    private static void OutAndInGreatCirclePositionInterpolation(CameraState startingState,
                                                                 CameraState endingState,
                                                                 double t,
                                                                 ref Vector3d position)
    {
      Vector3d startingVector = startingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
      Vector3d endingVector = endingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
      Vector3d start = startingVector.normalized;
      double startLength = startingVector.magnitude;
      Vector3d end = endingVector.normalized;
      double endLength = endingVector.magnitude;

      // The peak of the swing is twice the ending distance, for example 40 when the end is 20
      // away. Below t 0.5 the direction slerps fully while the distance rises to the peak. After
      // that the direction stays at the end and the distance falls back, so t 0.75 gives 30.
      double maxLength = endLength * 2.0;

      if (t < 0.5)
      {
        position = Vector3d.Slerp(start, end, t * 2.0) * DoubleUtil.Lerp(startLength, maxLength, t * 2.0);
      }
      else
      {
        position = end * DoubleUtil.Lerp(maxLength, endLength, (t - 0.5) * 2.0);
      }

      position = position + greatCircleInterpolationParent.worldPosition;
    }

    private static void TraditionalPositionInterpolation(CameraState startingState,
                                                         CameraState endingState,
                                                         double t,
                                                         ref Vector3d position)
    {
      // Only the end points are set, so the curve's shape between them comes from the spline's own
      // tangent settings.
      CubicHermiteSpline cameraPosSpline = new CubicHermiteSpline();
      cameraPosSpline.pointA = startingState.GetPosition();
      cameraPosSpline.pointB = endingState.GetPosition();

      position = cameraPosSpline.Interpolate(t);
    }

    private static void TraditionalOrientationInterpolation(CameraState startingState,
                                                            CameraState endingState,
                                                            double t,
                                                            Vector3d position,
                                                            ref Quaternion rotation)
    {
      // Ignores position and slerps directly between the two orientations. The great-circle
      // orientation also falls back to this.
      rotation = Quaternion.Slerp(startingState.GetOrientation(), endingState.GetOrientation(), (float)t);
    }

    /// <summary>
    /// Update the transition's parameters based on the provided delta time
    /// and return the next transition for the camera to transition to.
    /// </summary>
    public CameraTransition Update(double dt, Camera movingCamera)
    {
      // transitionParameter ranges from [0,1]
      _transitionParameter = Math.Min(_transitionParameter + TRANSITION_SPEED *
          transitionSpeedMultiplier * dt, 1.0);

      // We will move along with a splined t coordinate between the two bounds
      // of starting and ending cameras.
      double t = _transitionParameter;

      // Place an ease in and out to move faster in the center of the transition
      for (int i = 0; i < transitionEaseLevel; i++)
      {
        // Repeats the ease transitionEaseLevel times, and a level of zero leaves t linear. The Min
        // keeps t at or below 1.
        t = Math.Min(DoubleUtil.Ease(t), 1.0);
      }

      Vector3d position = Vector3d.zero;
      Quaternion orientation = Quaternion.identity;
      // Position is computed first because the orientation delegate is given this position.
      positionInterpolationDelegate(startingState, endingState, t, ref position);
      orientationInterpolationDelegate(startingState, endingState, t, position,
                                       ref orientation);

      movingCamera.UpdatePositionAndOrientation(position, orientation);

      // Detect the end of the transition and set the final state
      if (_transitionParameter >= 1.0)
      {
        // When finished, the camera switches to its queued state and null tells the caller to drop
        // this transition. Otherwise the same instance is returned for the next frame.
        movingCamera.SetNextStateImmediately();
        return null;
      }

      return this;
    }

    [ExposedFunction]
    public void UseTraditionInterpolation()
    {
      // Assigns the static delegates, which also changes any other transition in progress.
      positionInterpolationDelegate = TraditionalPositionInterpolation;
      orientationInterpolationDelegate = TraditionalOrientationInterpolation;
    }

    [ExposedFunction]
    public void UseGreatCircleInterpolation(SystemObject parent)
    {
      positionInterpolationDelegate = GreatCirclePositionInterpolation;
      // The great-circle delegates read this parent on every Update, so it must refer to a live
      // object before Update runs.
      _greatCircleInterpolationParent = parent;
      orientationInterpolationDelegate = GreatCircleOrientationInterpolation;
    }

    [ExposedFunction]
    public void UseOutAndInGreatCircleInterpolation(SystemObject parent)
    {
      positionInterpolationDelegate = OutAndInGreatCirclePositionInterpolation;
      _greatCircleInterpolationParent = parent;
      orientationInterpolationDelegate = OutAndInGreatCircleOrientationInterpolation;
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
          // Disposing the transition also disposes both camera states it was built with.
          startingState.Dispose();
          endingState.Dispose();
        }
        disposed = true;
      }
    }
  }
}
