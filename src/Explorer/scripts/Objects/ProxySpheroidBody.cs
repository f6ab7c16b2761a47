/*
 * Stands in for a spheroid body without drawing anything itself. Every query, dataset call and
 * update is forwarded to a ProxySpheroidBodyTarget borrowed from the shared pool, and neutral
 * values (false, zero, null) come back while none is assigned. A target is requested in
 * PostCameraUpdate when the parent is visible to that camera, and handed back to the pool on Hide
 * or Dispose. When assigned, the target links back through Assign and reads this body's cube maps,
 * radii, ellipsoid and download flag.
 */
using System;
using UnityEngine;
using EcmaScript;
using Common.Xml;
using Explorer.Camera;
using CubeSphere;

namespace Explorer.Objects
{
	public class ProxySpheroidBody : BaseSpheroidBody
	{
		/// <summary>
		/// Held weakly, so a disposed target reads as null and the body falls back to its defaults.
		/// </summary>
		private WeakComponent _target;
		protected CubeMap _defaultCubeMap;
		protected CubeMap _activeCubeMap;

		/// <summary>
		/// Copied to the target when the target is assigned.
		/// </summary>
		public bool downloadImmediately = false;
		/// <summary>
		/// True only when the cube map was built for this body rather than taken from the shared
		/// library; only then does Dispose dispose it.
		/// </summary>
		protected bool ownsCubeMap = true;

		public ProxySpheroidBody (SystemObject parent, string id, CubeMap cubeMap, bool ownsCubeMap = true) : base(parent, id)
		{
			P.C.Start("Map storage");
			this.ownsCubeMap = ownsCubeMap;
			_defaultCubeMap = cubeMap;
			_activeCubeMap = _defaultCubeMap;
			P.C.End();
		}

		public override string TypeName()
		{
			return "ProxySphereoidBody";
		}
		
		[ExposedMember]
		public ProxySpheroidBodyTarget target
		{
			get { return (ProxySpheroidBodyTarget)(Component)_target; }
		}

		[ExposedMember]
		public override int segments
		{
			get { return target != null ? target.segments : 0; }
		}
		#region Dataset
		[ExposedMember]
		public override bool isVisible
		{
			get { return target != null ? target.isVisible : false; }
		}

		[ExposedMember]
		public override CubeMap defaultCubeMap
		{
			get { return _defaultCubeMap; }
		}
		
		[ExposedMember]
		public override CubeMap activeCubeMap
		{
			get { return _activeCubeMap; }
		}

		[ExposedMember]
		public override bool mouseOverLastFrame
		{
			get{ return target != null ? target.mouseOverLastFrame : false; }
		}
		
		[ExposedFunction]
		public override bool GetMouseOverLastFrameForCamera(Camera.Camera explorerCamera)
		{
			return target != null ? target.GetMouseOverLastFrameForCamera(explorerCamera) : false;
		}

		[ExposedMember]
		public override Vector3d localMouseOverPosition
		{
			get{ return target != null ? target.localMouseOverPosition : Vector3d.zero; }
		}
		
		[ExposedFunction]
		public override Vector3d GetLocalMouseOverPositionForCamera(Camera.Camera explorerCamera)
		{
			return target != null ? target.GetLocalMouseOverPositionForCamera(explorerCamera) : Vector3d.zero;
		}

		[ExposedMember]
		public override double mouseOverLatitude
		{
			get{ return target != null ? target.mouseOverLatitude : 0; }
		}

		[ExposedFunction]
		public override double GetMouseOverLatitudeForCamera(Camera.Camera explorerCamera)
		{
			return target != null ? target.GetMouseOverLatitudeForCamera(explorerCamera) : 0;
		}

		[ExposedMember]
		public override double mouseOverLongitude
		{
			get{ return target != null ? target.mouseOverLongitude : 0; }
		}

		[ExposedFunction]
		public override double GetMouseOverLongitudeForCamera(Camera.Camera explorerCamera)
		{
			return target != null ? target.GetMouseOverLongitudeForCamera(explorerCamera) : 0;
		}
		#endregion
		#region Dataset
		[ExposedMember]
		public override bool isDownloadDone
		{
			get { return target != null ? target.isDownloadDone : false; }
		}
		
		[ExposedMember]
		public override float downloadProgress
		{
			get { return target != null ? target.downloadProgress : 0f; }
		}
		
		[ExposedMember]
		public override Explorer.Document.Content.Dataset dataset
		{
			get { return target != null ? target.dataset : null; }
		}
		
		[ExposedFunction]
		public override void ActivateDataset(Explorer.Document.Content.Dataset newDataset)
		{
			if (target != null)
			{
				target.ActivateDataset(newDataset);
			}
		}
		
		[ExposedFunction]
		public override void RemoveDataset()
		{
			if (target != null)
			{
				target.RemoveDataset();
			}
		}

