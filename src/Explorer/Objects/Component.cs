/*
 * Base for parts attached to a SystemObject. The constructor requires a parent, keeps it through a
 * WeakSystemObject, assigns an id and registers the component with the parent; Dispose with
 * disposing true unregisters it. Each Trapped method wraps one update hook in a try/catch; the
 * first exception from any of them is logged and sets one shared flag, after which every hook is
 * skipped. Hide and Show keep a visibility flag that subclasses may replace.
 */
using System;
using UnityEngine;

using Common;
using Common.Xml;

using EcmaScript;

namespace Explorer.Objects
{
	public abstract class Component : Object, IIdentifiable, IHasWeakReference, IEquatable<Component>
	{
		public abstract string TypeName();

		private WeakSystemObject _parent;
		private string _id = string.Empty;

		[ExposedMember] public bool isActive = true;

		private bool _isVisible = true;
		private bool _hasException = false;
		
		public Component(SystemObject parent, string id)
		{
			if (parent == null)
			{
				throw new System.Exception("Tried to construct a SystemObjectComponent on a null parent.");
			}
			_parent = parent;
			// Only the empty string is replaced, by the hash code as text; a null id is kept as it
			// is.
			if (id == string.Empty)
			{
				_id = GetHashCode().ToString();
			}
			else
			{
				_id = id;
			}
			// Registration happens here, before any subclass constructor body runs, so the parent
			// holds the component before its subclass fields are set up.
			this.parent.AddComponent(this);
		}
		
		public object GetWeakReference() { return this; }
		
		public string id { get { return _id; } }
		
		[ExposedMember]
		public virtual SystemObject parent { get { return _parent; } }
		
		[ExposedMember]
		public virtual bool isVisible { get { return _isVisible; } }

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				isActive = XmlParser.ParseBoolAttribute("isActive", rootElem, isActive);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (parent != null)
					{
						// The parent getter reads _parent, so the component must be removed from
						// the parent before _parent is cleared.
						parent.RemoveComponent(this);
					}
					_parent = null;
				}
			}
			base.Dispose(disposing);
		}

		public void TrappedUpdate()
		{
			try
			{
				if(!_hasException)
				{
					Update();
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				// This flag is shared by all the Trapped methods and is never cleared, so one
				// failure in any hook disables every hook of this component.
				_hasException = true;
			}
		}

		public void TrappedPreCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			try
			{
				if(!_hasException)
				{
					PreCameraUpdate(explorerCamera);
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				_hasException = true;
			}
		}

		public void TrappedPostCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			try
			{
				if(!_hasException)
				{
					PostCameraUpdate(explorerCamera);
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				_hasException = true;
			}
		}

		public void TrappedPostRenderUpdate(Explorer.Camera.Camera explorerCamera)
		{
			try
			{
				if(!_hasException)
				{
					PostRenderUpdate(explorerCamera);
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				_hasException = true;
			}
		}

		public void TrappedPostNearRenderUpdate(Explorer.Camera.Camera explorerCamera)
		{
			try
			{
				if(!_hasException)
				{
					PostNearRenderUpdate(explorerCamera);
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				_hasException = true;
			}
		}
	
		public void TrappedEndOfFrameUpdate(Explorer.Camera.Camera explorerCamera)
		{
			try
			{
				if(!_hasException)
				{
					EndOfFrameUpdate(explorerCamera);
				}
			}
			catch(Exception exception)
			{
				Console.Get().Write("Failed to update " + this.GetType().Name + " component " + id + " in " + parent.id + ", deactivating it: " + exception.ToString(), false);
				_hasException = true;
			}
		}
		
		/// <summary>
		/// Forces a component to hide whenever active or not.
		/// Should not be overridden for most things.
		/// </summary>
		public virtual void ForceHide()
		{
			Hide();
		}
		
		/// <summary>
		/// Tells components to hide themselves if they can when called.
		/// </summary>
		public virtual void Hide()
		{
			_isVisible = false;
		}

		/// <summary>
		/// Tells components to show themselves when possible.
		/// </summary>
		public virtual void Show()
		{
			_isVisible = true;
		}
		
		public bool Equals(Component target)
		{
			return this == target;
		}
	}
} // end Explorer.Objects namespace
