/*
 * Base for one timed sample inside an AnimationDataFile, keeping its parent file, its index in
 * that file's array and its interval, and able to find neighbours across file boundaries.
 */
using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{
public abstract class AnimationDataPoint
{
	public const string prefix = "";

	private AnimationDataFile _parentDataFile;
	protected TimeInterval _interval;
	private int _index;
	
	public AnimationDataPoint(AnimationDataFile parentDataFile, int index, TimeInterval interval)
	{
		_parentDataFile = parentDataFile;
		_index = index;
		_interval = interval;
	}
	
	public AnimationDataFile parentDataFile { get { return _parentDataFile; } }
	public int index { get { return _index; } }
	public TimeInterval interval { get { return _interval; } }
	
	/// <summary>
	/// Steps offset samples forward or back, moving into adjacent ready files when the index leaves
	/// the array; e.g. index 8 plus 3 in a 10-point file becomes index 1 of the next file. Returns
	/// null if a needed neighbour is missing or unready.
	/// </summary>
	protected AnimationDataPoint GetSiblingDataPoint(int offset)
	{
		AnimationDataFile parentDataFile = _parentDataFile;
		int siblingIndex = _index + offset;

		// find correct sibling assuming lookup index is in this or adjacent data file
		while (siblingIndex >= parentDataFile.dataPointArray.Length)
		{
			siblingIndex -= parentDataFile.dataPointArray.Length;
			parentDataFile = parentDataFile.GetSiblingDataFile (1);
			if (parentDataFile == null)
				return null;
		}
		while (siblingIndex < 0)
		{
			parentDataFile = parentDataFile.GetSiblingDataFile (-1);
			if (parentDataFile == null)
				return null;
			siblingIndex += parentDataFile.dataPointArray.Length;
		}
		
		return parentDataFile.dataPointArray[siblingIndex];
	}

}

}
