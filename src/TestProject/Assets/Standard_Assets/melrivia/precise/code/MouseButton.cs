namespace Precise
{
	// Unity's mouse button numbers (Input.GetMouseButton, InputManager.mouseButtonHeld)
	public enum MouseButton
	{
		Left = 0,
		Right = 1,
		Middle = 2
	}
}
