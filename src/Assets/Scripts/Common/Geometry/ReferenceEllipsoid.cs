using System;

namespace Common.Geometry
{
	// A body's reference ellipsoid about its y axis (radii in km), in planetocentric coordinates: latitude and
	// longitude in radians (longitude 0 towards +z, east towards -x), altitude in km along the radius.
	public class ReferenceEllipsoid
	{
		public readonly double equatorialRadius;
		public readonly double polarRadius;

		public ReferenceEllipsoid(double equatorialRadius, double polarRadius)
		{
			this.equatorialRadius = equatorialRadius;
			this.polarRadius = polarRadius;
		}

		// The radius of the surface in the vector's direction.
		public double CentricVectorToCentricRadius(Vector3d vector)
		{
			Vector3d d = vector.normalized;
			return 1.0 / Math.Sqrt((d.x * d.x + d.z * d.z) / (equatorialRadius * equatorialRadius) + d.y * d.y / (polarRadius * polarRadius));
		}

		// (latitude, longitude, altitude) to a body-fixed vector.
		public Vector3d CentricLatLonAltToCentricVector(Vector3d latLonAlt)
		{
			double cosLat = Math.Cos(latLonAlt.x);
			Vector3d direction = new Vector3d(-cosLat * Math.Sin(latLonAlt.y), Math.Sin(latLonAlt.x), cosLat * Math.Cos(latLonAlt.y));
			return direction * (CentricVectorToCentricRadius(direction) + latLonAlt.z);
		}

		// A body-fixed vector to (latitude, longitude, altitude).
		public Vector3d CentricVectorToCentricLatLonAlt(Vector3d vector)
		{
			double radius = vector.magnitude;
			return new Vector3d(Math.Asin(vector.y / radius), Math.Atan2(-vector.x, vector.z), radius - CentricVectorToCentricRadius(vector));
		}
	}
}
