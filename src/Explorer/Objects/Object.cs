/*
 * Abstract base for scene objects. It supplies no-op virtual hooks for XML parsing and for each
 * per-frame and per-camera update phase, a script-exposed render flag, and a Dispose that logs
 * failures instead of throwing.
 */
using System;

using Common.Xml;

using EcmaScript;

using Explorer.Camera;

namespace Explorer.Objects
{
    public abstract class Object : IDisposable
    {
        /// <summary>
        /// A render flag visible to scripts, which subclasses read during their camera updates.
        /// </summary>
        [ExposedMember]
        public bool doRender = true;

        protected bool disposed = false;

        #region Construction

        protected Object()
        {
        }

        public virtual void Parse(XmlElement rootElem)
        {
        }

        #endregion

        #region Update

        public virtual void Update()
        {
        }

        public virtual void PreCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
        }

        public virtual void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
        }

        public virtual void PostRenderUpdate(Explorer.Camera.Camera explorerCamera)
        {
        }

        public virtual void PostNearRenderUpdate(Explorer.Camera.Camera explorerCamera)
        {
        }

        public virtual void EndOfFrameUpdate(Explorer.Camera.Camera explorerCamera)
        {
        }

        #endregion

        #region ExposedFunctions

        [ExposedFunction]
        public void EnableRender()
        {
            doRender = true;
        }

        [ExposedFunction]
        public void DisableRender()
        {
            doRender = false;
        }

        #endregion

        public bool isDisposed { get { return disposed; } }

        public void Dispose()
        {
            // An exception from a subclass's disposal is logged with the type name, and the id for
            // IIdentifiable objects, instead of being passed to the caller.
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                Console.Log("Failed to dispose of " + ((this is Common.IIdentifiable) ? (this as Common.IIdentifiable).id + ", " : string.Empty) + "a " + GetType().Name + ": " + e.ToString(), false);
            }
        }

        /// <summary>
        /// Only sets the flag. Overrides do their own cleanup and then call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed=true;
            }
        }
    }
}
