/*
 * Models one object of the scene tree: a double-precision position and velocity relative to its
 * parent, components, position and orientation animation sources, and per-camera state kept in
 * DependentState values indexed by camera. Update() works on the whole subtree in three passes:
 * every object's animation sources first, then the chosen sources' LateUpdate, then the
 * components, contents and children radii. PreCameraUpdate then visits the tree parent-first for
 * each camera, placing each transform and computing suppression, so a child reads its ancestor's
 * isSuppressingChildren for the same camera. The Parse methods build objects from scene XML
 * through tag tables, and Dispose tears down a subtree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Common;
using Common.Xml;
using EcmaScript;
using Explorer.Animation;
using Explorer.Camera;

namespace Explorer.Objects
{
	// An object of the scene: a node of the scene tree with a double-precision position relative to its parent, a Unity
	// transform placed for the camera being drawn (camera-relative, distance-compressed by WorldTransform, scaled by
	// objectRadius), its components, its animation sources and its per-camera state.
	// Application drives the tree from the root each frame: Update() once, then for each camera PreCameraUpdate,
	// PostCameraUpdate, PostRenderUpdate, PostNearRenderUpdate, EndOfFrameUpdate; each call covers the whole subtree.
	public class SystemObject : Object, IIdentifiable, IHasWeakReference, IComparable<SystemObject>, IEquatable<SystemObject>
	{
		// A system smaller than this on screen (pixels across) suppresses its children.
		public const float suppressionScreenSize = 10.0f;

		/// <summary>
		/// Never null or empty after the constructor; it is both the registry key and the
		/// GameObject's name.
		/// </summary>
		private string _id;
		private SystemObject _parent = null;
		/// <summary>
		/// Both arrays start empty rather than null, so every loop over them needs no null check.
		/// </summary>
		private SystemObject[] _children = new SystemObject[0];
		private Component[] _components = new Component[0];
		private GameObject _gameObject;
		private SystemObjectContent _content;
		/// <summary>
		/// Fallback raycast target for objects without raycastable components; it shares the
		/// GameObject's transform, so it moves and scales with it.
		/// </summary>
		private Common.Geometry.Ellipsoid _sphere;

		public SystemObject(SystemObject parent, string id)
		{
			// With no id given, the object's hash code as text becomes the id, so every object
			// still gets a registry key.
			_id = string.IsNullOrEmpty(id) ? GetHashCode().ToString() : id;
			displayName = _id;
			_gameObject = new GameObject(_id);
			_sphere = new Common.Geometry.Ellipsoid();
			_sphere.transform = _gameObject.transform;
			// Goes through the parent setter, which also lists this object among the parent's
			// children.
			this.parent = parent;
			// Registration comes after the parent is set; Dispose removes the entry only while it
			// still points at this object.
			Application.Get().SetObjectById(_id, this);
			_content = new SystemObjectContent(this);
		}

		#region Identity and hierarchy

		[ExposedMember]
		public string id { get { return _id; } }

		[ExposedMember]
		public string displayName;

		[ExposedMember]
		public string[] layers = new string[0];

		[ExposedMember]
		public string firstLayer { get { return layers.Length > 0 ? layers[0] : string.Empty; } }

		/// <summary>
		/// CompareTo sorts ascending by priority, so objects left at int.MaxValue sort after every
		/// object whose priority was set.
		/// </summary>
		[ExposedMember]
		public int objectPriority = int.MaxValue;

		[ExposedMember]
		public SystemObjectContent content { get { return _content; } }

		[ExposedMember]
		public GameObject gameObject { get { return _gameObject; } }

		[ExposedMember]
		public Transform transform { get { return _gameObject.transform; } }

		// Setting the parent moves the object (with its local position) under the new parent.
		[ExposedMember]
		public SystemObject parent
		{
			get { return _parent; }
			set
			{
				// Setting the current parent again leaves the children arrays untouched.
				if (_parent == value)
				{
					return;
				}
				if (_parent != null)
				{
					// The object leaves the old parent's list first, so it is never listed under
					// two parents.
					ArrayUtil<SystemObject>.Remove(ref _parent._children, this);
				}
				// localPosition is kept, so worldPosition shifts by the difference between the old
				// and new parents' world positions.
				_parent = value;
				if (value != null)
				{
					ArrayUtil<SystemObject>.Add(ref value._children, this);
				}
			}
		}

		[ExposedMember]
		public SystemObject[] children { get { return _children; } }

		// Detaches the children and hands them back (DocumentObject keeps them across a replacement).
		public SystemObject[] ClearChildren()
		{
			// The loop walks the array as it was captured; each parent setter removes that child
			// from _children.
			SystemObject[] oldChildren = _children;
			foreach (SystemObject child in oldChildren)
			{
				child.parent = null;
			}
			return oldChildren;
		}

		/// <summary>
		/// Adds to the existing children instead of replacing them; a child already under this
		/// object is left as it is by the setter's no-op.
		/// </summary>
		public void SetChildren(SystemObject[] newChildren)
		{
			foreach (SystemObject child in newChildren)
			{
				child.parent = this;
			}
		}

		public object GetWeakReference()
		{
			// Hands out a WeakSystemObject wrapper instead of a strong reference to this object.
			return (WeakSystemObject)this;
		}

		public int CompareTo(SystemObject other)
		{
			// Ascending by objectPriority; for example 1 sorts before 5.
			return objectPriority.CompareTo(other.objectPriority);
		}

		public bool Equals(SystemObject other)
		{
			// Equality is reference identity, so two objects with the same id are still unequal.
			return ReferenceEquals(this, other);
		}

		#endregion

		#region Position, size and flags

		// km and km/s, relative to the parent
		[ExposedMember]
		public Vector3d localPosition = Vector3d.zero;

		[ExposedMember]
		public Vector3d localVelocity = Vector3d.zero;

		[ExposedMember]
		public Vector3d worldPosition
		{
			// Recurses up to the root on every read; with a parent at world (100,0,0) and a local
			// (5,0,0), this gives (105,0,0).
			get { return _parent == null ? localPosition : _parent.worldPosition + localPosition; }
			// Keeps the requested world position by subtracting the parent's: setting (105,0,0)
			// under a parent at (100,0,0) stores a local (5,0,0).
			set { localPosition = _parent == null ? value : value - _parent.worldPosition; }
		}

		[ExposedMember]
		public Vector3d worldVelocity
		{
			get { return _parent == null ? localVelocity : _parent.worldVelocity + localVelocity; }
		}

		// km; kg
		[ExposedMember]
		public float objectRadius = 0.0f;

		[ExposedMember]
		public float objectMass = 0.0f;

		[ExposedMember]
		public double flyToRadius = 0.0;

		private float _extentRadius = 0.0f;

		// The radius of all the object draws (rings...); at least objectRadius.
		[ExposedMember]
		public float extentRadius
		{
			// With nothing set, _extentRadius stays 0, so an objectRadius of 6378 gives 6378.
			get { return Math.Max(_extentRadius, objectRadius); }
			set { _extentRadius = value; }
		}

		private double _systemRadius = 0.0;
		private double _childrenRadius = 0.0;

		// The radius of the object with its children; unless set, it reaches the farthest child's system (ghosts aside)
		// each frame.
		[ExposedMember]
		public double systemRadius
		{
			// A positive set value wins. Otherwise the value comes from the last UpdateComponents:
			// a child at 384400 km with systemRadius 1737 gives 386137 when that is larger than
			// objectRadius.
			get { return _systemRadius > 0.0 ? _systemRadius : Math.Max(objectRadius, _childrenRadius); }
			set { _systemRadius = value; }
		}

		[ExposedMember]
		public Vector3d scale
		{
			get { return Vector3d.one * objectRadius; }
		}

		[ExposedMember]
		public double currentSplineDistance = 0.0;

		// How many levels above the parent the object takes its suppression from.
		[ExposedMember]
		public int suppressionInheritanceOffset = 0;

		/// <summary>
		/// Ghosts are left out of their parent's _childrenRadius.
		/// </summary>
		[ExposedMember]
		public bool isAGhost = false;

		/// <summary>
		/// Overrides both layer-based and inherited suppression in UpdateCameraState.
		/// </summary>
		[ExposedMember]
		public bool neverSuppress = false;

		[ExposedMember]
		public bool isUnapproachable = false;

		[ExposedMember]
		public bool isComparable = false;

		[ExposedMember]
		public bool forceContent = false;

		[ExposedMember]
		public bool isAStar
		{
			// Scans the components on each read and also matches subclasses of Star.
			get { return GetComponentOfType(typeof(Star)) != null; }
		}

		[ExposedMember]
		public bool allLayersAreDisabled
		{
			get
			{
				// A layer whose state is 0 or more counts as enabled, and one such layer is enough
				// to return false; an object with no layers is never reported as fully disabled.
				foreach (string layer in layers)
				{
					if (LayerManager.Get().GetLayerState(layer) >= 0)
					{
						return false;
					}
				}
				return layers.Length > 0;
			}
		}

		#endregion

		#region Per-camera state

		/// <summary>
		/// Each DependentState holds a value per camera; these defaults apply until a camera first
		/// places the object.
		/// </summary>
		[ExposedMember]
		public DependentState<double> realDistance = new DependentState<double>(double.PositiveInfinity);

		[ExposedMember]
		public DependentState<float> displayDistance = new DependentState<float>(float.PositiveInfinity);

		[ExposedMember]
		public DependentState<float> scaleFactor = new DependentState<float>(1.0f);

		// Viewport coordinates (0..1 across the camera's viewport) and the depth in front of the camera.
		[ExposedMember]
		public DependentState<Vector3> normalizedScreenCoordinates = new DependentState<Vector3>(Vector3.zero);

		// Pixels across
		[ExposedMember]
		public DependentState<float> objectScreenSize = new DependentState<float>(0.0f);

		[ExposedMember]
		public DependentState<bool> isSuppressed = new DependentState<bool>(false);

		[ExposedMember]
		public DependentState<bool> isSuppressingChildren = new DependentState<bool>(false);

		[ExposedMember]
		public DependentState<bool> isVisible = new DependentState<bool>(false);

		[ExposedMember]
		public DependentState<bool> isHighlighted = new DependentState<bool>(false);

		/// <summary>
		/// Kept private; outside code sees it only through isOnScreenAtAll.
		/// </summary>
		private DependentState<bool> isOnScreen = new DependentState<bool>(false);

		/// <summary>
		/// Snapshot taken at the start of UpdateAnimation, before this frame's camera passes
		/// recompute isSuppressingChildren.
		/// </summary>
		private bool _wasSuppressingChildrenCompletelyLastFrame = false;

		[ExposedMember]
		public bool isVisibleAtAll { get { return InAnyCamera(isVisible); } }

		[ExposedMember]
		public bool isOnScreenAtAll { get { return InAnyCamera(isOnScreen); } }

		[ExposedMember]
		public bool isSuppressedAtAll { get { return InAnyCamera(isSuppressed); } }

		[ExposedMember]
		public bool isSuppressedCompletely { get { return InEveryCamera(isSuppressed); } }

		[ExposedMember]
		public bool isSuppressedInMainCamera { get { return isSuppressed[Application.Get().mainCamera]; } }

		public bool wasSuppressingChildrenCompletelyLastFrame { get { return _wasSuppressingChildrenCompletelyLastFrame; } }

		/// <summary>
		/// Returns false when there are no cameras.
		/// </summary>
		private static bool InAnyCamera(DependentState<bool> state)
		{
			foreach (Camera.Camera camera in CameraManager.Get().cameraList)
			{
				if (state[camera])
				{
					return true;
				}
			}
			return false;
		}

		private static bool InEveryCamera(DependentState<bool> state)
		{
			Camera.Camera[] cameras = CameraManager.Get().cameraList;
			foreach (Camera.Camera camera in cameras)
			{
				if (!state[camera])
				{
					return false;
				}
			}
			// With no cameras this is false, so an object is never "completely" suppressed by
			// default; the explicit length check produces this result.
			return cameras.Length > 0;
		}

		// The per-camera values, and the transform placed for this camera.
		private void UpdateCameraState(Camera.Camera camera)
		{
			Vector3 position;
			double distance;
			float shownDistance, factor;
			// Produces the float drawing-space position relative to the camera's origin, the true
			// distance in double, the compressed shown distance and the scale factor that goes
			// with it.
			WorldTransform.Transform(worldPosition, camera.transformOrigin, out position, out distance, out shownDistance, out factor);
			realDistance[camera] = distance;
			displayDistance[camera] = shownDistance;
			scaleFactor[camera] = factor;
			transform.position = position;
			// The drawn size follows the same compression factor as the position, so the object
			// keeps its apparent size.
			transform.localScale = Vector3.one * (objectRadius * factor);

			// Rotates into the camera's frame, where z is the depth in front of the camera.
			Vector3 local = Quaternion.Inverse(camera.transform.rotation) * position;
			float tanHalfFov = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			// Perspective projection onto 0..1: with a 60° field of view, tan 30° ≈ 0.577, so a
			// local (0, 0.577, 1) gives y = 0.5 + 0.5 × 1 = 1, the top edge. Values are meaningful
			// only for z > 0, which isOnScreen checks.
			Vector3 screen = new Vector3(0.5f + 0.5f * local.x / (local.z * tanHalfFov * camera.aspectRatio), 0.5f + 0.5f * local.y / (local.z * tanHalfFov), local.z);
			normalizedScreenCoordinates[camera] = screen;

			Rect viewport = camera.pixelViewport;
			// Pixels per km at the shown distance, multiplied by factor because the object is
			// drawn scaled by it.
			float pixelsPerKm = factor * CameraUtil.WorldToPixelFactor(viewport.height, camera.fieldOfView, shownDistance);
			float size = 2.0f * objectRadius * pixelsPerKm;
			objectScreenSize[camera] = size;
			// The viewport is widened by half the object's size on each side: for 100 px across on
			// a 1000 px wide viewport, x may range from −0.05 to 1.05. A camera inside
			// objectRadius always counts as on screen.
			isOnScreen[camera] = distance < objectRadius || (local.z > 0.0f
				&& Mathf.Abs(screen.x - 0.5f) <= 0.5f + 0.5f * size / viewport.width
				&& Mathf.Abs(screen.y - 0.5f) <= 0.5f + 0.5f * size / viewport.height);

			SystemObject suppressor = _parent;
			// Offset 0 takes the parent and 2 the great-grandparent; if the chain runs out at the
			// root, suppressor is null and only layers can suppress.
			for (int i = 0; i < suppressionInheritanceOffset && suppressor != null; i++)
			{
				suppressor = suppressor._parent;
			}
			// Reads the ancestor's isSuppressingChildren for this camera, which PreCameraUpdate
			// has already set this pass because parents are placed before their children.
			bool suppressed = !neverSuppress && (allLayersAreDisabled || (suppressor != null && suppressor.isSuppressingChildren[camera]));
			isSuppressed[camera] = suppressed;
			// Suppression cascades, and a system also suppresses its children when its diameter is
			// under suppressionScreenSize pixels and the camera is outside it: systemRadius 1000
			// km at 0.004 px/km gives 8 px, so it suppresses.
			isSuppressingChildren[camera] = suppressed || (2.0 * systemRadius * pixelsPerKm < suppressionScreenSize && distance > systemRadius);
			// animationIsActive comes from this frame's Update, and doRender from
			// SetComponentRender.
			isVisible[camera] = doRender && animationIsActive && !suppressed && isOnScreen[camera];
			// Cleared on every camera pass, so any highlighting must be set after PreCameraUpdate.
			isHighlighted[camera] = false;
		}

		#endregion

		#region Components

		public void AddComponent(Component component)
		{
			ArrayUtil<Component>.Add(ref _components, component);
		}

		public void RemoveComponent(Component component)
		{
			ArrayUtil<Component>.Remove(ref _components, component);
		}

		private Component GetComponentOfType(Type type)
		{
			// Returns the first match in the order added, and subclass instances match as well.
			foreach (Component component in _components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		[ExposedFunction]
		public BaseSpheroidBody GetSpheroidBody()
		{
			// Can return any BaseSpheroidBody subclass, whichever was added first; null if there
			// is none.
			return (BaseSpheroidBody)GetComponentOfType(typeof(BaseSpheroidBody));
		}

		[ExposedFunction]
		public SpheroidBody GetRealSpheroidBody()
		{
			return (SpheroidBody)GetComponentOfType(typeof(SpheroidBody));
		}

		[ExposedFunction]
		public MeshDataBody GetMeshDataBody()
		{
			return (MeshDataBody)GetComponentOfType(typeof(MeshDataBody));
		}

		// Turns the components of a type (and its subtypes) on or off: inactive ones are hidden and not updated.
		public void SetActiveStateOfComponentsOfType(bool state, Type type)
		{
			foreach (Component component in _components)
			{
				if (type.IsInstanceOfType(component))
				{
					// isActive gates every per-frame hook in this class, while Show and Hide take
					// effect immediately.
					component.isActive = state;
					if (state)
					{
						component.Show();
					}
					else
					{
						component.Hide();
					}
				}
			}
		}

		// Render switches of the object, its components and its children (the layer filters).
		[ExposedFunction]
		public void EnableComponentRender()
		{
			SetComponentRender(true);
		}

		[ExposedFunction]
		public void DisableComponentRender()
		{
			SetComponentRender(false);
		}

		private void SetComponentRender(bool state)
		{
			// Recurses, so the whole subtree gets the same switch; it takes effect through
			// isVisible on the next camera pass.
			doRender = state;
			foreach (Component component in _components)
			{
				component.doRender = state;
			}
			foreach (SystemObject child in _children)
			{
				child.SetComponentRender(state);
			}
		}

		[ExposedFunction]
		public void ForceHide()
		{
			// Leaves isActive and doRender unchanged; it only calls each component's ForceHide
			// across the subtree.
			foreach (Component component in _components)
			{
				component.ForceHide();
			}
			foreach (SystemObject child in _children)
			{
				child.ForceHide();
			}
		}

		// Hits the raycastable components, or else the sphere of objectRadius; the ray and the point are in the
		// drawing space of the camera last placed (PreCameraUpdate).
		public bool Raycast(Common.Geometry.Ray ray, out Vector3 collisionPoint)
		{
			// Counts active raycastable components even when they miss, so one missing component
			// is enough to skip the sphere test.
			bool hasRaycastable = false;
			bool hit = false;
			collisionPoint = Vector3.zero;
			foreach (Component component in _components)
			{
				Common.Geometry.IRaycastable raycastable = component as Common.Geometry.IRaycastable;
				Vector3 point;
				if (raycastable != null && component.isActive)
				{
					hasRaycastable = true;
					// Keeps the hit nearest the ray origin, compared by squared distance.
					if (raycastable.Raycast(ray, out point) && (!hit || (point - ray.origin).sqrMagnitude < (collisionPoint - ray.origin).sqrMagnitude))
					{
						collisionPoint = point;
						hit = true;
					}
				}
			}
			// The sphere is tried only when no active component is raycastable and the radius is
			// positive.
			if (!hasRaycastable && objectRadius > 0.0f)
			{
				hit = _sphere.Raycast(ray, out collisionPoint);
			}
			return hit;
		}

		#endregion

		#region Animation

		// Most favoured last: the active source is the last one enabled, ready and valid at the current time.
		public AnimationSource[] positionAnimationSources = new AnimationSource[0];
		public AnimationSource[] orientationAnimationSources = new AnimationSource[0];

		/// <summary>
		/// The choices cached by the last UpdateSources; before the first Update they are null and
		/// the getters fall back to the last array entry.
		/// </summary>
		private AnimationSource _positionAnimationSource = null;
		private AnimationSource _orientationAnimationSource = null;
		/// <summary>
		/// True until the first Update decides it.
		/// </summary>
		private bool _animationIsActive = true;

		[ExposedMember]
		public AnimationSource positionAnimationSource { get { return _positionAnimationSource ?? MostFavoured(positionAnimationSources); } }

		[ExposedMember]
		public AnimationSource orientationAnimationSource { get { return _orientationAnimationSource ?? MostFavoured(orientationAnimationSources); } }

		private static AnimationSource MostFavoured(AnimationSource[] sources)
		{
			// Null for an empty array.
			return sources.Length > 0 ? sources[sources.Length - 1] : null;
		}

		// False while the object has position sources and none of them is valid now.
		[ExposedMember]
		public bool animationIsActive { get { return _animationIsActive; } }

		private static bool IsValidNow(AnimationSource source, double time)
		{
			// All four flags must be set and the time must fall inside the inclusive forced
			// coverage window.
			return source.isEnabled && source.isActive && source.isReady && source.isValidInTime
				&& time >= source.forcedCoverageStart && time <= source.forcedCoverageEnd;
		}

		// Updates every enabled source (so each learns whether it is ready and valid), then makes the chosen one apply
		// last; hands back the chosen one, or the most favoured one when none is valid.
		private AnimationSource UpdateSources(AnimationSource[] sources, bool suppressed, out bool valid)
		{
			// Remembers the last source updated in this loop, which is the last one to have
			// applied its effect.
			AnimationSource last = null;
			foreach (AnimationSource source in sources)
			{
				// A completely suppressed object updates only the sources flagged
				// updateEvenWhileSuppressed.
				if (source.isEnabled && (!suppressed || source.updateEvenWhileSuppressed))
				{
					source.Update();
					last = source;
				}
			}
			double time = TimeManager.Get().time;
			// Searching from the end makes the most favoured valid source win.
			for (int i = sources.Length - 1; i >= 0; i--)
			{
				if (IsValidNow(sources[i], time))
				{
					// The chosen source runs again so that it applies last: with A, B and C
					// enabled and only B valid, the order is A, B, C, B; if C is valid it is just
					// A, B, C.
					if (sources[i] != last)
					{
						sources[i].Update();
					}
					valid = true;
					return sources[i];
				}
			}
			// With no sources the animation counts as active; with sources but none valid it is
			// inactive, and the last one is still returned.
			valid = sources.Length == 0;
			return MostFavoured(sources);
		}

		private void UpdateAnimation()
		{
			// Must come before the camera passes, which overwrite isSuppressingChildren.
			_wasSuppressingChildrenCompletelyLastFrame = InEveryCamera(isSuppressingChildren);
			// Uses last frame's camera results, since this frame's cameras have not run yet.
			bool suppressed = isSuppressedCompletely;
			bool orientationValid;
			_positionAnimationSource = UpdateSources(positionAnimationSources, suppressed, out _animationIsActive);
			_orientationAnimationSource = UpdateSources(orientationAnimationSources, suppressed, out orientationValid);
			foreach (SystemObject child in _children)
			{
				// Parents choose their sources before their children, recursively.
				child.UpdateAnimation();
			}
		}

		private void LateUpdateAnimation()
		{
			// Only the chosen sources get LateUpdate, and only while enabled, because a fallback
			// source may be disabled.
			if (_positionAnimationSource != null && _positionAnimationSource.isEnabled)
			{
				_positionAnimationSource.LateUpdate();
			}
			if (_orientationAnimationSource != null && _orientationAnimationSource.isEnabled)
			{
				_orientationAnimationSource.LateUpdate();
			}
			foreach (SystemObject child in _children)
			{
				child.LateUpdateAnimation();
			}
		}

		#endregion

		#region Frame

		// The frame's update of the subtree: every animation source, then the active sources' LateUpdate, then the
		// components and contents.
		public override void Update()
		{
			// Every animation in the tree updates before any LateUpdate, and both before any
			// component, so components see this frame's positions throughout the tree.
			UpdateAnimation();
			LateUpdateAnimation();
			UpdateComponents();
		}

		private void UpdateComponents()
		{
			foreach (Component component in _components)
			{
				if (component.isActive)
				{
					component.TrappedUpdate();
				}
			}
			_content.Update();
			// Rebuilt every frame after each child has updated itself, so each child's
			// systemRadius already includes its own children.
			_childrenRadius = 0.0;
			foreach (SystemObject child in _children)
			{
				child.UpdateComponents();
				if (!child.isAGhost)
				{
					// Distance from this object to the child plus the child's system radius: a
					// child 1000 km away with radius 50 adds 1050.
					_childrenRadius = Math.Max(_childrenRadius, child.localPosition.magnitude + child.systemRadius);
				}
			}
		}

		// Places the subtree for the camera, adds its visible objects to the camera's visible list.
		public override void PreCameraUpdate(Camera.Camera explorerCamera)
		{
			// Placed before the children because their suppression reads this object's result for
			// the same camera.
			UpdateCameraState(explorerCamera);
			if (isVisible[explorerCamera])
			{
				explorerCamera.AddToVisibleList(this);
			}
			foreach (Component component in _components)
			{
				if (component.isActive)
				{
					// Components run after placement, so they see this camera's transform and
					// state.
					component.TrappedPreCameraUpdate(explorerCamera);
				}
			}
			foreach (SystemObject child in _children)
			{
				child.PreCameraUpdate(explorerCamera);
			}
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			// Covers the whole subtree, each object's components before its children's.
			ForEachActiveComponent(component => component.TrappedPostCameraUpdate(explorerCamera));
		}

		public override void PostRenderUpdate(Camera.Camera explorerCamera)
		{
			ForEachActiveComponent(component => component.TrappedPostRenderUpdate(explorerCamera));
		}

		public override void PostNearRenderUpdate(Camera.Camera explorerCamera)
		{
			ForEachActiveComponent(component => component.TrappedPostNearRenderUpdate(explorerCamera));
		}

		public override void EndOfFrameUpdate(Camera.Camera explorerCamera)
		{
			ForEachActiveComponent(component => component.TrappedEndOfFrameUpdate(explorerCamera));
		}

		// Calls a hook of every active component of the subtree, each object's before its children's.
		private void ForEachActiveComponent(Action<Component> hook)
		{
			foreach (Component component in _components)
			{
				if (component.isActive)
				{
					hook(component);
				}
			}
			foreach (SystemObject child in _children)
			{
				child.ForEachActiveComponent(hook);
			}
		}

		#endregion

		#region Disposal

		// Disposes the children, components, animation sources and content, and leaves the tree and the registry.
		protected override void Dispose(bool disposing)
		{
			// Repeated calls do nothing here, but base.Dispose is still reached every time.
			if (!disposed && disposing)
			{
				foreach (SystemObject child in _children)
				{
					child.Dispose();
				}
				foreach (Component component in _components)
				{
					component.Dispose();
				}
				foreach (AnimationSource source in positionAnimationSources)
				{
					source.Dispose();
				}
				foreach (AnimationSource source in orientationAnimationSources)
				{
					source.Dispose();
				}
				// Emptied and cleared so the source getters return null after disposal.
				positionAnimationSources = new AnimationSource[0];
				orientationAnimationSources = new AnimationSource[0];
				_positionAnimationSource = null;
				_orientationAnimationSource = null;
				_content.Dispose();
				// Removes the object from its parent's children.
				parent = null;
				WeakSystemObject registered;
				// Removes the entry only while it still points here, so a later object registered
				// under the same id keeps its entry.
				if (Application.Get().systemObjectLibrary.TryGetValue(_id, out registered) && registered.Target == this)
				{
					Application.Get().systemObjectLibrary.Remove(_id);
				}
				_sphere.Dispose();
				// Unity destroys the GameObject at the end of the current frame's update, not at
				// once.
				UnityEngine.Object.Destroy(_gameObject);
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Scene definition

		/// <summary>
		/// Maps tags to parsers; ParseChild checks the position table, then orientation, then
		/// components, so a tag found earlier wins.
		/// </summary>
		private static readonly Dictionary<string, Func<XmlElement, SystemObject, AnimationSource>> positionSourceTags = new Dictionary<string, Func<XmlElement, SystemObject, AnimationSource>>
		{
			{ "constantPosition", ConstantPosition.Parse },
			{ "spicePosition", SpicePosition.Parse },
			{ "keplerianOrbit", KeplerianOrbit.Parse },
			{ "orbitAroundParent", OrbitAroundParent.Parse },
			{ "lightTimeServer", LightTimeServer.Parse },
			{ "poseDBPosition", PoseDBPosition.Parse },
			{ "positionAndOrientComparisonModel", PositionAndOrientComparisonModel.Parse },
		};

		private static readonly Dictionary<string, Func<XmlElement, SystemObject, AnimationSource>> orientationSourceTags = new Dictionary<string, Func<XmlElement, SystemObject, AnimationSource>>
		{
			{ "constantOrientation", ConstantOrientation.Parse },
			{ "spiceOrientation", SpiceOrientation.Parse },
			{ "rotateAroundVector", RotateAroundVector.Parse },
			{ "randomTumble", RandomTumble.Parse },
			{ "orbitAlignment", OrbitAlignment.Parse },
			{ "oneDegreeFreedomLook", OneDegreeFreedomLook.Parse },
			{ "oneDegreeAlignPlane", OneDegreeAlignPlane.Parse },
			{ "vectorPoint", VectorPoint.Parse },
			{ "vectorTwoPoint", VectorTwoPoint.Parse },
		};

		private static readonly Dictionary<string, Func<XmlElement, SystemObject, Component>> componentTags = new Dictionary<string, Func<XmlElement, SystemObject, Component>>
		{
			{ "spheroidBody", SpheroidBody.Parse },
			{ "irregularBody", IrregularBody.Parse },
			{ "proxySpheroidBody", ProxySpheroidBody.Parse },
			{ "proxySpheroidBodyTarget", ProxySpheroidBodyTarget.Parse },
			{ "prefabBody", PrefabBody.Parse },
			{ "spriteBody", SpriteBody.Parse },
			{ "star", Star.Parse },
			{ "farStarLikeSpot", FarStarLikeSpot.Parse },
			{ "atmosphere", Atmosphere.Parse },
			{ "ring", Ring.Parse },
			{ "radialGrid", RadialGrid.Parse },
			{ "orbitLine", OrbitLine.Parse },
			{ "trail", Trail.Parse },
			{ "localFrameTrail", LocalFrameTrail.Parse },
			{ "cometTail", CometTail.Parse },
			{ "connectingMesh", ConnectingMesh.Parse },
			{ "label", SystemObjectLabel.Parse },
			{ "rawcube", rawcube.Parse },
		};

		// The scene definition's object element (Application reads <object> elements from <scene>):
		//   <object id="earth" displayName="Earth" layers="Planets" objectRadius="6378.1" objectMass="5.97e24"
		//           position="x,y,z" velocity="x,y,z" (km, km/s from the parent) [parent="id"] [extentRadius systemRadius
		//           flyToRadius objectPriority isAGhost neverSuppress isUnapproachable isComparable forceContent]>
		//     position sources, most favoured last: constantPosition spicePosition keplerianOrbit orbitAroundParent
		//       lightTimeServer poseDBPosition; orientation sources: constantOrientation spiceOrientation
		//       rotateAroundVector randomTumble orbitAlignment oneDegreeFreedomLook oneDegreeAlignPlane vectorPoint
		//       vectorTwoPoint; components: spheroidBody irregularBody proxySpheroidBody proxySpheroidBodyTarget
		//       prefabBody spriteBody star farStarLikeSpot atmosphere ring radialGrid orbitLine trail localFrameTrail
		//       cometTail connectingMesh label rawcube; <descriptions> (the content, inline); child <object> elements.
		// The object goes under the object named by its parent attribute when findParent is set, else under the root.
		public static SystemObject Parse(XmlElement rootElem, bool findParent)
		{
			// The root is the default parent; the parent attribute is looked up only when
			// findParent is set.
			SystemObject parent = Application.Get().root;
			if (findParent && rootElem.HasAttr("parent"))
			{
				parent = Application.Get().GetObjectById(rootElem.GetAttr("parent"));
			}
			// An empty id falls back to the constructor's hash-code id.
			SystemObject systemObject = new SystemObject(parent, XmlParser.ParseStringAttribute("id", rootElem, string.Empty));
			systemObject.Parse(rootElem);
			return systemObject;
		}

		public override void Parse(XmlElement rootElem)
		{
			// Each missing attribute keeps the current value, which acts as the default.
			displayName = XmlParser.ParseStringAttribute("displayName", rootElem, displayName);
			if (rootElem.HasAttr("layers"))
			{
				// "Planets, Moons" becomes { "Planets", "Moons" }; the attribute replaces any
				// earlier layers.
				layers = rootElem.GetAttr("layers").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < layers.Length; i++)
				{
					layers[i] = layers[i].Trim();
				}
			}
			objectRadius = XmlParser.ParseFloatAttribute("objectRadius", rootElem, objectRadius);
			objectMass = XmlParser.ParseFloatAttribute("objectMass", rootElem, objectMass);
			_extentRadius = XmlParser.ParseFloatAttribute("extentRadius", rootElem, _extentRadius);
			_systemRadius = XmlParser.ParseDoubleAttribute("systemRadius", rootElem, _systemRadius);
			flyToRadius = XmlParser.ParseDoubleAttribute("flyToRadius", rootElem, flyToRadius);
			objectPriority = XmlParser.ParseIntAttribute("objectPriority", rootElem, objectPriority);
			localPosition = XmlParser.ParseVector3dAttribute("position", rootElem, localPosition);
			localVelocity = XmlParser.ParseVector3dAttribute("velocity", rootElem, localVelocity);
			isAGhost = XmlParser.ParseBoolAttribute("isAGhost", rootElem, isAGhost);
			neverSuppress = XmlParser.ParseBoolAttribute("neverSuppress", rootElem, neverSuppress);
			isUnapproachable = XmlParser.ParseBoolAttribute("isUnapproachable", rootElem, isUnapproachable);
			isComparable = XmlParser.ParseBoolAttribute("isComparable", rootElem, isComparable);
			forceContent = XmlParser.ParseBoolAttribute("forceContent", rootElem, forceContent);

			// Each child element is parsed on its own, so one failure is logged and the rest still
			// load.
			foreach (XmlElement elem in rootElem.children)
			{
				try
				{
					ParseChild(elem);
				}
				catch (Exception exception)
				{
					Console.Get().Write("Failed to load <" + elem.tag + "> in object " + id + ": " + exception.Message, true);
				}
			}
		}

		private void ParseChild(XmlElement elem)
		{
			Func<XmlElement, SystemObject, AnimationSource> sourceParse;
			Func<XmlElement, SystemObject, Component> componentParse;
			if (elem.tag == "object")
			{
				// A nested object is always parented to this one; its own parent attribute is not
				// read here.
				new SystemObject(this, XmlParser.ParseStringAttribute("id", elem, string.Empty)).Parse(elem);
			}
			else if (elem.tag == "descriptions")
			{
				_content.Parse(elem, elem.url);
			}
			else if (positionSourceTags.TryGetValue(elem.tag, out sourceParse))
			{
				// Document order sets favour, so a later source is more favoured; null results are
				// dropped by AddSource.
				AddSource(ref positionAnimationSources, sourceParse(elem, this));
			}
			else if (orientationSourceTags.TryGetValue(elem.tag, out sourceParse))
			{
				AddSource(ref orientationAnimationSources, sourceParse(elem, this));
			}
			else if (componentTags.TryGetValue(elem.tag, out componentParse))
			{
				componentParse(elem, this);
			}
			else
			{
				// Unknown tags are logged with their file and line instead of stopping the load.
				Console.Get().Write("Unknown element <" + elem.tag + "> in object " + id + " (" + elem.url + ":" + elem.line + ")", true);
			}
		}

		private static void AddSource(ref AnimationSource[] sources, AnimationSource source)
		{
			if (source != null)
			{
				ArrayUtil<AnimationSource>.Add(ref sources, source);
			}
		}

		#endregion
	}
}
