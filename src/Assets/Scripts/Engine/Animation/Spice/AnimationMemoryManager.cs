/*
 * Lazily created singleton that counts the memory of loaded animation files against a limit, 40
 * MiB by default. When the limit is exceeded it evicts files in the order they were added. Files
 * register through AddFile after parsing. ClearFile does the eviction and skips files whose
 * channel was touched within the last two frames.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Explorer.Animation.Spice
{

public class MemoryManager
{
	private List<IAnimationFile> fileQueue;

	private MemoryManager()
	{
		fileQueue = new List<IAnimationFile>();
	}
	private static MemoryManager instance = null;
	public static MemoryManager Get()
	{
		if (instance == null)
			instance = new MemoryManager();
		return instance;
	}
	
	[EcmaScript.ExposedMember]
	public long memoryLimit = 40*1024*1024;
	[EcmaScript.ExposedMember]
	public int memoryLimitAsInt
	{
		get
		{
			return (int)memoryLimit;
		}
		set
		{
			memoryLimit = value;
		}
	}
	
	private long _currentMemoryUsed;
	[EcmaScript.ExposedMember]
	public long currentMemoryUsed { get { return _currentMemoryUsed; } }
	[EcmaScript.ExposedMember]
	public int currentMemoryUsedAsInt { get { return (int)_currentMemoryUsed; } }
	
	[EcmaScript.ExposedMember]
	public bool isFull { get { return _currentMemoryUsed >= memoryLimit; } }

	public void AddFile(IAnimationFile animationFile)
	{
		_currentMemoryUsed += animationFile.memorySize;
		
		int fileIndex = 0;
		// Scans from the oldest entry. A file that can't be cleared moves the scan on, while a
		// cleared file is removed, so the same index then holds the next one. If no file can be
		// cleared, the loop stops with usage still above the limit.
		while (_currentMemoryUsed > memoryLimit)
		{
			if (fileIndex >= fileQueue.Count)
			{
				Common.Console.Log("REMOVE INDEX INVALID: " + fileIndex + "/" + fileQueue.Count, false);
				break;
			}
			bool removed = ClearFile(fileQueue[fileIndex]);
			if (!removed)
			{
				fileIndex++;
				if (fileIndex >= fileQueue.Count)
				{
					Common.Console.Log("MAXED OUT REMOVE INDEX: " + fileIndex + "/" + fileQueue.Count, false);
					break;
				}
			}
		}
		
		// Re-adding a queued file moves it to the end, so it becomes the last candidate for
		// eviction.
		if (fileQueue.Contains(animationFile))
			fileQueue.Remove(animationFile);
		fileQueue.Add(animationFile);
	}
	
	public bool ClearFile(IAnimationFile animationFile) { return ClearFile(animationFile, false); }
	
	public bool ClearFile(IAnimationFile animationFile, bool forceRemove)
	{
		if (fileQueue.Contains(animationFile))
		{
			// Evictable once the channel's last touch is more than two frames old, unless forced;
			// e.g. a channel touched on frame 100 can be cleared from frame 103.
			if (Time.frameCount - animationFile.channelTouchState.lastTouchFrame > 2 || forceRemove)
			{
				animationFile.Clear ();

				// Subtracts the size recorded at download, which Clear leaves unchanged.
				_currentMemoryUsed -= animationFile.memorySize;

				fileQueue.Remove (animationFile);

				return true;
			}
		}

		return false;
	}

}

}
