/*
 * Returns a smoothed per-frame mouse delta, computed once per frame and cached for repeat calls.
 */
using UnityEngine;

public static class CustomMouseMovement {

	public static int lastFrame = -1;
	public static Vector3 lastPosition = Vector3.zero;
	
	public static Vector3 mouseMovement = Vector3.zero;
	public static Vector3 lastMouseMovement = Vector3.zero;
	
	public static Vector3 GetMouseMovement() {
		if( Time.frameCount != lastFrame ) {
			// Averages raw delta with last result, e.g. raw (10,0,0) and previous (4,0,0) give
			// (7,0,0).
			mouseMovement = ((Input.mousePosition - lastPosition) + lastMouseMovement) * 0.5f;
			
			lastFrame = Time.frameCount;
			lastPosition = Input.mousePosition;
			lastMouseMovement = mouseMovement;
		}
		return mouseMovement;
	}
	
}
