/*
 * Holds one downloaded index file for an AnimationCoverage. Parsing first writes start and end
 * times into the coverage's data files. It then builds a table that, for each local split of this
 * file's interval, lists overlapping data files and the indices of their points that overlap that
 * split. OnInfoDownloadDone registers the file with MemoryManager before setting isReady; a parse
 * error leaves it unready and unregistered. Clear, which the memory manager calls on eviction, and
 * Dispose both dispose every overlap entry and drop the table.
 */
using System;
using System.IO;

using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{

public class AnimationInfoFile : IDisposable, ITouchable, IAnimationFile
{
	///////////////////////////////////////////////////////////////////////////
	// Private data
	///////////////////////////////////////////////////////////////////////////
	
	private AnimationCoverage _parentCoverage;
	
	private int    _index;
	private string _fileName;
	
	private TimeInterval _interval;              // Interval covered by this info file
	
	private bool _isReady;
	private AnimationOverlap[][] _overlapArray;  // For each local split of this info file, give overlaps
	
	// Touch control
	private int _lastTouchFrame;
	private float _lastTouchTime;
	private long _memorySize;

	private bool disposed;
	
	///////////////////////////////////////////////////////////////////////////
	// Constructor
	///////////////////////////////////////////////////////////////////////////
	
	public AnimationInfoFile(AnimationCoverage parentCoverage, int index, string fileName, TimeInterval interval)
	{
		_parentCoverage = parentCoverage;
		_index = index;
		_fileName = fileName;
		_interval = interval;
		
		_isReady = false;
	}
	
	///////////////////////////////////////////////////////////////////////////
	// Public interface
	///////////////////////////////////////////////////////////////////////////
	
	//
	// Configuration
	
	public AnimationCoverage parentCoverage { get { return _parentCoverage; } }
	public int index { get { return _index; } }
	public string fileName { get { return _fileName; } }
	
	public TimeInterval interval { get { return _interval; } }
	
	
	//
	// Data properties
	
	public bool isReady { get { return _isReady; } }
	
	
	//
	// Accessing loaded data

	public AnimationOverlap[] GetOverlaps(int localBucketNum) { return _overlapArray[localBucketNum]; }

	
	//
	// Touch control interface
	
	public int lastTouchFrame { get { return _lastTouchFrame; } }
	public float lastTouchTime { get { return _lastTouchTime; } }
	public void Touch()
	{
		_lastTouchFrame = Time.frameCount;
		_lastTouchTime = Time.realtimeSinceStartup;
	}
	
	public long memorySize { get { return _memorySize; } }
	/// <summary>
	/// Touch state of the owning channel; MemoryManager uses it to decide whether this file may be
	/// evicted.
	/// </summary>
	public ITouchable channelTouchState { get { return _parentCoverage.parentChannel; } }
	
	public void Clear()
	{
		if (_overlapArray != null)
		{
			// The table is jagged, so GetLength(0) is the number of splits and each inner array
			// has its own length.
			for (int localBucket = 0 ; localBucket < _overlapArray.GetLength(0) ; localBucket++ )
			{
				AnimationOverlap[] overlaps = _overlapArray[localBucket];
				for (int indexLUT = 0 ; indexLUT < overlaps.Length ; indexLUT++ )
				{
					overlaps[indexLUT].Dispose();
				}
			}
		}		
		_overlapArray = null;
		_isReady = false;
	}
	
	//
	// IDisposable
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	protected void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				if (_overlapArray != null)
				{
					for (int localBucket = 0 ; localBucket < _overlapArray.GetLength(0) ; localBucket++ )
					{
						AnimationOverlap[] overlaps = _overlapArray[localBucket];
						for (int indexLUT = 0 ; indexLUT < overlaps.Length ; indexLUT++ )
						{
							overlaps[indexLUT].Dispose();
						}
					}
				}
				
				_overlapArray = null;
				_parentCoverage = null;
			}
		}
		disposed = true;
	}
	
	private void Log(string message)
	{
	}
	
	
	//
	// To make info file work with Download class
	
	public void OnInfoDownloadDone(Download download, WWW webObject)
	{
		MemoryStream memStream = new MemoryStream(webObject.bytes);
		BinaryReader binReader = new BinaryReader(memStream);
		
		// Every count comes from a ushort read, so each ranges from 0 to 65535; a zero count
		// produces an empty array, not null.
		int numOfDataFiles = 0;
		int numOfLocalSplits = 0;
		int numOfOverlapsInSplit = 0;
		
		// BinaryReader reads little-endian. Layout: a ushort count of file limits, each a ushort
		// index and two doubles; a ushort split count; per split a ushort overlap count; per
		// overlap a ushort file index, a ushort point count and that many ushort point indices.
		try
		{
			// Read data file limits
			numOfDataFiles = binReader.ReadUInt16 ();
			for (int i=0 ; i<numOfDataFiles ; i++ )
			{
				int indexDataFile = binReader.ReadUInt16 ();
				// Each limit carries its own data file index, so entries may come in any order; an
				// index past the coverage's array raises IndexOutOfRangeException, which marks the
				// file corrupt.
				_parentCoverage.dataFileArray[indexDataFile].start = binReader.ReadDouble ();
				_parentCoverage.dataFileArray[indexDataFile].end = binReader.ReadDouble ();
			}
			
			// Build overlap look-up table
			
			// Get local buckets
			numOfLocalSplits = binReader.ReadUInt16 ();
			// One inner array per split, indexed by the localBucketNum that is later passed to
			// GetOverlaps.
			_overlapArray = new AnimationOverlap[numOfLocalSplits][];
			for (int localSplit = 0 ; localSplit < numOfLocalSplits ; localSplit++ )
			{
				// Overlaps per local bucket
				numOfOverlapsInSplit = binReader.ReadUInt16 ();
				_overlapArray[localSplit] = new AnimationOverlap[numOfOverlapsInSplit];
				for (int indexLUT = 0 ; indexLUT < numOfOverlapsInSplit ; indexLUT++ )
				{
					_overlapArray[localSplit][indexLUT] = new AnimationOverlap();
					_overlapArray[localSplit][indexLUT].fileIndex = binReader.ReadUInt16 ();
					
					int numOfDataPointOverlaps = binReader.ReadUInt16 ();
					_overlapArray[localSplit][indexLUT].dataPointIndexList = new int[numOfDataPointOverlaps];
					for (int overlapNum = 0 ; overlapNum < numOfDataPointOverlaps ; overlapNum++ )
					{
						_overlapArray[localSplit][indexLUT].dataPointIndexList[overlapNum] = binReader.ReadUInt16 ();
					}
				}
			}
		}
		catch (EndOfStreamException e)
		{
			// A truncated stream or an out-of-range file index leaves the file unready and
			// unregistered, so its memory is not counted.
			Log("ERROR: EndOfStreamException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
			binReader.Close();
			memStream.Close();
			_isReady = false;

			return;
		}
		catch (IndexOutOfRangeException e)
		{
			Log("ERROR: IndexOutOfRangeException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
			binReader.Close();
			memStream.Close();
			_isReady = false;

			return;
		}

		// The downloaded byte count is the memory cost; registering may evict other files before
		// this one is marked ready.
		_memorySize = memStream.Length;
		MemoryManager.Get ().AddFile (this);
		
		binReader.Close();
		memStream.Close ();
		
		_isReady = true;
	}
	
	public void OnInfoDownloadFail(Download download)
	{
		_isReady = false;
	}

}

}
