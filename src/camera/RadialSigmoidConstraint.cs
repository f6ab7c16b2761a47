using System;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// This camera constraint takes a planet and a normal point of reference on
  /// its surface and constrains the camera in an annulus of inner and outer
  /// radii defined in meters with cells in that annulus masked off based on
  /// the center-to-surface vector and a provided sigmoid function.
  /// </summary>
  public class RadialSigmoidConstraint : ICameraConstraint
  {
    private WeakSystemObject _target;
    private WeakSystemObject _normal;

    public double innerRadius;
    public double outerRadius;
    private double range;
    private double r;
    private double innerR;
    private double scale;
    private double scaleV;

    private Vector3d _escape;

    /// <summary>
    /// angle must be nonzero, since scale divides by it. The default innerAngle of -1 never passes
    /// the inner check, because the sine computed below is never negative.
    /// </summary>
    public RadialSigmoidConstraint(SystemObject center,
                                   SystemObject surface,
                                   double inner,
                                   double outer,
                                   double angle,
                                   double innerAngle = -1,
                                   double scaleV = 100.0)
    {
      target = center;
      normal = surface;
      innerRadius = inner;
      outerRadius = outer;
      range = outer - inner;
      r = angle;
      innerR = innerAngle;
      scale = -scaleV / r;
      this.scaleV = scaleV;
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

      // Beyond outerRadius the check passes without touching escape.
      if (center.sqrMagnitude > outerRadius * outerRadius)
      {
        return true;
      }

      Vector3d radial = normal.worldPosition - target.worldPosition;
      _escape = radial;

      // Sine of the angle between the surface direction and the camera. It is the same for θ and
      // 180° − θ, so directions past 90° map like their mirror on the near side.
      double angle = Vector3d.Cross(radial.normalized, center.normalized).magnitude;

      if (angle <= innerR)
      {
        return true;
      }

      // This equals scaleV·(angle/r − 1), so mapping is 0.5 exactly at angle = r. With scaleV =
      // 100, angle = 0 gives e^−100 and a border at innerRadius, while angle = 2r gives e^100 and
      // a border at outerRadius.
      double sigmoid = scale * -angle - scaleV;
      double mapping = 1.0 - (1.0 / (1.0 + Math.Exp(sigmoid)));
      double borderRadius = innerRadius + range * mapping;

      return center.sqrMagnitude > borderRadius * borderRadius;
    }

    public Vector3d escape
    {
      get { return _escape; }
    }
  }
}
