using UnityEngine;

using Common.Geometry;
using Common.Xml;
using CubeSphere;
using EcmaScript;

namespace Explorer.Objects
{
	// What the spheroid bodies share: the shape, an ellipsoid of equatorialRadius and polarRadius (km) about the
	// parent's y axis, drawn as a unit cube sphere scaled by _localScale under the parent's transform (which is scaled
	// by objectRadius); the ray hits on that surface; and the members each kind of body gives.
	public abstract class BaseSpheroidBody : Component, IRaycastable
	{
		protected ReferenceEllipsoid _referenceEllipsoid;
		protected float _polarRadius;
		private float _equatorialRadius;
		protected Vector3 _localScale = Vector3.one;
		private Ellipsoid surface = new Ellipsoid();

		[ExposedMember]
		public bool isSurfaceInteractable = true;

		public BaseSpheroidBody(SystemObject parent, string id)
			: base(parent, id)
		{
			_polarRadius = parent.objectRadius;
			_equatorialRadius = parent.objectRadius;
			_referenceEllipsoid = new ReferenceEllipsoid(_equatorialRadius, _polarRadius);
		}

		[ExposedMember]
		public ReferenceEllipsoid referenceEllipsoid
		{
			get { return _referenceEllipsoid; }
		}

		[ExposedMember]
		public float polarRadius
		{
			get { return _polarRadius; }
		}

		// Setting it takes _polarRadius too, into the reference ellipsoid and the scale.
		[ExposedMember]
		public float equatorialRadius
		{
			get { return _equatorialRadius; }
			set
			{
				_equatorialRadius = value;
				_referenceEllipsoid = new ReferenceEllipsoid(_equatorialRadius, _polarRadius);
				UpdateGameObjectScale();
			}
		}

		public abstract int segments { get; }
		public abstract CubeMap defaultCubeMap { get; }
		public abstract CubeMap activeCubeMap { get; }
		public abstract bool mouseOverLastFrame { get; }
		public abstract bool GetMouseOverLastFrameForCamera(Camera.Camera explorerCamera);
		public abstract Vector3d localMouseOverPosition { get; }
		public abstract Vector3d GetLocalMouseOverPositionForCamera(Camera.Camera explorerCamera);
		public abstract double mouseOverLatitude { get; }
		public abstract double GetMouseOverLatitudeForCamera(Camera.Camera explorerCamera);
		public abstract double mouseOverLongitude { get; }
		public abstract double GetMouseOverLongitudeForCamera(Camera.Camera explorerCamera);
		public abstract bool isDownloadDone { get; }
		public abstract float downloadProgress { get; }
		public abstract Document.Content.Dataset dataset { get; }
		public abstract void ActivateDataset(Document.Content.Dataset newDataset);
		public abstract void RemoveDataset();
		public abstract GameObjectSet objectSet { get; }
		public abstract GameObject rootGameObject { get; }
		public abstract void ManualCameraPick(Camera.Camera explorerCamera, Vector3 normalizedPickPosition);

		protected virtual void UpdateGameObjectScale()
		{
			_UpdateGameObjectScale();
		}

		protected void _UpdateGameObjectScale()
		{
			float objectRadius = parent.objectRadius;
			_localScale = new Vector3(_equatorialRadius / objectRadius, _polarRadius / objectRadius, _equatorialRadius / objectRadius);
		}

		// A body-fixed vector (km) to the world's axes.
		[ExposedFunction]
		public Vector3d CentricVectorToWorldVector(Vector3d centricVector)
		{
			return Vector3d.TransformAsDirection(parent.transform, centricVector);
		}

		// Hits the drawn ellipsoid (none while the body has no mesh or its surface is not interactable).
		public bool Raycast(Common.Geometry.Ray ray, out Vector3 collisionPoint)
		{
			collisionPoint = Vector3.zero;
			if (!isSurfaceInteractable || rootGameObject == null)
			{
				return false;
			}
			surface.transform = parent.transform;
			surface.scale = _localScale;
			return surface.Raycast(ray, out collisionPoint);
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				_polarRadius = XmlParser.ParseFloatAttribute("polarRadius", rootElem, _polarRadius);
				equatorialRadius = XmlParser.ParseFloatAttribute("equatorialRadius", rootElem, _equatorialRadius);
				isSurfaceInteractable = XmlParser.ParseBoolAttribute("isSurfaceInteractable", rootElem, isSurfaceInteractable);
				base.Parse(rootElem);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				surface.Dispose();
				_referenceEllipsoid = null;
			}
			base.Dispose(disposing);
		}
	}
}
