using System;
using UnityEngine;

public enum DownloadPriority
{
	No,
	Idle,
	Low,
	Medium,
	High,
	Urgent
}

public enum DownloadQueueLocation
{
	Immediate,
	Front,
	End
}

public delegate void DownloadStartDelegate(Download download, WWW webObject);
public delegate void DownloadDoneDelegate(Download download, WWW webObject);
public delegate void DownloadFailDelegate(Download download);

// One requested URL: fetched through a WWW when DownloadManager makes it active, retried on error
// until its tries are spent, then its done or fail delegates are called.
public class Download : IEquatable<Download>
{
	public string url;
	public WWW webObject = null;
	public DownloadPriority priority = DownloadPriority.Medium;
	public float priorityValue = 0;
	public int triesLeft;

	public DownloadStartDelegate startDelegates = null;
	public DownloadDoneDelegate doneDelegates = null;
	public DownloadFailDelegate failDelegates = null;

	// Seconds spent and bytes received, for DownloadManager's statistics
	public float timeTotal = 0;
	public float actualTotal = 0;

	private float startTime = 0;
	private bool cancelled = false;

	public Download(string url, int tries)
	{
		this.url = url;
		this.triesLeft = tries;
	}

	// Highest priority value first
	public static int Comparison(Download a, Download b)
	{
		return b.priorityValue.CompareTo(a.priorityValue);
	}

	// Starts the fetch on the first call; returns true once the download has finished, having called its delegates.
	public virtual bool Check()
	{
		if (cancelled)
		{
			return true;
		}
		if (webObject == null)
		{
			startTime = Time.realtimeSinceStartup;
			webObject = new WWW(url);
			if (startDelegates != null)
			{
				startDelegates(this, webObject);
			}
			return false;
		}
		if (!webObject.isDone)
		{
			return false;
		}
		timeTotal += Time.realtimeSinceStartup - startTime;
		if (webObject.error != null)
		{
			triesLeft--;
			if (triesLeft > 0)
			{
				webObject.Dispose();
				webObject = null;
				return false;
			}
			if (failDelegates != null)
			{
				failDelegates(this);
			}
			return true;
		}
		actualTotal = webObject.bytes.Length;
		if (doneDelegates != null)
		{
			doneDelegates(this, webObject);
		}
		return true;
	}

	public float Progress()
	{
		return webObject != null ? webObject.progress : 0f;
	}

	public void Cancel()
	{
		cancelled = true;
		Dispose();
	}

	public void Dispose()
	{
		if (webObject != null)
		{
			webObject.Dispose();
			webObject = null;
		}
	}

	public bool Equals(Download other)
	{
		return ReferenceEquals(this, other);
	}
}
