namespace Explorer
{
	// The Unity layers the program's game objects are put in (the cameras' culling masks select them).
	public enum Layers
	{
		Planets3D = 8,
		FX = 10,
		Label = 11
	}
}
