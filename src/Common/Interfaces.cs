namespace Common
{
	// Something known by a unique id (components, scripts, documents, databases).
	public interface IIdentifiable
	{
		string id { get; }
	}

	// A weak reference wrapper (WeakSystemObject, WeakComponent, WeakDocument...) that can hand back its target.
	public interface IWeakReference
	{
		bool isGood { get; }
		object GetRealReference();
	}

	// Something that hands out a weak reference wrapper to itself.
	public interface IHasWeakReference
	{
		object GetWeakReference();
	}

	public interface IDisposeStatus
	{
		bool isDisposed { get; }
	}

	public interface IReadyable
	{
		bool isReady { get; }
	}

	public interface IUpdatable
	{
		void Update();
	}

	// Progress of the downloads something waits for.
	public interface IDownloadProgress
	{
		bool isDownloadDone { get; }
		float downloadProgress { get; }
	}
}

namespace Common.Time
{
	// A source of time, in seconds.
	public interface ITimeSource
	{
		double time { get; }
	}

	public delegate void OnTimerFinish();
}

public delegate void void_fn_void();
