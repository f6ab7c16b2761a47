/*
 * Provides double-precision helpers for linear interpolation, range remapping, smoothstep easing
 * and min/max.
 */
using System.Xml.Serialization;

public static class DoubleUtil {
	public static double Lerp(double from, double to, double param) {
		return from + (to - from) * param;
	}

	public static double Lerp(double x, double x0, double x1, double y0, double y1) {
		// Remaps x from [x0, x1] onto [y0, y1]: x = 5 on [0, 10] to [100, 200] gives 150; x0 == x1
		// divides by zero.
		return (x - x0) / (x1 - x0) * (y1 - y0) + y0;
	}

	public static double Ease(double t) {
		// Smoothstep: 0 and 1 map to themselves, and 0.5 gives 0.5; input is not clamped.
		return t * t * (3 - 2 * t);
	}

	public static double Max(double a, double b)
	{
		return a > b ? a : b;
	}

	public static double Min(double a, double b)
	{
		return a < b ? a : b;
	}
}
