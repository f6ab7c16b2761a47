using System;
using UnityEngine;

/// <summary>
/// Cubic Hermite spline interpolator.  All vectors are defined
/// in tangent space (relative to points).
/// </summary>
[Serializable]
public class CubicHermiteSplinef
{
  public Vector3 pointA;
  public Vector3 tangentA;
  
  public Vector3 pointB;
  public Vector3 tangentB;
  
  public CubicHermiteSplinef()
  {
    this.pointA = Vector3.zero;
    this.tangentA = Vector3.zero;
    this.pointB = Vector3.zero;
    this.tangentB = Vector3.zero;
  }

  public CubicHermiteSplinef(Vector3 pointA, Vector3 tangentA, Vector3 pointB, Vector3 tangentB)
  {
    this.pointA = pointA;
    this.tangentA = tangentA;
    this.pointB = pointB;
    this.tangentB = tangentB;
  }
  
  public static CubicHermiteSplinef CatmullRomSpline(Vector3 pointZ, Vector3 pointA,
                                                     Vector3 pointB, Vector3 pointC)
  {
    // Catmull-Rom: each tangent is half the chord between the neighbours, and the curve runs from
    // pointA to pointB.
    return new CubicHermiteSplinef(pointA,
                                   (pointB - pointZ) * 0.5f,
                                   pointB,
                                   (pointC - pointA) * 0.5f
                                   );
  }

  /// <summary>
  /// Interpolates a point in the spline
  /// </summary>
  /// <param name="t"></param>
  /// <returns></returns>
  public Vector3 Interpolate(float t)
  {
    // Hermite basis: t=0 gives pointA and t=1 gives pointB. At t=0.5 the weights are 0.5, 0.125,
    // 0.5 and -0.125.
    float t2 = 1.0f - t;
    float t2n = t2 * t2;
    float tn = t * t;

    float h00 = ((1 + 2 * t) * (t2n));
    float h10 = t * (t2n);
    float h01 = tn * (3 - (2 * t));
    float h11 = tn * (- t2);
    
    Vector3 resultant = pointA * h00 + tangentA * h10 + pointB * h01 + tangentB * h11;
    
    return resultant;
  }

  /// <summary>
  /// Interpolates a (1st derivative) velocity in the spline
  /// </summary>
  /// <param name="t"></param>
  /// <returns></returns>
  public Vector3 InterpolateVelocity(float t)
  {

    // These weights are the t-derivatives of the basis in Interpolate, so velocity is tangentA at
    // t=0 and tangentB at t=1.
    float tn = t * t;
    float dh00 = 6 * (tn - t);
    float dh10 = dh00;
    float dh01 = (3 * tn) - (4 * t) + 1;
    float dh11 = -dh00;
    float dh10B = (3 * tn) - (2 * t);
    
    Vector3 resultant = pointA * dh10 + tangentA * dh01 + pointB * dh11 + tangentB * dh10B;
    
    return resultant;
  }
}