		public override CubeSphere.GameObjectSet objectSet
		{
			get { return target != null ? target.objectSet : null; }
		}
		#endregion
		public override GameObject rootGameObject
		{
			get { return target != null ? target.rootGameObject : null; }
		}

		#region Parse
		/// <summary>
		/// A cubemap attribute selects a shared library map. Otherwise the map is parsed from the
		/// element or made from the default shader definition, with texture downloads turned off.
		/// No body is made without a parent or when the map ends up null.
		/// </summary>
		public static ProxySpheroidBody Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// base attributes
			P.C.Start("Base attributes");
			string id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			bool downloadImmediately = XmlParser.ParseBoolAttribute("downloadImmediately", rootElem, false);
			string cubemapName = XmlParser.ParseStringAttribute("cubemap", rootElem, String.Empty);

			CubeSphere.CubeMap cubeMap;
			if (string.IsNullOrEmpty(cubemapName))
			{
				P.C.Next("Default map");
				cubeMap = CubeSphere.CubeMap.Parse(rootElem);
				if (cubeMap == null)
				{
					// Use the default shader
					cubeMap = new CubeMap(ShaderDefinition.defaultDefinition);
				}
				cubeMap.doDownloadTextures = false;
			} else
			{
				P.C.Next("Parsed map");
				cubeMap = Explorer.Application.Get().cubemapLibrary[cubemapName];
			}

			if (parentSystemObject != null && cubeMap != null)
			{
				P.C.Next("Create");
				// Ownership follows the map's source: an empty cubemap name means the map was
				// built here.
				ProxySpheroidBody obj = new ProxySpheroidBody(parentSystemObject, id, cubeMap, string.IsNullOrEmpty(cubemapName));
				obj.Parse(rootElem);
				obj.downloadImmediately = downloadImmediately;
				P.C.End();
				return obj;
			}
			P.C.End();
			return null;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Each attribute falls back to the current value. The polar radius is written to
				// the field directly, while the equatorial radius goes through its property.
				_polarRadius = XmlParser.ParseFloatAttribute("polarRadius", rootElem, polarRadius);

				equatorialRadius = XmlParser.ParseFloatAttribute("equatorialRadius", rootElem, equatorialRadius);

				isSurfaceInteractable = XmlParser.ParseBoolAttribute("isSurfaceInteractable", rootElem, isSurfaceInteractable);
				
				base.Parse(rootElem);
			}
		}
		#endregion
		#region Construction and Destruction
		protected override void Dispose (bool disposing)
		{
			// Runs only on an explicit dispose. The target goes back to the pool first, so it
			// stops reading this body's maps, and then an owned default map is disposed.
			if (!disposed && disposing)
			{
				if (target != null)
				{
					ProxySpheroidBodyManager.Get().Unassign(target);
				}

				if (_defaultCubeMap != null && ownsCubeMap)
				{
					_defaultCubeMap.Dispose();
				}
				_defaultCubeMap = null;
				_activeCubeMap = null;
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Visibility
		/// <summary>
		/// Hiding hands the target back to the pool rather than disabling renderers; a later
		/// PostCameraUpdate can claim one again.
		/// </summary>
		public override void Hide()
		{
			if (target != null)
			{
				ProxySpheroidBodyManager.Get().Unassign(target);
			}
		}

		/// <summary>
		/// Calls _Show because the target's own Show does nothing.
		/// </summary>
		public override void Show()
		{
			if (target != null)
			{
				target._Show();
			}
		}
		#endregion
		#region Update
		public override void Update()
		{
			if (target != null)
			{
				target.Update();
			}
		}

		/// <summary>
		/// With a target, forwards the camera update. Without one, it asks the pool for a target
		/// once the parent is visible for this camera; the pool throws when no target is free or
		/// reclaimable.
		/// </summary>
		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			if (target != null)
			{
				target.PostCameraUpdate(explorerCamera);
			} else if (parent.isVisible[explorerCamera])
			{
				ProxySpheroidBodyManager.Get().AssignProxy(this);
			}
		}

		public override void ManualCameraPick(Camera.Camera explorerCamera, Vector3 normalizedPickPosition)
		{
			if (target != null)
			{
				target.ManualCameraPick(explorerCamera, normalizedPickPosition);
			}
		}
		#endregion
		/// <summary>
		/// Called from the target's Assign; only a weak reference is kept.
		/// </summary>
		public void Assign(ProxySpheroidBodyTarget proxy)
		{
			_target = (WeakComponent)(Component)proxy;
		}
		/// <summary>
		/// Called from the target's Unassign and does not tell the target, so releasing both sides
		/// goes through the manager or the target.
		/// </summary>
		public void Unassign()
		{
			_target = null;
		}
	}
}
