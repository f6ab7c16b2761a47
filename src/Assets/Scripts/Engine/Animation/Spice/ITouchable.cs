namespace Explorer.Animation.Spice
{
	// Something that remembers when it was last used (frame and real time), so unused data can be dropped.
	public interface ITouchable
	{
		int lastTouchFrame { get; }
		float lastTouchTime { get; }
		void Touch();
	}
}
