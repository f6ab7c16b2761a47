using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Common.Xml;

using EcmaScript;
using Explorer.Objects;

namespace Common.Animation
{
	/// <summary>
	/// Position and velocity keyframes in ascending time order. Between keys, position follows a
	/// cubic Hermite spline built from the two keys' positions and velocities.
	/// </summary>
	public class SpatialTrack : IDisposable, IDisposeStatus
	{
		private SortedList<double, SpatialKey> _keyFrames;
		public SortedList<double, SpatialKey> keyFrames { get { return _keyFrames; } }

		[ExposedMember]
		public int numOfKeyFrames { get { return _keyFrames.Count; } }
		[ExposedFunction]
		public double GetTimeByIndex(int index)
		{
			if(index >= 0 && index < _keyFrames.Count)
				return _keyFrames.Keys[index];

			return 0;
		}
		[ExposedFunction]
		public SpatialKey GetKeyByIndex(int index)
		{
			if (index >= 0 && index < _keyFrames.Count)
				return _keyFrames.Values[index];

			return null;
		}
		[ExposedMember]
		public double startTime { get { if (_keyFrames.Count == 0) return 0; return _keyFrames.Keys[0]; } }
		[ExposedMember]
		public double endTime { get { if (_keyFrames.Count == 0) return 0; return _keyFrames.Keys[_keyFrames.Count - 1]; } }

		private SpatialTrackVisualization visualization;

		private bool disposed = false;

		public SpatialTrack(bool visualize)
		{
			_keyFrames = new SortedList<double, SpatialKey>();

			if (visualize)
			{
				visualization = new SpatialTrackVisualization(this);
				visualization.quality = 4;
			}
		}

		// This is not so pretty - no, ok, it is pretty ugly. We have the buy the ditionary approach
		// for creating splines though so we have to reuse objects and such for the sake of performance
		private static CubicHermiteSpline spline = null;
	    /// <summary>
	    /// Key velocities are per time unit, while the spline's tangents span the whole segment, so
	    /// they are scaled by the segment duration. Example: velocity (2,0,0) over a 5-unit segment
	    /// gives tangent (10,0,0).
	    /// </summary>
	    private static void SetupSpline(Vector3d p0, Vector3d v0, Vector3d p1, Vector3d v1, double timeInterval)
        {
            // Created once and shared by all tracks. Every call overwrites all four fields, so
            // nothing carries over between segments, but calls must not overlap.
            if (spline == null)
                spline = new CubicHermiteSpline();

            spline.pointA = p0;
            spline.pointB = p1;
            spline.tangentA = v0 * timeInterval;
            spline.tangentB = v1 * timeInterval;
        }
		
		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the
		// runtime from inside the finalizer and you should not reference other
		// objects. Only unmanaged resources can be disposed.
		protected void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if(disposing)
				{
					// Dispose managed resources.
					_keyFrames = null;
				}

				if (visualization != null)
					visualization.Dispose();

