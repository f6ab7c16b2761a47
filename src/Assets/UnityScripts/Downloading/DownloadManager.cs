using UnityEngine;
using System;
using System.Collections.Generic;
using EcmaScript;
using Explorer;

using Rect = UnityEngine.Rect;

/// <summary>
/// Singleton that queues URL downloads and runs them. A url sits in one of normalQueue,
/// waitingBlobs, waitingFetches or activeDownloads, because AddDownload checks all four before
/// inserting. Each frame, up to maxDownloads queued entries move to activeDownloads, taking
/// queue[0] of the sorted snapshot first.
/// </summary>
public class DownloadManager
{
	public CacheManager cacheManager = new CacheManager();
	
	private Dictionary<string, string> blobHandlers = new Dictionary<string, string>();
	private Dictionary<string, string> fetchBlobHandlers = new Dictionary<string, string>();
	
	private string _cache = null;
	
	// Performance data
	private float totalDownloadTime = 0.0000000000000000000001f;
	/// <summary>
	/// Both time totals start at a tiny non-zero value, so the average-speed getters never divide
	/// by zero before the first download finishes.
	/// </summary>
	private float totalCachedTime = 0.0000000000000000000001f;
	private long totalDownloaded;
	private long totalCached;
	
	// Internal data structures
	private Dictionary<string, Download> activeDownloads = new Dictionary<string, Download>();
	private Dictionary<string, Download> normalQueue = new Dictionary<string, Download>();
	private Dictionary<string, BlobDownload> waitingBlobs = new Dictionary<string, BlobDownload>();
	private Dictionary<string, FetchBlobDownload> waitingFetches = new Dictionary<string, FetchBlobDownload>();
	
	private Download[] queue;
	private Download[] waiting;
	
	private BlobIdDownload blodIdFetcher = null;
	
	// Implied limits
	[ExposedMember]
	public int maxDownloads = 12;
	[ExposedMember]
	public float cacheDelay = 0.05f;
	
	// Debugging
	[ExposedMember]
	public bool detailedLogs = false;
	
	// Information about required downloads
	// This relates to downloads that are needed for a specific portion of the
	//   game, which shouldn't be confused with the primary competion screen
	//   on a level by level basis. The count varies only from the same UID
	//   being requested for multiple users, or from custom levels being started
	//   from different remotes
	private Dictionary<string, RequiredDownload> requiredDownloads = new Dictionary<string, RequiredDownload>();
	/// <summary>
	/// Counts required downloads that have not yet succeeded. Only RequiredDownload.success
	/// decrements it, so a failure leaves it above zero.
	/// </summary>
	private int _remainingRequired = 0;
	private bool _requiredFailed = false;
	
	public DownloadManager()
	{
	}
	
	private static DownloadManager instance = null;
	/// <summary>
	/// Creates the shared instance on first call. The cache setter runs here, so a missing or
	/// unusable cache directory leaves cache null from the start.
	/// </summary>
	public static DownloadManager Get()
	{
		if(instance == null)
		{
			instance = new DownloadManager();
			instance.cache = CacheManager.GetCacheDirectory();
		}
		
		return instance;
	}

	public string cache
	{
		get { return _cache; }
		// A null value is ignored and the previous cache is kept. If the directory is missing or
		// cacheManager.Init fails, cache becomes null, and AddDownload then routes nothing through
		// the blob handlers.
		set 
		{
			if (value == null)
			{
				return;
			}
			string newcache = value;
			newcache = newcache.Replace('/', System.IO.Path.DirectorySeparatorChar);
			_cache = newcache;
			
			if (!System.IO.Directory.Exists(newcache))
			{
				_cache = null;
			}
			else
			{
				if (!cacheManager.Init())
				{
					_cache = null;
				}
			}
		}
	}
	
	public int totalRequired
	{
		get
		{
			return requiredDownloads.Count;
		}
	}
	
	public int remainingRequired
	{
		get
		{
			return _remainingRequired;
		}
	}
	
	public bool requiredFailed
	{
		get
		{
			return _requiredFailed;
		}
	}
	
	[ExposedMember]
	public int numOfDownloads
	{
		get
		{
			return activeDownloads.Count;
		}
	}
	
	[ExposedMember]
	public int numInQueue
	{
		get
		{
			// Counts every entry not yet active, across all three waiting structures.
			return normalQueue.Count + waitingBlobs.Count + waitingFetches.Count;
		}
	}
	
