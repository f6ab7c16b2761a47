/*
 * Measures frame timing and draws an on-screen readout of the download manager's state. Start must
 * run before Update, because it allocates the static arrays that both Update and OnGUI index. Each
 * frame, Update folds the frame's delta time into one running minimum, maximum and mean per
 * sampling interval. When an interval elapses, ResetCounter copies those running values into the
 * displayed arrays and clears them. OnGUI, toggled by triggerKey, prints transfer totals and
 * speeds, the frame statistics, active downloads with progress, and the sorted queue and waiting
 * lists.
 */
using UnityEngine;

[AddComponentMenu("Streaming/Download Manager Debug")]
public class DownloadManagerDebug : MonoBehaviour
{
	public bool isActive = true;
	public KeyCode triggerKey = KeyCode.KeypadPlus;

    /// <summary>
    /// Entry 0 never resets, because time &gt; start + infinity is never true. OnGUI starts its
    /// loop at 1, so that entry is never displayed.
    /// </summary>
    public static float[] intervals = new float[]{
        float.PositiveInfinity, // Must be the first entry
        30.0f,
        10.0f,
        5.0f,
    };
	public static float[] starts;
	
	public static float[] _avgs, _mins, _maxs;
	public static int[] _frames;
	
	public static float[] avgs, mins, maxs;
	public static int[] frames;
	
	public float now;
	
	public void Start()
	{
		starts = new float[intervals.Length];
		
		_avgs = new float[intervals.Length];
		_mins = new float[intervals.Length];
		_maxs = new float[intervals.Length];
		_frames = new int[intervals.Length];
		
		avgs = new float[intervals.Length];
		mins = new float[intervals.Length];
		maxs = new float[intervals.Length];
		frames = new int[intervals.Length];
	}
	
	/// <summary>
	/// Publishes window i and starts a new one. The minimum restarts at float.MaxValue, so the next
	/// frame's delta becomes the minimum.
	/// </summary>
	public static void ResetCounter(int i)
	{
		avgs[i] = _avgs[i];
		mins[i] = _mins[i];
		maxs[i] = _maxs[i];
		frames[i] = _frames[i];
		
		_avgs[i] = 0f;
		_mins[i] = float.MaxValue;
		_maxs[i] = 0f;
		_frames[i] = 0;
		
		starts[i] = Time.time;
	}
	
	void Update()
	{
		if(Input.GetKeyDown(triggerKey))
		{
			isActive = !isActive;
		}
		
		float deltaTime = Time.deltaTime;
		float time = Time.time;
		
		now = deltaTime;
		
		for(int i = 0; i < starts.Length; ++i)
		{
			// The frame that triggers a reset is not counted in the new window, because of the
			// continue.
			if(time > starts[i] + intervals[i])
			{
				ResetCounter(i);
				continue;
			}
			
			if(deltaTime < _mins[i])
				_mins[i] = deltaTime;
				
			if(deltaTime > _maxs[i])
				_maxs[i] = deltaTime;
			
			// Incremental mean over n frames. For example, with n = 2, avg = 0.02 and delta =
			// 0.05: (0.04 + 0.05) / 3 = 0.03.
			double val = _frames[i] * _avgs[i] + deltaTime;
			val /= ++_frames[i];
			_avgs[i] = (float)val;
		}
	}
	
	void OnGUI()
	{
		if(isActive)
		{
			DownloadManager manager = DownloadManager.Get();
			
			int row = 0;
			GUI.Label(new Rect(20, 20 + row*15, 700, 20), string.Format("Downloaded {0:0,0} bytes over {1:0,0.0} seconds, cached {2:0,0} bytes over {3:0,0.0} seconds.",
				manager.GetTotalBytesDownloaded(),
				manager.GetTotalTimeDownloading(),
				manager.GetTotalNotDownloaded(),
				manager.GetTotalTimeNotDownloading()));
			++row;
			GUI.Label(new Rect(20, 20 + row*15, 700, 20), string.Format("Average speed per file: {0:0,0.0} bytes per second, {1:0,0.0} from downloads, {2:0,0.0} from cache.",
				manager.GetAverageSpeed(),
				manager.GetAverageDownloadSpeed(),
				manager.GetAverageCacheSpeed()));
			++row;
			
			// 'now' is only the last frame's delta, so this rate is instantaneous; a delta of 0.02
			// shows 50.
			GUI.Label(new Rect(20, 20 + row*15, 700, 20), string.Format("Running at {0:0.0} frames per second, {1:0.000} delta. " + starts.Length, 1.0f/now, now));
			++row;
			
			for(int i = 1; i < starts.Length; ++i)
			{
				GUI.Label(new Rect(20, 20 + row*15, 700, 20), string.Format("{0} second sample: {1} frames, {2:0.0} frames per second, {3:0.000} min, {4:0.000} max.",
					intervals[i],
					frames[i],
					1.0f/avgs[i],
					mins[i],
					maxs[i]));
				++row;
			}
			
			GUI.Label(new Rect(20, 20 + row*15, 700, 20), "Active Downloads (url, progress):");
			++row;
			string[] list = manager.DownloadList;
			if(list != null)
			{
				for(int i = 0; i < list.Length; i++)
				{
					string item = "   " + list[i];
					item += " (" + manager.GetDownloadProgress(list[i]) * 100 + "%)";
					GUI.Label(new Rect(20, 20 + row*15, 700, 20), item);
					++row;
				}
			}
			
			// Both arrays are built from the same sorted queue array, so values[i] belongs to
			// queue[i]. Both are null when the queue is empty.
			string[] queue = manager.DownloadQueue;
			float[] values = manager.DownloadQueuePriorities;
			if(queue != null)
			{
				GUI.Label(new Rect(20, 20 + row*15, 700, 20), "Download Queue (url, value) (" + queue.Length + "):");
				++row;
				for(int i = 0; i < queue.Length; i++)
				{
					GUI.Label(new Rect(20, 20 + row*15, 700, 20), "   " + i + ". " + queue[i] + " (" + values[i] + ")");
					++row;
				}
			}
			
			// Only entries waiting for a blob id are listed here; downloads waiting on a HEAD
			// request are not included.
			string[] waiting = manager.WaitingQueue;
			float[] wValues = manager.WaitingQueuePriorities;
			if(waiting != null)
			{
				GUI.Label(new Rect(20, 20 + row*15, 700, 20), "Waiting Blobs (url, value) (" + waiting.Length + "):");
				++row;
				for(int i = 0; i < waiting.Length; i++)
				{
					GUI.Label(new Rect(20, 20 + row*15, 700, 20), "   " + i + ". " + waiting[i] + " (" + wValues[i] + ")");
					++row;
				}
			}
		}
	}
}
