namespace Explorer.Document.Content
{
	// A frame a DatasetAnimation can show: applied when its turn comes, removed after.
	public interface IAnimatableContent
	{
		bool isReady { get; }

		void Apply();

		void Remove();

		void ForceBackgroundDownload();
	}
}
