/*
 * Passes the rocker value as the forced zoom speed and forces zooming on whenever that value is
 * nonzero.
 */
namespace Explorer.Document.Data
{
	public class ZoomRocker : IValueDataSource
	{
		public float GetData(float value)
		{
			return value;
		}

		public void SetData(float value)
		{
			InputManager.Get().forcedZoomSpeed = value;
			InputManager.Get().forceAllowZooming = (value != 0f);
		}
	}
}
