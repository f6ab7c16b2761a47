using UnityEngine;
using System;
using System.IO;
using EcmaScript;

namespace Common.Animation
{
    /// <summary>
    /// Bundles three optional tracks that share one animation time. Any of them may be null, and
    /// GetState substitutes a default for each missing one.
    /// </summary>
    public class AnimationTrack : IDisposable, IDisposeStatus
    {
		[ExposedMember]
        public SpatialTrack spatialTrack;
		[ExposedMember]
	    public OrientationTrack orientationTrack;
		[ExposedMember]
	    public TimeTrack timeTrack;

		private bool disposed = false;

		public AnimationTrack(SpatialTrack spatialTrack, OrientationTrack orientationTrack, TimeTrack timeTrack)
	    {
		    this.spatialTrack = spatialTrack;
		    this.orientationTrack = orientationTrack;
		    this.timeTrack = timeTrack;
	    }

		/// <summary>
		/// Child tracks are written before the element that refers to them, and each child id is
		/// this id plus a fixed suffix. For example, id "a1" gives "a1SpatialTrack",
		/// "a1OrientationTrack" and "a1TimeTrack".
		/// </summary>
		public void WriteToXml(StringWriter writer, int depth, string id)
		{
			string padding = string.Empty.PadLeft(depth, '\t');

			if(spatialTrack != null)
			    spatialTrack.WriteToXml(writer, depth, id + "SpatialTrack");
			if(orientationTrack != null)
			    orientationTrack.WriteToXml(writer, depth, id + "OrientationTrack");
			if(timeTrack != null)
			    timeTrack.WriteToXml(writer, depth, id + "TimeTrack");

			writer.Write(padding);
			writer.Write(string.Format("<animationTrack id=\"{0}\" spatialTrack=\"{0}SpatialTrack\" orientationTrack=\"{0}OrientationTrack\" timeTrack=\"{0}TimeTrack\"/>", id));
			writer.WriteLine();
		}

	    /// <summary>
	    /// Position is evaluated first because the orientation track takes it as its vantage
	    /// position. Without tracks the result is zero position and velocity, identity orientation,
	    /// and the global clock's time.
	    /// </summary>
	    public void GetState(double time, out Vector3d position, out Vector3d velocity, out Quaternion orientation, out double j2000Time)
		{
			if(spatialTrack != null)
			    spatialTrack.GetPositionAndVelocity(time, out position, out velocity);
			else
			{
				position = Vector3d.zero;
				velocity = Vector3d.zero;
			}

			// Relies on the position set above, so keep this after the spatial lookup.
			if(orientationTrack != null)
			    orientationTrack.GetOrientation(time, position, out orientation);
			else
				orientation = Quaternion.identity;

			// Only a null track falls back to the global clock. A time track with no keyframes
			// yields 0 instead.
			if(timeTrack != null)
				timeTrack.GetTime(time, out j2000Time);
			else
				j2000Time = Explorer.TimeManager.Get().time;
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
					if(spatialTrack != null)
						spatialTrack.Dispose();
					if(orientationTrack != null)
						orientationTrack.Dispose();
					if(timeTrack != null)
						timeTrack.Dispose();
				}

				// Note disposing has been done.
				disposed = true;

			}  
		}

		/// <summary>
		/// Stays true once Dispose has run, and a second Dispose does nothing.
		/// </summary>
		public bool isDisposed { get { return disposed; } }
	}
}
