using UnityEngine;

namespace Common.Geometry
{
	// A ray from origin along direction (Camera.ViewportPick builds it in the camera's drawing space).
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;
	}

	// Something a ray can hit (Ellipsoid, the bodies); the hit point is in the ray's space.
	public interface IRaycastable
	{
		bool Raycast(Ray ray, out Vector3 collisionPoint);
	}
}