	[ExposedMember]
	public int numInCache
	{
		get
		{
			return 0;
		}
	}
	
	[ExposedFunction]
	public long GetTotalBytesDownloaded()
	{
		return totalDownloaded;
	}
	
	[ExposedFunction]
	public long GetTotalNotDownloaded()
	{
		return totalCached;
	}
	
	[ExposedFunction]
	public float GetTotalTimeDownloading()
	{
		return totalDownloadTime;
	}
	
	[ExposedFunction]
	public float GetTotalTimeNotDownloading()
	{
		return totalCachedTime;
	}
	
	[ExposedFunction]
	public float GetAverageDownloadSpeed()
	{
		// Bytes per second over finished downloads, e.g. 1,000,000 bytes over 2 s gives 500,000.
		return totalDownloaded / totalDownloadTime;
	}
	
	[ExposedFunction]
	public float GetAverageCacheSpeed()
	{
		return totalCached / totalCachedTime;
	}
	
	[ExposedFunction]
	public float GetAverageSpeed()
	{
		return (totalDownloaded + totalCached) / (totalDownloadTime + totalCachedTime);
	}
	
	/// <summary>
	/// Built from the snapshot made in the last UpdateDownloadQueue, in the same order as
	/// DownloadQueuePriorities. Keys are found by reference, so an entry that has left normalQueue
	/// since then yields a null slot. Returns null, not an empty array, when nothing is queued.
	/// </summary>
	public string[] DownloadQueue
	{
		get
		{
			if(queue == null || queue.Length < 1)
			{
				return null;
			}
			
			string[] items = new string[queue.Length];
			
			for(int i = 0; i < queue.Length; i++)
			{
				foreach(KeyValuePair<string, Download> download in normalQueue)
				{
					if(download.Value == queue[i])
					{
						items[i] = download.Key;
						break;
					}
				}
			}
			
			return items;
		}
	}
	
	public float[] DownloadQueuePriorities
	{
		get
		{
			if(queue == null || queue.Length < 1)
			{
				return null;
			}
			
			float[] items = new float[queue.Length];
			
			for(int i = 0; i < queue.Length; i++)
			{
				items[i] = queue[i].priorityValue;
			}
			
			return items;
		}
	}
	
	/// <summary>
	/// Covers waitingBlobs only. Entries in waitingFetches never appear here.
	/// </summary>
	public string[] WaitingQueue
	{
		get
		{
			if(waiting == null || waiting.Length < 1)
			{
				return null;
			}
			
			string[] items = new string[waiting.Length];
			
			for(int i = 0; i < waiting.Length; i++)
			{
				foreach(KeyValuePair<string, BlobDownload> download in waitingBlobs)
				{
					if(download.Value == waiting[i])
					{
						items[i] = download.Key;
						break;
					}
				}
			}
			
			return items;
		}
	}
	
	public float[] WaitingQueuePriorities
	{
		get
		{
			if(waiting == null || waiting.Length < 1)
			{
				return null;
			}
			
			float[] items = new float[waiting.Length];
			
			for(int i = 0; i < waiting.Length; i++)
			{
				items[i] = waiting[i].priorityValue;
			}
			
			return items;
		}
	}
	
	public string[] DownloadList
	{
		get
		{
			if(activeDownloads.Count < 1)
			{
				return null;
			}
			
			string[] items = new string[activeDownloads.Count];
			int i = 0;
			foreach(string key in activeDownloads.Keys)
			{
				items[i++] = key;
			}
			
			return items;
		}
	}
	
	// These methods are for automated conversion of urls to requests for the blob store
	public void AddBlobHandler(string replace, string store)
	{
		if (replace.StartsWith("blob://"))
		{
			fetchBlobHandlers.Add(replace.Replace("blob://", "http://"), store);
			Explorer.Console.Get().Write("Redirecting urls starting with '" + replace + "' with requests to the blob store located at '" + store + "'", false);
		}
		else
		{
			blobHandlers.Add(replace, store);
			Explorer.Console.Get().Write("Replacing urls starting with '" + replace + "' with requests to the blob store located at '" + store + "'", false);
		}
	}
	
	public void AddNewBlobHandler(string replace, string store)
	{
	}
	
