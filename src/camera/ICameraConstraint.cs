namespace Explorer.Camera
{
	/// <summary>
	/// A rule the camera's next position and orientation must pass; on failure
	/// the camera restores its state and is pushed along escape.
	/// </summary>
	public interface ICameraConstraint
	{
		bool isActive { get; }

		bool Check(Vector3d position, UnityEngine.Quaternion orientation);

		Vector3d escape { get; }
	}
}
