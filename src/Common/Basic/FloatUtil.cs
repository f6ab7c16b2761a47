// Float versions of DoubleUtil's interpolation helpers.
public static class FloatUtil
{
	// Maps x from the range x0..x1 onto y0..y1.
	public static float Lerp(float x, float x0, float x1, float y0, float y1)
	{
		return (x - x0) / (x1 - x0) * (y1 - y0) + y0;
	}

	// Smooth-step easing of a parameter from 0 to 1.
	public static float Ease(float t)
	{
		return t * t * (3 - 2 * t);
	}
}
