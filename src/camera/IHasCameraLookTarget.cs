using Explorer.Objects;

namespace Explorer.Camera
{
	/// <summary>
	/// A camera state that looks at a target (great-circle transitions aim at it).
	/// </summary>
	public interface IHasCameraLookTarget
	{
		SystemObject target { get; }
	}
}
