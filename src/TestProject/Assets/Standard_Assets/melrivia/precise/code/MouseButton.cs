namespace Precise
{
	// Unity's mouse button numbers (Input.GetMouseButton, InputManager.mouseButtonHeld)
	public enum MouseButton
	{
		Left = 0
	}
}
