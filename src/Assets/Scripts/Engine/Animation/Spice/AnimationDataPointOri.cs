/*
 * Orientation sample that reads its interval and a rotation from the stream and interpolates
 * toward the next sample's rotation.
 */
using System.IO;

using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{
public class AnimationDataPointOri : AnimationDataPoint
{
	public new const string prefix = "ori";
	
	// Attributes
	private Quaternion r0;
	
	/// <summary>
	/// Reads two doubles, then four floats in x, y, z, w order, 32 bytes per point; this order must
	/// match the file layout.
	/// </summary>
	public AnimationDataPointOri(AnimationDataFile parentDataFile, int index, BinaryReader binReader)
	: base(parentDataFile, index, new TimeInterval())
	{
		// Read data from binary reader
		_interval.start = binReader.ReadDouble ();
		_interval.end = binReader.ReadDouble ();
		r0 = ReadQuaternion (binReader);
	}

	///////////////////////////////////////////////////////////////////////////
	// Public interface
	///////////////////////////////////////////////////////////////////////////
	
	public Quaternion rotation { get { return r0; } }
	
	/// <summary>
	/// Returns the typed neighbour, or null if it is missing or of another point type.
	/// </summary>
	public new AnimationDataPointOri GetSiblingDataPoint(int offset)
	{
		return base.GetSiblingDataPoint(offset) as AnimationDataPointOri;
	}
	
	public Quaternion GetOrientation(AnimationDataPointOri nextDataPoint, double parameter)
	{
		// parameter is narrowed to float, and Unity's Slerp clamps it to the 0 to 1 range between
		// this sample and the next.
		return Quaternion.Slerp(r0, nextDataPoint.r0, (float)parameter);
	}
	
	public static Quaternion ReadQuaternion (BinaryReader binReader)
	{
		Quaternion quaternion = Quaternion.identity;
		quaternion.x = binReader.ReadSingle ();
		quaternion.y = binReader.ReadSingle ();
		quaternion.z = binReader.ReadSingle ();
		quaternion.w = binReader.ReadSingle ();
		return quaternion;
	}

}

}