	/// <summary>
	/// Call this method to request a download with a finer level of control.
	/// </summary>
	/// <param name="priority">
	/// The priority of the download: no, low, medium, high, urgent.
	/// </param>
	/// <param name="url">
	/// The URL of the file to be downloaded
	/// </param>
	/// <param name="startDelegate">
	/// This is an optional delegate called when the download begins.
	/// </param>
	/// <param name="doneDelegate">
	/// This delegate is called when the download has finished and been verified.
	/// </param>
	/// <param name="failDelegate">
	/// This delegate is called if the hash fails or the number of tries is exceeded.
	/// </param>
	/// <param name="retries">
	/// The number of times to attempt the download until failing.
	/// </param>
	/// <param name="neverCache">
	/// If set to <c>true</c>, the download will not attempt to be retrieved from or
	/// saved to the cache.
	/// </param>
	public void AddDownload(DownloadQueueLocation location, DownloadPriority priority,
		string url,
		DownloadStartDelegate startDelegate,
		DownloadDoneDelegate doneDelegate,
		DownloadFailDelegate failDelegate = null,
		int retries = 3,
		bool neverCache=false)
	{
		// A null url throws here, because Trim is called on it.
		if (url.Trim() == String.Empty)
		{
			Explorer.Console.Get().Write("DownloadManager asked to download empty string URL.", false);
			return;
		}

		// Once every required download has succeeded, a later request for a required url is
		// answered from the stored WWW without downloading again. The entry is then removed, so
		// the next request for that url downloads normally. An exception thrown by doneDelegate is
		// passed on to failDelegate.
		if (requiredDownloads.ContainsKey(url) && remainingRequired < 1)
		{
			try {
				if(doneDelegate != null)
				{
					doneDelegate(null, requiredDownloads[url].www);
				}
			}
			catch (Exception e)
			{
				Explorer.Console.Get().Write("Failed to download '" + url + "': " + e, false);
				if(failDelegate != null)
				{
					failDelegate(null);
				}
			}
			requiredDownloads.Remove(url);
			return;
		}

		string foundFetchBlob = null;
		// Blob routing happens only when caching is allowed and a cache exists. The scan keeps the
		// last matching prefix in dictionary order, not the longest.
		if (!neverCache && cache != null)
		{
			foreach (string handler in fetchBlobHandlers.Keys)
			{
				if (url.StartsWith(handler))
				{
					foundFetchBlob = handler;
				}
			}
		}
		
		string foundBlob = null;
		if (!neverCache && cache != null)
		{
			foreach (string handler in blobHandlers.Keys)
			{
				if (url.StartsWith(handler))
				{
					foundBlob = handler;
				}
			}
		}
		
		// A url that is already known gets its delegates merged, its priority overwritten and
		// triesLeft reset. Only the queued branches act on Front; Immediate does not move an
		// existing entry.
		if(activeDownloads.ContainsKey(url))
		{
			if(detailedLogs) Explorer.Console.Get().Write("'" + url + "' already downloading, adding delegates.", false);
			
			//updated download priority
			activeDownloads[url].priority = priority;
			activeDownloads[url].triesLeft = retries;
			
			if(startDelegate != null)
			{
				activeDownloads[url].startDelegates += startDelegate;
			}
			if(doneDelegate != null)
			{
				activeDownloads[url].doneDelegates += doneDelegate;
			}
			if(failDelegate != null)
			{
				activeDownloads[url].failDelegates += failDelegate;
			}
		}
		else if(normalQueue.ContainsKey(url))
		{
			if(detailedLogs) Explorer.Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			//updated download priority
			normalQueue[url].priority = priority;
			normalQueue[url].triesLeft = retries;
			
			if(startDelegate != null)
			{
				normalQueue[url].startDelegates += startDelegate;
			}
			if(doneDelegate != null)
			{
				normalQueue[url].doneDelegates += doneDelegate;
			}
			if(failDelegate != null)
			{
				normalQueue[url].failDelegates += failDelegate;
			}
			
			if(location == DownloadQueueLocation.Front)
			{
				// One above the current head, so this entry sorts first on the next snapshot.
				normalQueue[url].priorityValue = GetHighestPriorityValue() + 1;
			}
		}
		else if(waitingBlobs.ContainsKey(url))
		{
			if(detailedLogs) Explorer.Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			//updated download priority
			waitingBlobs[url].priority = priority;
			waitingBlobs[url].triesLeft = retries;
			
			if(startDelegate != null)
			{
				waitingBlobs[url].startDelegates += startDelegate;
			}
			if(doneDelegate != null)
			{
				waitingBlobs[url].doneDelegates += doneDelegate;
			}
			if (failDelegate != null)
			{
				waitingBlobs[url].failDelegates += failDelegate;
			}
			
			if(location == DownloadQueueLocation.Front)
			{
				waitingBlobs[url].priorityValue = GetHighestPriorityValue() + 1;
			}
		}
		else if (waitingFetches.ContainsKey(url))
		{
			if (detailedLogs) Explorer.Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			//updated download priority
			waitingFetches[url].priority = priority;
			waitingFetches[url].triesLeft = retries;
			
			if (startDelegate != null)
			{
				waitingFetches[url].startDelegates += startDelegate;
			}
			if (doneDelegate != null)
			{
				waitingFetches[url].doneDelegates += doneDelegate;
			}
			if (failDelegate != null)
			{
				waitingFetches[url].failDelegates += failDelegate;
			}
			
			if (location == DownloadQueueLocation.Front)
			{
				waitingFetches[url].priorityValue = GetHighestPriorityValue() + 1;
			}
		}
		else
		{
			// Inserting a new request
			Download downloadObject;

			if(foundBlob != null)
			{
				// blobHandlers is tested before fetchBlobHandlers, so a plain blob handler wins
				// when both match. The matched prefix is stripped from url and passed separately
				// with its store address.
				downloadObject = new BlobDownload(url.Replace(foundBlob, string.Empty), foundBlob, cache, blobHandlers[foundBlob], retries);
			}
			else if (foundFetchBlob != null)
			{
				downloadObject = new FetchBlobDownload(url.Replace(foundFetchBlob, string.Empty), foundFetchBlob, cache, fetchBlobHandlers[foundFetchBlob], retries);
			}
			else
			{
				downloadObject = new Download(url, retries);
			}
				
			downloadObject.priority = priority;
	
			if(startDelegate != null)
			{
				downloadObject.startDelegates = startDelegate;
			}
			if(doneDelegate != null)
			{
				downloadObject.doneDelegates = doneDelegate;
			}
			if(failDelegate != null)
			{
				downloadObject.failDelegates = failDelegate;
			}
			
			if(location == DownloadQueueLocation.Immediate)
			{
				// Bump up the download to head of the queue
				downloadObject.priorityValue = GetHighestPriorityValue() + 10;
				if (downloadObject is FetchBlobDownload)
				{
					((FetchBlobDownload)downloadObject).immediate = true;
					waitingFetches.Add(url, downloadObject as FetchBlobDownload);
				}
				else if(downloadObject is BlobDownload)
				{
					((BlobDownload)downloadObject).immediate = true;
					waitingBlobs.Add(url, downloadObject as BlobDownload);
				}
				else
				{
					normalQueue.Add(url, downloadObject);
				}
			}
			else
			{
				// End entries start at 0 and rise only through priority accrual.
				downloadObject.priorityValue = location == DownloadQueueLocation.Front ? GetHighestPriorityValue() + 1 : 0;
				if (downloadObject is FetchBlobDownload)
				{
					waitingFetches.Add(url, downloadObject as FetchBlobDownload);
				}
				else if (downloadObject is BlobDownload)
				{
					waitingBlobs.Add(url, downloadObject as BlobDownload);
				}
				else
				{
					normalQueue.Add(url, downloadObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Adds the required download. If a previous required download of the same url was created, but has completed,
	///   this will not add a new entry, but rather immediately fire the delegate.
	///   
	///   This can cause problems if a download is long completed in the cache, as the WWW in this delegate may not be
	///   available when the delegate is fired.
	/// </summary>
	/// <param name='url'>
	/// URL.
	/// </param>
	/// <param name='retries'>
	/// Retries.
	/// </param>
	public void AddRequiredDownload(string url, int retries = 3, bool neverCache = false)
	{
		// A duplicate is logged and ignored, so it is never counted twice in _remainingRequired.
		if (requiredDownloads.ContainsKey(url))
		{
			Explorer.Console.Get().Write("Duplicated required download: '" + url + "'", false);
			return;
		}
		
		RequiredDownload demand = new RequiredDownload(this, url);
		
		requiredDownloads.Add(url, demand);
		_remainingRequired++;
		
		this.AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null, demand.success, demand.failed, retries, neverCache);
	}
	
	
	
	// Retrieves the given method's priority/its queue position
	private float GetHighestPriorityValue()
	{
		if(queue != null && queue.Length > 0)
		{
			return queue[0].priorityValue;
		}
		
		return 0;
	}
	
	// Removes the matching url from the queue
	public bool RemoveFromQueue(string url)
	{
		bool found = false;
		if(normalQueue.ContainsKey(url))
		{
			normalQueue[url].Cancel();
			normalQueue[url].Dispose();
			normalQueue.Remove(url);
			found = true;
		}
		
		if(waitingBlobs.ContainsKey(url))
		{
			waitingBlobs[url].Cancel();
			waitingBlobs.Remove(url);
			found = true;
		}

		if (waitingFetches.ContainsKey(url))
		{
			waitingFetches[url].Cancel();
			waitingFetches.Remove(url);
			found = true;
		}

		return found;
	}
	
	// Returns whether a download of the given url was declared recently
	public bool IsDownloadRequested(string url)
	{
		return IsDownloadInQueue(url) || IsDownloading(url);
	}
	
	// Returns whether a given url has been declared in any queue
	public bool IsDownloadInQueue(string url)
	{
		return normalQueue.ContainsKey(url) || waitingBlobs.ContainsKey(url) || waitingFetches.ContainsKey(url);
	}
	
	// Returns whether a download is currently running
	public bool IsDownloading(string url)
	{
		return activeDownloads.ContainsKey(url);
	}
	
	// Retrieves the given method's progress
	public float GetDownloadProgress(string url)
	{
		if(activeDownloads.ContainsKey(url))
		{
			return activeDownloads[url].Progress();
		}
		return 0.0f;
	}
	
	// Progresses downloads
	public void CheckDownloads()
	{
		// Called every frame by DownloadManagerAgent. The queue update runs first, so newly
		// promoted downloads are checked in the same frame.
		UpdateDownloadQueue();
		
		// Keys are copied so that finished entries can be removed during the loop.
		List<string> urls = new List<string>(activeDownloads.Keys);
		foreach(string url in urls)
		{
			bool finished = false;
			try
			{
				if(activeDownloads[url].Check())
				{
					finished = true;
				}
			}
			catch (Exception e)
			{
				// A download that throws is treated as finished and removed, and its time and
				// bytes still go into the totals.
				Explorer.Console.Get().Write("Failed to download '" + url + "': " + e, false);
				finished = true;
			}
			
			if(finished)
			{
				//log the WWW object usage
				if(activeDownloads[url] is BlobDownload && (activeDownloads[url] as BlobDownload).fromCache)
				{
					totalCachedTime += activeDownloads[url].timeTotal;
					totalCached += (long)activeDownloads[url].actualTotal;
				}
				else
				{
					totalDownloadTime += activeDownloads[url].timeTotal;
					totalDownloaded += (long)activeDownloads[url].actualTotal;
				}
				
				activeDownloads.Remove(url);
			}
		}
	}
	
	// Progresses any non-active downloads and moves from the queue if possible
	private void UpdateDownloadQueue()
	{
		// Each waiting or queued entry gains its priority's rate per second. For example, Medium
		// at 0.25/s lifts an End entry from 0 to 1.0 after 4 s, and it then overtakes a new Front
		// entry placed at head+1 when the head was 0.
		float deltaTime = Time.deltaTime;
		// First check waiting downloads
		foreach(BlobDownload download in waitingBlobs.Values)
		{
			download.priorityValue += GetAccrueRate(download.priority) * deltaTime;
		}
		
		foreach (FetchBlobDownload download in waitingFetches.Values)
		{
			download.priorityValue += GetAccrueRate(download.priority) * deltaTime;
		}
		
		// Now check what priorities the queued items have
		foreach(Download download in normalQueue.Values)
		{
			download.priorityValue += GetAccrueRate(download.priority) * deltaTime;
		}
		
		List<string> urls = new List<string>(waitingBlobs.Keys);
		foreach (string url in urls)
		{
			if(waitingBlobs[url].CheckMove())
			{
				// Immediate blobs skip normalQueue and go straight to activeDownloads.
				if(waitingBlobs[url].immediate)
				{
					activeDownloads.Add(url, waitingBlobs[url] as Download);
				}
				else
				{
					normalQueue.Add(url, waitingBlobs[url] as Download);
				}
				waitingBlobs.Remove(url);
			}
			else if(!waitingBlobs[url].blobidAssigned)
			{
				// Every waiting blob without an id joins a single batch. The batch targets the
				// store of whichever blob created it, plus "get.py". The blobidAssigned flag keeps
				// each blob from being added twice.
				if(blodIdFetcher == null)
				{
					blodIdFetcher = new BlobIdDownload(waitingBlobs[url].store + "get.py", 3);
				}
				blodIdFetcher.requests.Add(waitingBlobs[url]);
				waitingBlobs[url].blobidAssigned = true;
			}
		}
		
		urls = new List<string>(waitingFetches.Keys);
		foreach (string url in urls)
		{
			if (waitingFetches[url].CheckMove())
			{
				if (waitingFetches[url].immediate)
				{
					activeDownloads.Add(url, waitingFetches[url] as Download);
				}
				else
				{
					normalQueue.Add(url, waitingFetches[url] as Download);
				}
				waitingFetches.Remove(url);
			}
		}
		
		if(blodIdFetcher != null)
		{
			// The batch waits cacheDelay seconds from its startTime so that more blobs can join
			// before it runs.
			if(Time.realtimeSinceStartup - blodIdFetcher.startTime > cacheDelay)
			{
				string newurl = blodIdFetcher.url;
				int i = 0;
				// The key gets a "[n] " prefix when the batch url is already active, e.g. "[1] " +
				// url on the first clash.
				while(activeDownloads.ContainsKey(newurl))
				{
					newurl = "[" + (++i) + "] " + blodIdFetcher.url;
				}
				activeDownloads.Add(newurl, blodIdFetcher);
				blodIdFetcher = null;
			}
		}
		
		//instance the download queue
		queue = ArrayUtil<Download>.Create(normalQueue.Count);
		int j = 0;
		foreach(Download download in normalQueue.Values)
		{
			queue[j++] = download;
		}
		System.Array.Sort(queue, Download.Comparison);
		
		//instance the waiting queue
		waiting = ArrayUtil<Download>.Create(waitingBlobs.Count);
		j = 0;
		foreach(Download download in waitingBlobs.Values)
		{
			waiting[j++] = download;
		}
		System.Array.Sort(waiting, Download.Comparison);
		
		// Move urls to main download queue
		while(activeDownloads.Count < maxDownloads && queue.Length > 0)
		{
			Download download = queue[0];
			foreach(KeyValuePair<string, Download> normalDownload in normalQueue)
			{
				if(normalDownload.Value == download)
				{
					if(detailedLogs) Explorer.Console.Get().Write("Moving a queued download to active: '" + normalDownload.Key + "'", false);
					activeDownloads.Add(normalDownload.Key, normalDownload.Value);
					normalQueue.Remove(normalDownload.Key);
					ArrayUtil<Download>.Remove(ref queue, download);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Per-second priority gain. Unrecognised values get the Medium rate.
	/// </summary>
	private float GetAccrueRate(DownloadPriority priority)
	{
		if (priority == DownloadPriority.No)
		{
			return 0;
		}
		else if (priority == DownloadPriority.Low)
		{
			return 0.1f;
		}
		else if (priority == DownloadPriority.Medium)
		{
			return 0.25f;
		}
		else if (priority == DownloadPriority.High)
		{
			return 0.4f;
		}
		else if (priority == DownloadPriority.Urgent)
		{
			return 0.6f;
		}
		else
		{
			return 0.25f;
		}
	}
	
	/// <summary>
	/// Maps a WWW back to its request url. Blob downloads report actualUrl. Returns null unless the
	/// download is active.
	/// </summary>
	public string GetURL(WWW target)
	{
		foreach (Download download in activeDownloads.Values)
		{
			if (download.webObject == target)
			{
				if (download is BlobDownload)
				{
					return (download as BlobDownload).actualUrl;
				}
				else
				{
					return download.url;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Holds the manager only through a WeakReference. success stores the WWW so AddDownload can
	/// replay it later. failed only sets the flag and does not change the remaining count.
	/// </summary>
	private class RequiredDownload
	{
		private System.WeakReference downloadManager;
		private string url;
		
		public WWW www = null;
		public RequiredDownload(DownloadManager manager, string uri)
		{
			downloadManager = new System.WeakReference(manager);
			url = uri;
		}
		
		public void failed(Download download)
		{
			Explorer.Console.Get().Write("Failed to fetch required download at '" + url + "', aborting", false);
			(downloadManager.Target as DownloadManager)._requiredFailed = true;
		}
		
		public void success(Download download, WWW www)
		{
			((DownloadManager)downloadManager.Target)._remainingRequired--;
			this.www = www;
		}
	}
}
