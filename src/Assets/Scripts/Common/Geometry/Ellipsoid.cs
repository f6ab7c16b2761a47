using System;
using UnityEngine;

namespace Common.Geometry {
  /// <summary>
  /// ellipsoid
  /// </summary>
  public class Ellipsoid : IDisposable, IRaycastable {
    /// <summary>
    /// ellipsoid's center coordinate
    /// </summary>
    public Vector3 center = Vector3.zero;
		
    /// <summary>
    /// parameters of ellipsoid
		/// relationship between scale and factors:
		/// (x^2 / scale.x^2 + y^2 / scale.y^2 + z^2 / scale.z^2 = 1)
    /// </summary>
    Vector3 _scale = Vector3.one;
		/// <summary>
		/// Setting scale also caches 1/scale² per axis for the raycast, e.g. scale.x = 2 gives
		/// _factors.x = 0.25. Write _scale only through this property so the two stay in step.
		/// </summary>
		public Vector3 scale {
			get {
				return _scale;
			}
			set {
				_scale = value;
				_factors.x = 1 / (scale.x * scale.x);
				_factors.y = 1 / (scale.y * scale.y);
				_factors.z = 1 / (scale.z * scale.z);
			}
		}
		
		/// <summary>
		/// transform of ellipsoid
		/// </summary>
		public Transform transform = null;
		
    /// <summary>
    /// Starts at one to match the default _scale of one.
    /// </summary>
    Vector3 _factors = Vector3.one;
		
    private bool disposed = false;
		
    public Ellipsoid() { }
    public Ellipsoid(Vector3 center, Vector3 scale) {
      this.center = center;
      this.scale = scale;
    }
		
    /// <summary>
    /// raycast the ellipsoid using a ray
    /// </summary>
    /// <returns>
    /// true for collided, false for not collided
    /// </returns>
    public bool Raycast(Ray ray, out Vector3 collisionPoint) {
      return Raycast(ray.origin, ray.direction, out collisionPoint);
    }
		
    /// <summary>
    /// raycast the ellipsoid using an origin and a direction
    /// </summary>
    /// <returns>
    /// true for collided, false for not collided
    /// </returns>
    public bool Raycast(Vector3 origin, Vector3 direction, out Vector3 collisionPoint) {
      // center and scale are in the transform's local space, so the ray is moved into that space
      // before solving.
      if (transform != null) {
        origin = transform.InverseTransformPoint(origin);
        direction = transform.InverseTransformDirection(direction);
      }
			
      // Shifting by center puts the ellipsoid at the origin, so the plain equation above applies.
      Vector3 originMinusCenter = origin - center;
			
      //At^2 + Bt + C = 0
      float a = direction.x * direction.x * _factors.x
        + direction.y * direction.y * _factors.y
        + direction.z * direction.z * _factors.z;
      float b = 2 * (originMinusCenter.x * direction.x * _factors.x
                     + originMinusCenter.y * direction.y * _factors.y
                     + originMinusCenter.z * direction.z * _factors.z);
      float c = originMinusCenter.x * originMinusCenter.x * _factors.x
        + originMinusCenter.y * originMinusCenter.y * _factors.y
        + originMinusCenter.z * originMinusCenter.z * _factors.z - 1;
      // Discriminant of the quadratic: positive gives two crossings, zero a tangent point,
      // negative a miss.
      float delta = b * b - 4 * a * c;
			
      if (delta > 0) {
        //t1 = (-b + sqrt(b*b - 4*a*c)) / (2 * a)
        //the larger root: where the ray leaves the ellipsoid
        float t1 = (-b + Mathf.Sqrt(delta)) / (2 * a);

        //t2 = (-b - sqrt(b*b - 4*a*c)) / (2 * a)
        //the smaller root: where the ray enters the ellipsoid
        float t2 = (-b - Mathf.Sqrt(delta)) / (2 * a);

        // When a > 0, t2 <= t1. A negative t2 with t1 >= 0 means the origin is inside, so the exit
        // point is returned.
        if (t2 < 0) {
          //the entry point lies behind the origin (t<0)
          //t1 should be >= 0, if t1 < 0 then the ellipsoid lies behind the ray
          if (t1 < 0) {
            collisionPoint = Vector3.zero;
            return false;
          }
          collisionPoint = origin + t1 * direction;
        }
        else {
          //t2 >= 0, the ray enters the ellipsoid along origin+tv
          collisionPoint = origin + t2 * direction;
        }

        // The hit point is found in local space and is turned back into world space for the
        // caller.
        if (transform != null) {
          collisionPoint = transform.TransformPoint(collisionPoint);
        }
        return true;
      }
      else if (delta == 0) {
        //the ray touches the ellipsoid at a single point
        //t = -b/(2*a)
        float t = -b / (2 * a);
        collisionPoint = origin + t * direction;	
        if (transform != null) {
          collisionPoint = transform.TransformPoint(collisionPoint);
        }
        return true;
      }
      else {
        //the ray didn't collide
        //(delta<0)
        collisionPoint = Vector3.zero;
        return false;
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected void Dispose(bool disposing) {
      //changement only on non-disposed object
      if (!disposed) {
        // Only drops the reference; the Transform itself is not destroyed.
        transform = null;

        if (disposing) {
        }
      }
      disposed = true;
    }
  }
}
