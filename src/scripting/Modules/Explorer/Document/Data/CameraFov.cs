/*
 * Reads and writes the main camera's field of view; GetData ignores its argument.
 */
namespace Explorer.Document.Data
{
	public class CameraFov : IValueDataSource
	{
		public float GetData(float value)
		{
			return Application.Get().mainCamera.fieldOfView;
		}

		public void SetData(float value)
		{
			Application.Get().mainCamera.fieldOfView = value;
		}
	}
}
