namespace Explorer.Animation.Spice
{
	// Applies the data points either side of the time, with the fraction of the way from the first to the second.
	public delegate void ApplyAnimationDataFunc(AnimationDataPoint dataPoint, AnimationDataPoint nextDataPoint, double parameter);
}
