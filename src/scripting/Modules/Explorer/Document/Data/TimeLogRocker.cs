/*
 * Each SetData advances time by the sign of value times 10 to the power of |value| minus 1, times
 * dtAsDouble; e.g. 3 adds 100·dt, -2 subtracts 10·dt, and 0 adds nothing.
 */
using Common.Time;
using System;

namespace Explorer.Document.Data
{
	public class TimeLogRocker : IValueDataSource
	{
		public float GetData(float value)
		{
			return value;
		}

		public void SetData(float value)
		{
			double dtAsDouble = DeltaTimeManager.dtAsDouble;
			TimeManager.Get().time += (double)Math.Sign(value) * Math.Pow(10.0, (double)Math.Abs(value) - 1.0) * dtAsDouble;
		}
	}
}
