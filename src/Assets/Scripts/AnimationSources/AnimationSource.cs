using System;
using Common.Xml;
using Common.Time;
using Explorer.Objects;

namespace Explorer.Animation
{
	/// <summary>
	/// Base for per-object animation drivers. It holds the owning object, an enable flag and a
	/// forced coverage window, and derived classes must supply Update and LateUpdate.
	/// </summary>
	public abstract class AnimationSource : 
		System.IDisposable, 
        IEquatable<AnimationSource>
	{
		protected bool disposed = false;

        //
        // Parent
        //

        protected WeakSystemObject _parent;
        [EcmaScript.ExposedMember]
        public SystemObject parent
        {
            get { return _parent; }
        }


		//
		// Runtime flags and options
		//

        [EcmaScript.ExposedMember]
        public bool isEnabled = true;

        /// <summary>
        /// The defaults of minus and plus 1e+100 leave the window effectively unbounded until Parse
        /// narrows it.
        /// </summary>
        [EcmaScript.ExposedMember]
        public double forcedCoverageStart = -1e+100;
        [EcmaScript.ExposedMember]
        public double forcedCoverageEnd = 1e+100;

        
		public AnimationSource(SystemObject parentBody)
        {
            _parent = (WeakSystemObject)parentBody;
        }

        /// <summary>
        /// Equality is by reference, so two sources with identical settings are never equal.
        /// </summary>
        public bool Equals(AnimationSource target)
        {
            return object.ReferenceEquals(this, target);
        }


		//
		// Readiness properties (return true by default)
		//
		
		[EcmaScript.ExposedMember]
		public virtual bool isReady
		{ 
            get { return true; } 
        }

		[EcmaScript.ExposedMember]
		public virtual bool isValidInTime
		{ 
            get { return true; } 
        }

		[EcmaScript.ExposedMember]
		public virtual bool isActive
		{ 
            // Follows the enable flag unless a derived class narrows it.
            get { return isEnabled; } 
        }


		//
		// Parsing
		//

        public virtual void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                // The UTC attributes are read after the numeric ones, so when both are present the
                // UTC value wins.
                this.forcedCoverageStart = XmlParser.ParseDoubleAttribute("forcedCoverageStart", rootElem, this.forcedCoverageStart);
                this.forcedCoverageEnd = XmlParser.ParseDoubleAttribute("forcedCoverageEnd", rootElem, this.forcedCoverageEnd);
                string utcStartString = XmlParser.ParseStringAttribute("forcedCoverageStartUtc", rootElem, string.Empty);
                if (utcStartString != string.Empty) this.forcedCoverageStart = TimeUtil.UtcToJ2000(utcStartString);
                string utcEndString = XmlParser.ParseStringAttribute("forcedCoverageEndUtc", rootElem, string.Empty);
                if (utcEndString != string.Empty) this.forcedCoverageEnd = TimeUtil.UtcToJ2000(utcEndString);
            }
        }


		//
		// Update
		//

        // The Update function must be implemented by a derived class
		public abstract void Update();
		public abstract void LateUpdate();
        
        // Use this method in special cases where we need an extra
        // update; this method should be overridden
        public virtual void ForcedUpdate()
        {
        }

        // This is a very specific function that enables a "hyperjump" within
        // GotoLocation so that we can start in one place and end in another
        // (through a video). Right now it should only be used within
        // GotoLocation.cs and never somewhere else.
        [EcmaScript.ExposedMember]
        public virtual bool updateEvenWhileSuppressed
        { get { return false; } }


		//
		// IDisposable
		//
		
		public void Dispose()
        {
            // Override this method as well (this calls it)
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Overrides should call this base so the parent reference is dropped. The disposed flag
		/// turns repeated calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)// Normal dispose: not already closed, referenced by client
                {
                    _parent = null;
                }

                disposed = true;
            }
        }
	}
}
