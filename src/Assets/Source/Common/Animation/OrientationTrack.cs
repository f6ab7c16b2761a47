using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Common.Xml;

using EcmaScript;

namespace Common.Animation
{
	/// <summary>
	/// Orientation keyframes kept in ascending time order by SortedList. The segment search in
	/// GetOrientation depends on that order.
	/// </summary>
	public class OrientationTrack : IDisposable, IDisposeStatus
	{
		private SortedList<double, OrientationKey> _keyFrames;
		public SortedList<double, OrientationKey> keyFrames { get { return _keyFrames; } }

		[ExposedMember]
		public int numOfKeyFrames { get { return _keyFrames.Count; } }
		[ExposedFunction]
		public double GetTimeByIndex(int index)
		{
			// An out-of-range index returns 0, which cannot be told apart from a real key at time
			// 0.
			if(index >= 0 && index < _keyFrames.Count)
				return _keyFrames.Keys[index];

			return 0;
		}
		[ExposedFunction]
		public OrientationKey GetKeyByIndex(int index)
		{
			if (index >= 0 && index < _keyFrames.Count)
				return _keyFrames.Values[index];

			return null;
		}
		[ExposedMember]
		public double startTime { get { if (_keyFrames.Count == 0) return 0; return _keyFrames.Keys[0]; } }
		[ExposedMember]
		public double endTime { get { if (_keyFrames.Count == 0) return 0; return _keyFrames.Keys[_keyFrames.Count - 1]; } }

		private bool disposed = false;

		public OrientationTrack()
		{
			_keyFrames = new SortedList<double, OrientationKey>();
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

				// Note disposing has been done.
				disposed = true;

			}  
		}

		public bool isDisposed { get { return disposed; } }

		public static OrientationTrack Parse(XmlElement rootElem)
		{
			OrientationTrack orientationTrack = new OrientationTrack();

			if (rootElem["keyFrame"] != null)
			{
				double accumulatedTime = 0;

				foreach (XmlElement keyElem in rootElem["keyFrame"])
				{
					// A keyFrame with neither attribute reuses the previous time, so AddKeyFrame
					// replaces that earlier key. Example: time="2", then timeAfterLastFrame="3"
					// gives 5, and a third bare frame replaces the key at 5.
					double time = accumulatedTime;
					if (keyElem.HasAttr("time"))
						time = XmlParser.ParseDoubleAttribute("time", keyElem, 0);
					else if (keyElem.HasAttr("timeAfterLastFrame"))
					{
						double timeDiff = XmlParser.ParseDoubleAttribute("timeAfterLastFrame", keyElem, 0);
						time = accumulatedTime + timeDiff;
					}

					accumulatedTime = time;

					// A keyFrame without an orientation element gets an identity key.
					OrientationKey orientationKey = null;
					if (keyElem.HasElem("orientation"))
						orientationKey = OrientationKey.Parse(keyElem.GetFirstElem("orientation"));
					else
						orientationKey = new OrientationKey();

					orientationTrack.AddKeyFrame(time, orientationKey);
				}
			}

			return orientationTrack;
		}

		/// <summary>
		/// Only absolute times are written, so relative timeAfterLastFrame input comes back out
		/// resolved.
		/// </summary>
		public void WriteToXml(StringWriter writer, int depth, string id)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			writer.Write(padding);
			writer.Write(string.Format("<orientationTrack id=\"{0}\">", id));
			writer.WriteLine();

			for (int i = 0; i < numOfKeyFrames; ++i)
			{
				double keyTime = _keyFrames.Keys[i];
				OrientationKey key = _keyFrames.Values[i];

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
			writer.Write("</orientationTrack>");
			writer.WriteLine();
		}

		[ExposedFunction]
		public void AddKeyFrame(double time, OrientationKey orientationKey)
		{
		    // SortedList.Add throws on a duplicate key, so an existing key at the same time is
		    // removed first and the new one replaces it.
		    if (_keyFrames.ContainsKey(time))
		        _keyFrames.Remove(time);
		
		    _keyFrames.Add(time, orientationKey);
		}

		/// <summary>
		/// Times outside the key range clamp to the first or last key. Times between keys slerp
		/// from key i to key i+1 with an eased parameter.
		/// </summary>
		public void GetOrientation(double time, Vector3d vantagePosition, out Quaternion orientation)
		{
			// Check for trivial case
			if (_keyFrames.Count == 0)
			{
				orientation = Quaternion.identity;
				return;
			}

			// Check if the current t is at start
			if (time <= startTime)
			{
				orientation = _keyFrames.Values[0].GetOrientation(vantagePosition, this, 0);
				return;
			}

			// Check if the current t is at end
			if (time >= endTime)
			{
				int lastIndex = _keyFrames.Count - 1;
				orientation = _keyFrames.Values[lastIndex].GetOrientation(vantagePosition, this, lastIndex);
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

					OrientationKey prevKey = _keyFrames.Values[i];
					OrientationKey nextKey = _keyFrames.Values[i+1];

					Quaternion prevOrientation = prevKey.GetOrientation(vantagePosition, this, i);
					Quaternion nextOrientation = nextKey.GetOrientation(vantagePosition, this, i+1);

					// Example: keys at 2 and 6 with time 3 give 0.25.
					float parameter = (float)((time - prevTime) / (nextTime - prevTime));
					
                    // The search guarantees 0 <= parameter < 1 in exact arithmetic. This check
                    // throws if that fails.
                    if(parameter < 0 || parameter > 1)
                        throw new Exception("Spline parameter outside normalized interval. Tell Rowan!");
                    
                    // Slerp receives the eased value, not the linear ratio.
                    parameter = FloatUtil.Ease(parameter);

					orientation = Quaternion.Slerp(prevOrientation, nextOrientation, parameter);

					return;
				}
			}

			// Reached only when no segment matched, for example with a NaN time.
			orientation = Quaternion.identity;
		}
	}
}
