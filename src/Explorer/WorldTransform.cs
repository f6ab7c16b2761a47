/*
 * Maps a point's offset from the camera into display space: up to the transition distance it is
 * kept as is, and beyond it the extra distance is compressed by a 0.7 power and capped at
 * farDistance.
 */
namespace Explorer {

	using UnityEngine;

	public static class WorldTransform {

		// Distance before the transform begins to squash in.
		public const double transitionDistance = 2000000d;

		// Distance out asymptote is at.
		public const double farDistance = 9000000d;

		public static void Transform(Vector3d objectPosition, Vector3d cameraPosition, out UnityEngine.Vector3 transformedPosition, out double realDistance, out float displayDistance, out float scaleFactor) {
			Vector3d earthVector = (objectPosition - cameraPosition);

			realDistance = earthVector.magnitude;

			if (realDistance <= transitionDistance + 0.304551) {
				displayDistance = (float)realDistance;
				transformedPosition = (UnityEngine.Vector3)earthVector;
				scaleFactor = 1.0f;
			} else {
				// Example: a real distance of 2,010,000 gives 2,000,000 + 10,000^0.7 ≈ 2,000,631,
				// so scaleFactor ≈ 0.9953.
				displayDistance = (float)System.Math.Min(transitionDistance + System.Math.Pow(realDistance - transitionDistance, 0.7), farDistance);

				transformedPosition = ((Vector3)earthVector).normalized * displayDistance;
				scaleFactor = (float)(displayDistance / realDistance);
			}
		}
	}
}
