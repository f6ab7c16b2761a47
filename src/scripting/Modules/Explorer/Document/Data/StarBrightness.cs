/*
 * Exposes the minimum star brightness multiplier; written values within 0.25 of 1 snap to exactly
 * 1, so 1.2 becomes 1 but 1.3 stays.
 */
using UnityEngine;

namespace Explorer.Document.Data
{
	public class StarBrightness : IValueDataSource
	{
		public float GetData(float value)
		{
			return SettingsManager.Get().minStarBrightnessMultiplier;
		}

		public void SetData(float value)
		{
			float num = value;
			if (Mathf.Abs(num - 1f) <= 0.25f)
			{
				num = 1f;
			}
			SettingsManager.Get().minStarBrightnessMultiplier = num;
		}
	}
}
