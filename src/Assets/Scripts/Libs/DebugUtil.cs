/*
 * Formats vectors as parenthesised, comma-separated component lists for debug text, with one
 * overload per vector type, including the double-precision Vector3d.
 */
using UnityEngine;

public static class DebugUtil {
	public static string WriteVector(Vector4 that)
	{
		// String concatenation uses each float's default ToString, so the decimal separator
		// follows the current culture.
		return "(" + that.x + ", " + that.y + ", " + that.z + ", " + that.w + ")";
	}

	public static string WriteVector(Vector3 that)
	{
		return "(" + that.x + ", " + that.y + ", " + that.z + ")";
	}

	public static string WriteVector(Vector2 that)
	{
		return "(" + that.x + ", " + that.y + ")";
	}

	public static string WriteVector(Vector3d that)
	{
		return "(" + that.x + ", " + that.y + ", " + that.z + ")";
	}
}
