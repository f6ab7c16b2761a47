/*
 * Maps a slider position p to a time rate of sign(p)·10^(|p|−1) on a base-10 log scale. GetData
 * inverts this from the current rate, so a rate of 100 reads as 3 and a rate of 0 reads as 0.
 */
using System;

namespace Explorer.Document.Data
{
	public class TimeRateLogSlider : IValueDataSource
	{
		public float GetData(float value)
		{
			double timeRate = TimeManager.Get().timeRate;
			if (timeRate == 0.0)
			{
				value = 0f;
			}
			else
			{
				value = (float)Math.Sign(timeRate);
				value *= (float)Math.Log10(Math.Abs(timeRate)) + 1f;
			}
			return value;
		}

		public void SetData(float value)
		{
			// Positions within 0.2 of 1, -1 or 0 snap to that value, giving a rate of exactly 1,
			// -1 or 0; e.g. 0.85 becomes 1.
			if (Math.Abs(value - 1f) <= 0.2f)
			{
				value = 1f;
			}
			else if (Math.Abs(value - -1f) <= 0.2f)
			{
				value = -1f;
			}
			else if (Math.Abs(value) <= 0.2f)
			{
				value = 0f;
			}
			double timeRate = (double)Math.Sign(value);
			timeRate *= Math.Pow(10.0, (double)Math.Abs(value) - 1.0);
			TimeManager.Get().timeRate = timeRate;
		}
	}
}
