/*
 * Each SetData advances time by value times DeltaTimeManager.dtAsDouble; GetData just echoes its
 * argument.
 */
using Common.Time;

namespace Explorer.Document.Data
{
	public class TimeLinearRocker : IValueDataSource
	{
		public float GetData(float value)
		{
			return value;
		}

		public void SetData(float value)
		{
			double dtAsDouble = DeltaTimeManager.dtAsDouble;
			TimeManager.Get().time += (double)value * dtAsDouble;
		}
	}
}
