using UnityEngine;

namespace CubeSphere
{
	// Face and (u, v) of a direction on the cube sphere: a face's point is
	// basis[face, x] * (2u - 1) + basis[face, y] * (2v - 1) + basis[face, normal] (BasisVectors), normalized.
	public static class Helper
	{
		// The face the direction points through.
		public static int GetFaceIndex(Vector3 direction)
		{
			// Ties go to x, then y: (1, 1, 0) picks an x face and (0, 1, 1) picks a y face.
			Vector3 a = new Vector3(Mathf.Abs(direction.x), Mathf.Abs(direction.y), Mathf.Abs(direction.z));
			if (a.x >= a.y && a.x >= a.z)
			{
				return direction.x < 0 ? BasisVectors.negXFace : BasisVectors.posXFace;
			}
			if (a.y >= a.z)
			{
				return direction.y < 0 ? BasisVectors.negYFace : BasisVectors.posYFace;
			}
			return direction.z < 0 ? BasisVectors.negZFace : BasisVectors.posZFace;
		}

		public static Vector2 GetUVCoordinates(Vector3 direction, int face)
		{
			Vector3[,] basis = BasisVectors.basisVectors;
			// Scales the direction onto the face's plane, one unit along the face normal, so that
			// the x and y dot products fall in -1..1 on the face.
			Vector3 onCube = direction / Vector3.Dot(direction, basis[face, BasisVectors.localNormalVector]);
			// Maps -1..1 to 0..1, so the face centre gives (0.5, 0.5).
			return new Vector2((Vector3.Dot(onCube, basis[face, BasisVectors.localXVector]) + 1) * 0.5f,
				(Vector3.Dot(onCube, basis[face, BasisVectors.localYVector]) + 1) * 0.5f);
		}

		public static Vector3 FaceUVToNormalizedSphere(float u, float v, int face)
		{
			Vector3[,] basis = BasisVectors.basisVectors;
			// The inverse of GetUVCoordinates: u = 0 gives -1 along the face's x vector, and u = 1
			// gives +1.
			return (basis[face, BasisVectors.localXVector] * (2 * u - 1) + basis[face, BasisVectors.localYVector] * (2 * v - 1)
				+ basis[face, BasisVectors.localNormalVector]).normalized;
		}
	}
}