				// Note disposing has been done.
				disposed = true;

			}  
		}

		public bool isDisposed { get { return disposed; } }

		public static SpatialTrack Parse(XmlElement rootElem)
		{
			// Visualize flag is for debug purposes
			bool visualize = XmlParser.ParseBoolAttribute("visualize", rootElem, false);
			// Missing position or velocity elements become zero keys, so every parsed SpatialKey
			// has both.
			SpatialTrack spatialTrack = new SpatialTrack(visualize);

			if (rootElem["keyFrame"] != null)
			{
				double accumulatedTime = 0;

				foreach (XmlElement keyElem in rootElem["keyFrame"])
				{
					// A keyFrame with neither time attribute reuses the previous time and replaces
					// that key, as in OrientationTrack.Parse.
					double time = accumulatedTime;
					if (keyElem.HasAttr("time"))
						time = XmlParser.ParseDoubleAttribute("time", keyElem, 0);
					else if (keyElem.HasAttr("timeAfterLastFrame"))
					{
						double timeDiff = XmlParser.ParseDoubleAttribute("timeAfterLastFrame", keyElem, 0);
						time = accumulatedTime + timeDiff;
					}

					accumulatedTime = time;

					PositionKey positionKey;
					if (keyElem.HasElem("position"))
						positionKey = PositionKey.Parse(keyElem.GetFirstElem("position"));
					else
						positionKey = new PositionKey();

					VelocityKey velocityKey;
					if (keyElem.HasElem("velocity"))
						velocityKey = VelocityKey.Parse(keyElem.GetFirstElem("velocity"));
					else
						velocityKey = new VelocityKey();

					SpatialKey key = new SpatialKey(positionKey, velocityKey);
					spatialTrack.AddKeyFrame(time, key);
				}
			}

			return spatialTrack;
		}

		public void WriteToXml(StringWriter writer, int depth, string id)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			writer.Write(padding);
			writer.Write(string.Format("<spatialTrack id=\"{0}\">", id));
			writer.WriteLine();

			for (int i = 0; i < numOfKeyFrames; ++i)
			{
				double keyTime = _keyFrames.Keys[i];
				SpatialKey key = _keyFrames.Values[i];

				writer.Write(padding + "\t");
				writer.Write("<keyFrame time=\"" + keyTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\">");
				writer.WriteLine();

				if (key != null)
					key.WriteToXml(writer, depth + 2);

				writer.Write(padding + "\t");
				writer.Write("</keyFrame>");
				writer.WriteLine();
			}

			writer.Write(padding);
			writer.Write("</spatialTrack>");
			writer.WriteLine();
		}

		[ExposedFunction]
		public void AddKeyFrame(double time, SpatialKey spatialKey)
		{
		    // Replaces any key at the same time, because SortedList.Add throws on duplicates.
		    if (_keyFrames.ContainsKey(time))
		        _keyFrames.Remove(time);
		
		    _keyFrames.Add(time, spatialKey);
		}

		[ExposedFunction]
		public void AddKeyFrame(double time, PositionKey positionKey, VelocityKey velocityKey)
		{
		    if (_keyFrames.ContainsKey(time))
		        _keyFrames.Remove(time);
		
		    _keyFrames.Add(time, new SpatialKey(positionKey, velocityKey));
		}

		/// <summary>
		/// Outside the key range, returns the first or last key's position and velocity. Inside,
		/// evaluates the Hermite segment that contains time.
		/// </summary>
		public void GetPositionAndVelocity(double time, out Vector3d position, out Vector3d velocity)
		{
			// Check for trivial case
			if (_keyFrames.Count == 0)
			{
				position = Vector3d.zero;
				velocity = Vector3d.zero;
				return;
			}

			// Check if the current t is at our start
			if (time <= startTime)
			{
				position = _keyFrames.Values[0].positionKey.GetPosition(this, 0);
				velocity = _keyFrames.Values[0].velocityKey.GetVelocity(this, 0);
				return;
			}

			// Check if the current t is at our end
			if (time >= endTime)
			{
				int lastIndex = _keyFrames.Count-1;
				position = _keyFrames.Values[lastIndex].positionKey.GetPosition(this, lastIndex);
				velocity = _keyFrames.Values[lastIndex].velocityKey.GetVelocity(this, lastIndex);
				return;
			}

			// Ok, lets start looking for our segment
			for (int i = 0; i < _keyFrames.Count - 1; i++)
			{
				double prevTime = _keyFrames.Keys[i];
				double nextTime = _keyFrames.Keys[i+1];

				if (time < nextTime)
				{
					// Our time is at least in this segment!

					SpatialKey prevKey = _keyFrames.Values[i];
					SpatialKey nextKey = _keyFrames.Values[i+1];

					Vector3d prevPos = prevKey.positionKey.GetPosition(this, i);
					Vector3d nextPos = nextKey.positionKey.GetPosition(this, i + 1);

					Vector3d prevVelo = prevKey.velocityKey.GetVelocity(this, i);
					Vector3d nextVelo = nextKey.velocityKey.GetVelocity(this, i + 1);

                    // Setup the spline (This is a bit ugly but it really has to be like this since it is all about performance)
                    SetupSpline(prevPos, prevVelo, nextPos, nextVelo, nextTime - prevTime);

				    // Example: keys at 10 and 14 with time 11 give 0.25.
				    double lerpValue = (time - prevTime) / (nextTime - prevTime);
                    if(lerpValue < 0 || lerpValue > 1)
                        throw new Exception("Spline parameter outside normalized interval. Tell Rowan!");

                    // Interpolate to get position (spatial of derivative)
                    position = spline.Interpolate(lerpValue);
                    velocity = spline.InterpolateVelocity(lerpValue);
					return;
				}
			}

			// Reached only when no segment matched, for example with a NaN time.
			position = Vector3d.zero;
			velocity = Vector3d.zero;
		}
	}
}
