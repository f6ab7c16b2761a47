/*
 * Position sample that reads its interval, a position and a velocity. Position between this sample
 * and the next comes from a cubic Hermite spline, and velocity is blended separately.
 */
using System.IO;

using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Animation.Spice
{
public class AnimationDataPointPos : AnimationDataPoint
{
	public new const string prefix = "pos";
	
	// Attributes
	private Vector3d p0;
	private Vector3d v0;
	
	/// <summary>
	/// Layout per point is two interval doubles, then position and velocity as three doubles each,
	/// 64 bytes in all.
	/// </summary>
	public AnimationDataPointPos(AnimationDataFile parentDataFile, int index, BinaryReader binReader)
	: base(parentDataFile, index, new TimeInterval())
	{
		// Read data from binary reader
		_interval.start = binReader.ReadDouble ();
		_interval.end = binReader.ReadDouble ();
		p0 = ReadVector (binReader);
		v0 = ReadVector (binReader);
	}

	///////////////////////////////////////////////////////////////////////////
	// Misc. stuff:

	
	// for temporary spline storage
	private static CubicHermiteSpline spline = null;
	/// <summary>
	/// A single static spline is shared by all position samples and refilled on every call, so
	/// calls to GetPosition must not run concurrently.
	/// </summary>
	private static void SetupSpline(Vector3d p0, Vector3d v0, Vector3d p1, Vector3d v1, double intervalLength)
	{
		if (spline == null)
			spline = new CubicHermiteSpline();
		spline.pointA = p0;
		spline.pointB = p1;
		// Velocities are per unit time, so tangents are scaled by the interval length to match a
		// spline parameter spanning one interval; e.g. velocity 2 over an interval of 10 gives
		// tangent 20.
		spline.tangentA = v0 * intervalLength;
		spline.tangentB = v1 * intervalLength;
	}

	///////////////////////////////////////////////////////////////////////////
	// Public interface
	///////////////////////////////////////////////////////////////////////////
	
	public Vector3d position { get { return p0; } }
	public Vector3d velocity { get { return v0; } }
	
	public new AnimationDataPointPos GetSiblingDataPoint(int offset)
	{
		return base.GetSiblingDataPoint(offset) as AnimationDataPointPos;
	}
	
	/// <summary>
	/// Both tangents are scaled by this sample's interval length, and parameter is the fraction
	/// across that interval.
	/// </summary>
	public Vector3d GetPosition(AnimationDataPointPos nextDataPoint, double parameter)
	{
		// do cubic hermite position interpolation
		SetupSpline (p0, v0, nextDataPoint.p0, nextDataPoint.v0, _interval.length);
		return spline.Interpolate (parameter);
	}
	
	public Vector3d GetVelocity(AnimationDataPointPos nextDataPoint, double parameter)
	{
		// do linear velocity interpolation
		return Vector3d.Slerp(v0, nextDataPoint.v0, parameter);
	}


	///////////////////////////////////////////////////////////////////////////
	// Misc. utility functions:
	///////////////////////////////////////////////////////////////////////////

	
	public static Vector3d ReadVector (BinaryReader binReader)
	{
		Vector3d vector = Vector3d.zero;
		vector.x = binReader.ReadDouble ();
		vector.y = binReader.ReadDouble ();
		vector.z = binReader.ReadDouble ();
		return vector;
	}

}

}
