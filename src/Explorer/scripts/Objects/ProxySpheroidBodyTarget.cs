/*
 * Draws a spheroid for whichever ProxySpheroidBody it is assigned to, and is moved under that
 * body's parent on assignment. While assigned, it reports the proxy's parent as its own and
 * follows the proxy's active cube map each frame. While free, it keeps its renderers off and skips
 * camera updates. Assign and Unassign keep both sides linked, and the manager registers and
 * removes each target.
 */
using System;
using UnityEngine;
using EcmaScript;
using Common.Xml;
using Explorer.Camera;
using CubeSphere;

namespace Explorer.Objects
{
	public class ProxySpheroidBodyTarget : SpheroidBody
	{
		private WeakComponent _proxy;

		/// <summary>
		/// Made without a cube map; the maps come from the proxy in Assign.
		/// </summary>
		public ProxySpheroidBodyTarget (SystemObject parent, string id, int segments) : base(parent, id, segments, null, false)
		{
		}

		public override string TypeName()
		{
			return "ProxySphereoidBodyTarget";
		}
		
		#region Attributes
		
		[ExposedMember]
		public ProxySpheroidBody proxy
		{
			get { return (ProxySpheroidBody)(Component)_proxy; }
		}

		// The parent of the ProxySphereoidBody is the parent
		// of the physical parent.  Unnatural, this helps the
		// authoring simulate that this object is in one
		// reference frame, while it will quickly skip
		// around inside many frames.
		[ExposedMember]
		public override SystemObject parent
		{
			get { return proxy != null ? proxy.parent : base.parent; }
		}
		
        #endregion

		#region Parse
		public static ProxySpheroidBodyTarget Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// base attributes
			P.C.Start("Base attributes");
			string id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);

			// Defaults to 32 segments; zero or a negative value yields no object.
			int segments = XmlParser.ParseIntAttribute("segments", rootElem, 32);

			if (parentSystemObject != null && segments > 0)
			{
				P.C.Next("Create");
				ProxySpheroidBodyTarget obj = new ProxySpheroidBodyTarget(parentSystemObject, id, segments);
				if (obj != null) {
					obj.Parse(rootElem);
					// Add this to the Pool
					ProxySpheroidBodyManager.Get().AddProxy(obj);
				}
				P.C.End();
				return obj;
			}
			P.C.End();
			return null;
		}
		#endregion
		#region Construction and Destruction
		protected override void Dispose (bool disposing)
		{
			if (!disposed && disposing)
			{
				if (proxy != null)
				{
					ProxySpheroidBodyManager.Get().Unassign(this);
				}

				// Remove this from the pool
				ProxySpheroidBodyManager.Get().RemoveProxy(this);
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Visibility
		/// <summary>
		/// Left empty so generic hide and show calls leave the renderers alone; only _Hide and
		/// _Show, driven by assignment, switch them.
		/// </summary>
		public override void Hide()
		{
		}

		public override void Show()
		{
		}

		public void _Hide()
		{
			_objectSet.areRenderersEnabled = false;
		}

		public void _Show()
		{
			_objectSet.areRenderersEnabled = true;
		}
		#endregion
		#region Update
		public override void Update()
		{
			if (proxy == null)
			{
				_Hide();
				return;
			}

			// Refreshed each frame so a map switched on the proxy shows here. The default map is
			// used while the proxy has no active one.
			_activeCubeMap = (WeakCubeMap)(proxy.activeCubeMap ?? proxy.defaultCubeMap);

			base.Update();
		}

		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			if (proxy == null)
			{
				return;
			}
			base.PostCameraUpdate(explorerCamera);
		}
		#endregion
		#region Assign and Unassign
		public void Assign(ProxySpheroidBody target)
		{
			// The root moves under the proxy's parent, takes its rotation and sits at its origin.
			Transform rootTransform = _objectSet.rootGameObject.transform;

			rootTransform.transform.parent = target.parent.transform;
			rootTransform.transform.rotation = target.parent.transform.rotation;
			rootTransform.transform.localPosition = Vector3.zero;

			_referenceEllipsoid = target.referenceEllipsoid;
			this.isSurfaceInteractable = target.isSurfaceInteractable;
			_defaultCubeMap = target.defaultCubeMap;
			_activeCubeMap = (WeakCubeMap)(target.activeCubeMap ?? target.defaultCubeMap);
			// Resetting the mouse-over state stops values from a previous proxy carrying over to
			// this one.
			_mouseOverLastFrame.Reset(false);
			_localMouseOverPosition.Reset(Vector3d.zero);
			_mouseOverLatitude.Reset(0d);
			_mouseOverLongitude.Reset(0d);
			downloadImmediately = target.downloadImmediately;


			_proxy = (WeakComponent)(Component)target;

			RemoveDataset();


			_polarRadius = target.polarRadius;
			equatorialRadius = target.equatorialRadius;

			// Links the proxy back to this target, then turns the renderers on.
			target.Assign(this);
			_Show();
		}
		public void Unassign()
		{
			// Annoying, destroy our dataset because it'll stop downloading.
			RemoveDataset();

			if (proxy == null)
			{
				return;
			}
			proxy.Unassign();
			_proxy = null;
			
			_referenceEllipsoid = null;
			_defaultCubeMap = null;
			_activeCubeMap = null;

			Transform rootTransform = _objectSet.rootGameObject.transform;
			// Free targets are parked under the object with id "__proxyObject__". Their renderers
			// stay on until the next Update finds no proxy and hides them.
			rootTransform.transform.parent = Explorer.Application.Get().GetObjectById("__proxyObject__").transform;
		}
		#endregion
	}
}
