/*
 * Holds one binary file of animation data points for an AnimationCoverage and parses it when its
 * download finishes. It starts unready. OnDataDownloadDone reads the file's time interval, a point
 * count and that many points. Each point is built by reflection from the configured point type,
 * passing this file, the point's index and the shared reader. A read or construction error leaves
 * the file unready. On success it records the byte size as its memory cost, registers with
 * MemoryManager, which may later Clear it, and only then sets isReady. GetSiblingDataFile lets
 * points reach neighbouring ready files in the same coverage.
 */
using System;
using System.IO;

using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{

public class AnimationDataFile : IDisposable, ITouchable, IAnimationFile
{
	///////////////////////////////////////////////////////////////////////////
	// Private data
	///////////////////////////////////////////////////////////////////////////
	
	private AnimationCoverage _parentCoverage;
	/// <summary>
	/// Position of this file in the parent coverage's dataFileArray; GetSiblingDataFile adds an
	/// offset to it to find neighbours.
	/// </summary>
	private int _index;
	/// <summary>
	/// Must be a concrete AnimationDataPoint subclass with a public (AnimationDataFile, int,
	/// BinaryReader) constructor, because points are created through Activator.CreateInstance with
	/// exactly those arguments.
	/// </summary>
	private Type _dataPointType;
	private string _fileName;
	
	// Info that must be downloaded
	private TimeInterval _interval;
	
	private bool _isReady;
	private int _numOfDataPoints;
	private AnimationDataPoint[] _dataPointArray;
	
	// Touch control
	private int _lastTouchFrame;
	private float _lastTouchTime;
	private long _memorySize;

	private bool disposed;

	///////////////////////////////////////////////////////////////////////////
	// Constructor
	///////////////////////////////////////////////////////////////////////////
	
	public AnimationDataFile(AnimationCoverage parentCoverage, int index, Type dataPointType, string fileName)
	{
		_parentCoverage = parentCoverage;
		_index = index;
		_dataPointType = dataPointType;
		_fileName = fileName;

		_interval = new TimeInterval();

		_isReady = false;
	}

	///////////////////////////////////////////////////////////////////////////
	// Public interface
	///////////////////////////////////////////////////////////////////////////

	//
	// Configuration
	
	public AnimationCoverage parentCoverage { get { return _parentCoverage; } }
	public int index { get { return _index; } }
	public Type dataPointType { get { return _dataPointType; } }
	public string fileName { get { return _fileName; } }
	
	// Must be valid before data file is available
	
	public TimeInterval interval { get { return _interval; } set { _interval = value; } }
	/// <summary>
	/// Settable on its own so AnimationInfoFile can fill in each data file's limits before the data
	/// arrives; a successful data download overwrites them with the values stored in the file.
	/// </summary>
	public double start { get { return _interval.start; } set { _interval.start = value; } }
	public double end { get { return _interval.end; } set { _interval.end = value; } }
	
	// Only valid when data is downloaded
	public bool isReady { get { return _isReady; } }
	/// <summary>
	/// Zero and null until a successful download, and reset to those by Clear.
	/// </summary>
	public int numOfDataPoints { get { return _numOfDataPoints; } }
	public AnimationDataPoint[] dataPointArray { get { return _dataPointArray; } }

	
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
	/// Touch state of the owning channel, not of this file; MemoryManager checks it to decide
	/// whether the file may be evicted.
	/// </summary>
	public ITouchable channelTouchState { get { return _parentCoverage.parentChannel; } }
	
	/// <summary>
	/// Called by MemoryManager on eviction; drops the points but keeps interval and memorySize, so
	/// the manager can subtract the recorded size after clearing.
	/// </summary>
	public void Clear()
	{
		_isReady = false;
		_numOfDataPoints = 0;
		_dataPointArray = null;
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
				_numOfDataPoints = 0;
				_dataPointArray = null;
				_dataPointType = null;
				_parentCoverage = null;
			}
		}
		disposed = true;
	}
	
	private void Log(string message)
	{
	}
	
	
	//
	// To make data file work with Download class
	
	public void OnDataDownloadDone(Download download, WWW webObject)
	{
		MemoryStream memStream = new MemoryStream(webObject.bytes);
		BinaryReader binReader = new BinaryReader(memStream);
		
		try
		{
			// Get data file limits
			_interval.start = binReader.ReadDouble ();
			_interval.end = binReader.ReadDouble ();
			
			// Get data points
			int dataPointCount = binReader.ReadInt32 ();
			// Rejects a corrupt count before allocating, on the basis that each point takes at
			// least one byte; e.g. 100 bytes left and a count of 500 throws here instead of
			// allocating 500 slots.
			if (dataPointCount < 0 || dataPointCount > memStream.Length - memStream.Position)
			{
				throw new EndOfStreamException("Data point count " + dataPointCount + " does not fit remaining data");
			}
			_numOfDataPoints = dataPointCount;
			_dataPointArray = new AnimationDataPoint[_numOfDataPoints];
			for (int i = 0 ; i < numOfDataPoints ; i++ )
			{
				// Exceptions thrown inside the point constructor, including a short read, reach
				// this method wrapped in TargetInvocationException, which is why that case has its
				// own catch below.
				_dataPointArray[i] = (AnimationDataPoint)Activator.CreateInstance ( _dataPointType, new object[]{ this, i, binReader });
			}

		}
		catch (EndOfStreamException e)
		{
			// isReady stays false and the file is not registered, so its memory is never counted.
			Log("ERROR: EndOfStreamException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
			binReader.Close();
			memStream.Close();
			_isReady = false;

			return;
		}
		catch (System.IndexOutOfRangeException e)
		{
			Log("ERROR: IndexOutOfRangeException caught! Data probably corrupt. Resetting download status. message = '" + e.Message + "'");
			binReader.Close();
			memStream.Close();
			_isReady = false;

			return;
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			Log("ERROR: Data point construction failed! Data probably corrupt. Resetting download status. message = '" + (e.InnerException != null ? e.InnerException.Message : e.Message) + "'");
			binReader.Close();
			memStream.Close();
			_isReady = false;

			return;
		}
		
		// The whole downloaded byte length is the memory cost; AddFile may evict other files to
		// make room before this one is marked ready.
		_memorySize = memStream.Length;
		MemoryManager.Get ().AddFile (this);
		
		binReader.Close();
		memStream.Close ();
		
		_isReady = true;
	}
	
	public void OnDataDownloadFail(Download download)
	{
		_isReady = false;
	}
	
	public AnimationDataFile GetSiblingDataFile(int offset)
	{
		int siblingIndex = _index + offset;
		// Returns null both for an index outside the coverage and for a neighbour not yet
		// downloaded, so callers treat the two cases alike.
		if (siblingIndex >= 0 && siblingIndex < _parentCoverage.numOfDataFiles)
		{
			AnimationDataFile sibling = _parentCoverage.dataFileArray[siblingIndex];
			if (sibling.isReady)
			{
				return sibling;
			}
		}
		
		return null;
	}

}

}
