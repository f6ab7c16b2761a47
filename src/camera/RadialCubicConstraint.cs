/*
 * Decides whether a camera position near a body is allowed. Any point beyond outerRadius passes.
 * Inside it, the minimum allowed radius grows from innerRadius directly above the surface point to
 * outerRadius at an angular offset of r, and points further out in angle fail.
 */
using System;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// Radial Cubic Constraint constrains the camera to a cubic (x^3 + x^2 + x + 1)
  /// function of the angle from the nadir when the camera is below a given
  /// radius.
  /// </summary>
  public class RadialCubicConstraint : ICameraConstraint
  {
    private WeakSystemObject _target;
    private WeakSystemObject _normal;

    public double innerRadius;
    public double outerRadius;
    private double range;
    private double r;
    private double mapping;
    private double c1;
    private double c2;
    private double c3;
    private double c4;

    private Vector3d _escape;

    public RadialCubicConstraint(SystemObject center,
                                 SystemObject surface,
                                 double inner,
                                 double outer,
                                 double angle)
    {
      target = center;
      normal = surface;
      innerRadius = inner;
      outerRadius = outer;
      range = outer - inner;
      r = angle;

      // Chosen so that mapping is 0 at delta 0 and 0.4 + 0.6 = 1 at delta r. c3 and c4 stay 0, so
      // only the cubic and square terms contribute.
      c1 = 0.4 / Math.Pow(r, 3.0);
      c2 = 0.6 / Math.Pow(r, 2.0);
      c3 = 0;
      c4 = 0;
    }

    public bool isActive
    {
      get { return true; }
    }

    public SystemObject target
    {
      get { return _target; }
      set { _target = value; }
    }

    public SystemObject normal
    {
      get { return _normal; }
      set { _normal = value; }
    }

    public bool Check(Vector3d position, UnityEngine.Quaternion orientation)
    {
      if (target == null || normal == null)
      {
        throw new ApplicationException("Camera constraint's target does not " +
            "exist!");
      }

      Vector3d center = position - target.worldPosition;

      if (center.sqrMagnitude > outerRadius * outerRadius)
      {
        return true;
      }

      Vector3d radial = normal.worldPosition - target.worldPosition;
      // escape is refreshed only when the camera is inside outerRadius.
      _escape = radial;

      // Cosine of the angle between the surface direction and the camera direction, where 1 means
      // directly above the surface point.
      double angle = Vector3d.Dot(radial.normalized, center.normalized);

      // Positions more than r (less a tiny tolerance) away in delta are rejected outright.
      if (angle < 1.0 + 5e-7 - r)
      {
        return false;
      }

      double delta = 1.0 - angle;
      double mapping = (c1 * Math.Pow(delta, 3.0)) + (c2 * Math.Pow(delta, 2.0)) +
                (c3 * delta) + c4;

      // For example, with r 0.1, radii 100 and 200, and delta 0.05, mapping is 0.05 + 0.15 = 0.2.
      // The border is then 120, so the camera must be farther out than 120.
      double borderRadius = innerRadius + mapping * range;

      Console.Get().Write("C: " + center.magnitude + " D: " + angle + " F: " + mapping + " PT: " + borderRadius + " -> " + (center.sqrMagnitude > borderRadius * borderRadius).ToString(), false);
      return center.sqrMagnitude > borderRadius * borderRadius;
    }

    public Vector3d escape
    {
      get { return _escape; }
    }
  }
}
