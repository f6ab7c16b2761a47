namespace Explorer.Animation.Spice
{
	// A downloaded animation file that the MemoryManager counts and may clear once its channel is no longer used.
	public interface IAnimationFile
	{
		long memorySize { get; }
		ITouchable channelTouchState { get; }
		void Clear();
	}
}
