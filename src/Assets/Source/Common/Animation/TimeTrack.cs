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
	/// Maps animation time to j2000 time by linear interpolation between keyframes, clamped at both
	/// ends.
	/// </summary>
	public class TimeTrack : IDisposable, IDisposeStatus
	{
		private SortedList<double, TimeKey> _keyFrames;
		public SortedList<double, TimeKey> keyFrames { get { return _keyFrames; } }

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
		public TimeKey GetKeyByIndex(int index)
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

		public TimeTrack()
		{
			_keyFrames = new SortedList<double, TimeKey>();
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

		public static TimeTrack Parse(XmlElement rootElem)
		{
			TimeTrack timeTrack = new TimeTrack();

			if (rootElem["keyFrame"] != null)
			{
				double accumulatedTime = 0;

				foreach (XmlElement keyElem in rootElem["keyFrame"])
				{
					double time = accumulatedTime;
					// The keyFrame "time" attribute is animation time, while the child "time"
					// element holds the j2000 value.
					if (keyElem.HasAttr("time"))
						time = XmlParser.ParseDoubleAttribute("time", keyElem, 0);
					else if (keyElem.HasAttr("timeAfterLastFrame"))
					{
						double timeDiff = XmlParser.ParseDoubleAttribute("timeAfterLastFrame", keyElem, 0);
						time = accumulatedTime + timeDiff;
					}

					accumulatedTime = time;

					TimeKey timeKey= null;
					// A keyFrame without a time element maps to j2000 value 0.
					if (keyElem.HasElem("time"))
						timeKey = TimeKey.Parse(keyElem.GetFirstElem("time"));
					else
						timeKey = new TimeKey();

					timeTrack.AddKeyFrame(time, timeKey);
				}
			}

			return timeTrack;
		}

		public void WriteToXml(StringWriter writer, int depth, string id)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			writer.Write(padding);
			writer.Write(string.Format("<timeTrack id=\"{0}\">", id));
			writer.WriteLine();

			for (int i = 0; i < numOfKeyFrames; ++i)
			{
				double keyTime = _keyFrames.Keys[i];
				TimeKey key = _keyFrames.Values[i];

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
			writer.Write("</timeTrack>");
			writer.WriteLine();
		}

		[ExposedFunction]
		public void AddKeyFrame(double time, TimeKey timeKey)
		{
		    // Replaces any key at the same time, because SortedList.Add throws on duplicates.
		    if (_keyFrames.ContainsKey(time))
		        _keyFrames.Remove(time);
		
		    _keyFrames.Add(time, timeKey);
		}

		public void GetTime(double time, out double j2000Time)
		{
			// Check for trivial case - no keyframes
			if (_keyFrames.Count == 0)
			{
				// An empty track yields 0, not the global clock. AnimationTrack uses the clock
				// only when there is no time track.
				j2000Time = 0;
				return;
			}

			// Check if the current time is at our start - return start time
			if (time <= startTime)
			{
				j2000Time = _keyFrames.Values[0].GetTime(this, 0);
				return;
			}

			// Check if the current time is at our end - return end time
			if (time >= endTime)
			{
				int lastIndex = _keyFrames.Count-1;
				j2000Time = _keyFrames.Values[lastIndex].GetTime(this, lastIndex);
				return;
			}

			// Ok, lets start looking for our segment
			for (int i = 0; i < _keyFrames.Count - 1; i++)
			{
				double prevKeyTime = _keyFrames.Keys[i];
				double nextKeyTime = _keyFrames.Keys[i+1];

				// Our time have to be from the earlier time up to the later time
				if (time < nextKeyTime)
				{
					// Our time is at least in this segment!

					TimeKey prevKey = _keyFrames.Values[i];
					TimeKey nextKey = _keyFrames.Values[i+1];

					double prevJ2000Time = prevKey.GetTime(this, i);
					double nextJ2000Time = nextKey.GetTime(this, i + 1);

				    // Plain linear interpolation with no easing. Example: keys 0→100 and 10→200
				    // with time 2.5 give 0.25 and 125.
				    double lerpValue = (time - prevKeyTime) / (nextKeyTime - prevKeyTime);
                    if(lerpValue < 0 || lerpValue > 1)
                        throw new Exception("Spline parameter outside normalized interval. Tell Rowan!");
                    
					j2000Time = DoubleUtil.Lerp(prevJ2000Time, nextJ2000Time, lerpValue);
					return;
				}
			}

			// Reached only when no segment matched, for example with a NaN time.
			j2000Time = 0;
		}
	}
}
