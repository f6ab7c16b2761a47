/*
 * SetData writes the value straight into the time rate; GetData echoes its argument.
 */
namespace Explorer.Document.Data
{
	public class TimeRateLinearSlider : IValueDataSource
	{
		public float GetData(float value)
		{
			return value;
		}

		public void SetData(float value)
		{
			TimeManager.Get().timeRate = (double)value;
		}
	}
}
