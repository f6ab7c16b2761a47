/*
 * Renders a planet-like body as a segmented cube-sphere mesh attached to its parent system object
 * and textured from a cube map. It also records, per camera, where the mouse or a manual pick hits
 * the body. The static Parse gets the cube map from the library or builds it from the element,
 * then constructs the body, which builds its GameObjectSet and sets its scale. The active cube map
 * starts as the default map and is switched by ActivateDataset and RemoveDataset. Update drives
 * cube map downloads, while PostCameraUpdate and ManualCameraPick fill the per-camera mouse-over
 * state, including latitude and longitude from the reference ellipsoid.
 */
using System;

using UnityEngine;

using Common.Xml;
using CubeSphere;
using Explorer.Document;
using Explorer.Camera;
using Explorer.Document.Content;

namespace Explorer.Objects
{
  /// <summary>
  /// SpheroidBody is a scalable planetary body that has a full 3-dimensional shape.
  /// It renders a generated spheroid that covered with the textures managed in its cubemap.
  /// Downloaded data can be attributed to the spheroid body as a Dataset.
  /// </summary>
  public class SpheroidBody : BaseSpheroidBody
  {
    #region constructors

    /// <summary>
    /// The default cube map must be stored before BuildCubeSphere, which takes its material set.
    /// UpdateGameObjectScale must run after it, because it writes to the object set's root
    /// transform. ownsCubeMap decides whether Dispose also disposes the default map.
    /// </summary>
    public SpheroidBody(SystemObject parent, string id, int segments, CubeMap cubeMap, bool ownsCubeMap = true)
      : base(parent, id)
    {
      P.C.Start("Base attribs");
      _segments = segments;
      P.C.Next("Camera dependent states");
      _mouseOverLastFrame = new DependentState<bool>(false);
      _localMouseOverPosition = new DependentState<Vector3d>(Vector3d.zero);
      _mouseOverLatitude = new DependentState<double>(0.0);
      _mouseOverLongitude = new DependentState<double>(0.0);
      this.ownsCubeMap = ownsCubeMap;
      _defaultCubeMap = cubeMap;
      // The active map is held as a WeakCubeMap, while the default map is a strong reference.
      _activeCubeMap = (WeakCubeMap)_defaultCubeMap;

      P.C.Next("BuildCubeSphere");
      BuildCubeSphere();
      P.C.Next("Scale");
      UpdateGameObjectScale();
      P.C.End();
    }
    #endregion constructors

    public override string TypeName()
    {
      return "SphereoidBody";
    }

    #region script API

    [EcmaScript.ExposedMember]
    public override int segments
    {
      get { return _segments; }
    }

    [EcmaScript.ExposedMember]
    public override bool isVisible
    {
      get { return _objectSet.areRenderersEnabled; }
    }

    [EcmaScript.ExposedMember]
    public override CubeMap defaultCubeMap
    {
      get { return _defaultCubeMap; }
    }

    [EcmaScript.ExposedMember]
    public override CubeMap activeCubeMap
    {
      get { return (CubeMap)_activeCubeMap; }
    }

    /// <summary>
    /// The properties read the state recorded for the application's main camera; the matching
    /// functions that take a camera read it for any camera.
    /// </summary>
    [EcmaScript.ExposedMember]
    public override bool mouseOverLastFrame
    {
      get { return _mouseOverLastFrame[Application.Get().mainCamera]; }
    }

    [EcmaScript.ExposedFunction]
    public override bool GetMouseOverLastFrameForCamera(Explorer.Camera.Camera explorerCamera)
    {
      return _mouseOverLastFrame[explorerCamera];
    }

    [EcmaScript.ExposedMember]
    public override Vector3d localMouseOverPosition
    {
      get { return _localMouseOverPosition[Application.Get().mainCamera]; }
    }

    [EcmaScript.ExposedFunction]
    public override Vector3d GetLocalMouseOverPositionForCamera(Explorer.Camera.Camera explorerCamera)
    {
      return _localMouseOverPosition[explorerCamera];
    }

    [EcmaScript.ExposedMember]
    public override double mouseOverLatitude
    {
      get { return _mouseOverLatitude[Application.Get().mainCamera]; }
    }

    [EcmaScript.ExposedFunction]
    public override double GetMouseOverLatitudeForCamera(Explorer.Camera.Camera explorerCamera)
    {
      return _mouseOverLatitude[explorerCamera];
    }

    [EcmaScript.ExposedMember]
    public override double mouseOverLongitude
    {
      get { return _mouseOverLongitude[Application.Get().mainCamera]; }
    }

    [EcmaScript.ExposedFunction]
    public override double GetMouseOverLongitudeForCamera(Explorer.Camera.Camera explorerCamera)
    {
      return _mouseOverLongitude[explorerCamera];
    }

    [EcmaScript.ExposedMember]
    public override bool isDownloadDone
    {
      get { return activeCubeMap.isDownloadDone; }
    }

    [EcmaScript.ExposedMember]
    public override float downloadProgress
    {
      get { return activeCubeMap.downloadProgress; }
    }

    [EcmaScript.ExposedMember]
    public override Explorer.Document.Content.Dataset dataset
    {
      get { return (Explorer.Document.Content.Dataset)(Explorer.Document.Component)_dataset; }
    }

    /// <summary>
    /// Removes the current dataset and disposes the parent's mesh data body if there is one. It
    /// then makes the new dataset's cube map active and gives its material set to the object set.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public override void ActivateDataset(Explorer.Document.Content.Dataset newDataset)
    {
      if (dataset != null)
        dataset.Remove();
      if (parent.GetMeshDataBody() != null)
        parent.GetMeshDataBody().Dispose();

      _dataset = (WeakDocumentComponent)(Explorer.Document.Component)newDataset;
      _activeCubeMap = (WeakCubeMap)dataset.cubeMap;
      objectSet.materialSet = activeCubeMap.materialSet;
    }

    /// <summary>
    /// Only drops the dataset reference and returns to the default cube map; unlike
    /// ActivateDataset, it does not call Remove on the dataset. The materials become null when
    /// there is no default map.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public override void RemoveDataset()
    {
      _dataset = null;
      _activeCubeMap = (WeakCubeMap)_defaultCubeMap;
      objectSet.materialSet = activeCubeMap != null ? activeCubeMap.materialSet : null;
    }

    #endregion script API

    #region public properties

    public override GameObjectSet objectSet
    {
      get { return _objectSet; }
    }

    public override UnityEngine.GameObject rootGameObject
    {
      get { return _objectSet.rootGameObject; }
    }

    #endregion

    #region private methods

    /// <summary>
    /// The root object is parented to the system object's transform with zero offset and identity
    /// rotation, so it follows the parent's position and orientation. With no default cube map the
    /// object set starts without materials.
    /// </summary>
    private void BuildCubeSphere()
    {
      _meshSet = new MeshSet(segments, /*precomputeMmd*/ false, false);
      var objSetName = parent.id + " Spheroid Body";
      var materialSet = _defaultCubeMap == null ? null : _defaultCubeMap.materialSet;

      P.C.Start("Create object set");
      _objectSet = new GameObjectSet(objSetName, _meshSet, materialSet);

      P.C.Next("Cache transforms");
      /* cache transforms */
      var rootGameObjectTransform = objectSet.rootGameObject.transform;
      rootGameObjectTransform.parent = parent.transform;
      rootGameObjectTransform.localPosition = Vector3.zero;
      rootGameObjectTransform.localRotation = Quaternion.identity;

      P.C.End();
    }

    /// <summary>
    /// Runs the base scale helper, then applies _localScale to the object set's root transform.
    /// </summary>
    protected override void UpdateGameObjectScale()
    {
      _UpdateGameObjectScale();

      var objSetRootGoTrans = objectSet.rootGameObject.transform;
      objSetRootGoTrans.localScale = _localScale;
    }
    #endregion

    #region public methods

    /// <summary>
    /// segments defaults to 32. Without a cubemap attribute, the map is built from this element, or
    /// from the default shader definition when that yields null. That map starts with downloads off
    /// and is owned by the body. A named map comes from the shared library and is not owned, so
    /// Dispose leaves it alone. Returns null when the parent is missing, segments is not positive,
    /// or the library lookup gives null.
    /// </summary>
    public static SpheroidBody Parse(XmlElement rootElem, SystemObject parentSystemObject)
    {
      P.C.Start("Base attributes");

      var id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
      var segments = XmlParser.ParseIntAttribute("segments", rootElem, 32);
      var downloadImmediately = XmlParser.ParseBoolAttribute("downloadImmediately", rootElem, false);

      string cubemapName = XmlParser.ParseStringAttribute("cubemap", rootElem, string.Empty);
      CubeMap cubeMap;
      if (string.IsNullOrEmpty(cubemapName))
      {
        P.C.Next("Default map");
        cubeMap = CubeMap.Parse(rootElem);
        if (cubeMap == null)
          cubeMap = new CubeMap(ShaderDefinition.defaultDefinition);
        cubeMap.doDownloadTextures = false;
      }
      else
      {
        P.C.Next("Parsed map");
        cubeMap = Application.Get().cubemapLibrary[cubemapName];
      }

      if (parentSystemObject != null && segments > 0 && cubeMap != null)
      {
        P.C.Next("Create");
        var newSpheroid = new SpheroidBody(parentSystemObject, id, segments, cubeMap, string.IsNullOrEmpty(cubemapName));
        newSpheroid.Parse(rootElem);
        newSpheroid.downloadImmediately = downloadImmediately;
        P.C.End();
        return newSpheroid;
      }
      P.C.End();
      return null;
    }

    /// <summary>
    /// The default cube map is disposed only when this body owns it, since library maps are shared.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (_objectSet != null)
            _objectSet.Dispose();
          if (_meshSet != null)
            _meshSet.Dispose();
          if (_defaultCubeMap != null && ownsCubeMap)
            _defaultCubeMap.Dispose();
          _mouseOverLastFrame = null;
          _localMouseOverPosition = null;
          _mouseOverLatitude = null;
          _mouseOverLongitude = null;
          _defaultCubeMap = null;
          _activeCubeMap = null;
          _dataset = null;
        }
      }
      base.Dispose(disposing);
    }

    public override void Hide()
    {
      objectSet.areRenderersEnabled = false;
    }

    public override void Show()
    {
      objectSet.areRenderersEnabled = true;
    }

    public override void Update()
    {
      // Logs a console message and skips the update when no cube map is active.
      if (activeCubeMap == null)
      {
        Console.Get().Write("WTF M8!  I'm sick of this!" + ((_defaultCubeMap == null) ? " FO SHO" : " ..."), false);
        return;
      }

      // Textures download only while the parent is visible and its animation is active, unless
      // downloadImmediately forces them.
      activeCubeMap.doDownloadTextures = ((parent.isVisibleAtAll && parent.animationIsActive) || downloadImmediately);
      activeCubeMap.Update();
    }

    /// <summary>
    /// These remember whether renderers were on when doRender went false, so that state, including
    /// an earlier Hide, comes back when rendering resumes.
    /// </summary>
    private bool notRedneredLastFrame = false;
    private bool lastRenderState = true;

    public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
    {
      base.PostCameraUpdate(explorerCamera);

      // Cleared on every call, so the flag is true only in a frame where this body was hovered.
      _mouseOverLastFrame[explorerCamera] = false;

      // Only the first hidden frame records lastRenderState; later hidden frames would record the
      // false set here. For example, with renderers on and doRender off, they switch off and true
      // is saved, and when doRender returns they switch back on.
      if (!doRender)
      {
        if (!notRedneredLastFrame)
          lastRenderState = objectSet.areRenderersEnabled;
        objectSet.areRenderersEnabled = false;
        notRedneredLastFrame = true;
        return;
      }

      if (notRedneredLastFrame)
      {
        notRedneredLastFrame = false;
        objectSet.areRenderersEnabled = lastRenderState;
      }

      // Counts as hovered only when the parent is visible to this camera, no interface element has
      // the hover, and the camera's mouse pick landed on this parent.
      if (parent.isVisible[explorerCamera] && ! InterfaceManager.Get().hasHover &&
        explorerCamera.objectWasPickedByMouse && (SystemObject)explorerCamera.mousePickedBody == this.parent)
      {
        this._mouseOverLastFrame[explorerCamera] = true;
        // The collision point is relative to the camera. Adding the camera position and
        // subtracting the body's world position gives a body-centred offset, which the inverse of
        // the parent rotation turns into the body's own frame.
        _localMouseOverPosition[explorerCamera] = Vector3d.InverseTransformAsDirection(parent.transform.rotation,
          (Vector3d)explorerCamera.mouseCollisionPoint + explorerCamera.position - parent.worldPosition);

        // x holds latitude and y longitude; the third component is not stored.
        Vector3d latLonHeight = _referenceEllipsoid.CentricVectorToCentricLatLonAlt(_localMouseOverPosition[explorerCamera]);
        _mouseOverLatitude[explorerCamera] = latLonHeight.x;
        _mouseOverLongitude[explorerCamera] = latLonHeight.y;

        double distanceToCamera = explorerCamera.mouseCollisionPoint.magnitude;
        // Offers the parent as the object under the mouse, at the hit distance.
        explorerCamera.TryToSetAsObjectUnderMouse(parent, distanceToCamera);
      }
    }

    /// <summary>
    /// Does the same hit-point and latitude/longitude work as PostCameraUpdate, but for an explicit
    /// viewport position. It does not offer the parent as the object under the mouse.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public override void ManualCameraPick(Explorer.Camera.Camera explorerCamera, Vector3 normalizedPickPosition)
    {
      _mouseOverLastFrame[explorerCamera] = false;

      Vector3 pickPosition;
      SystemObject pickObject;
      bool picked = explorerCamera.ViewportPick(normalizedPickPosition, out pickPosition, out pickObject);

      if (picked && pickObject == parent)
      {
        this._mouseOverLastFrame[explorerCamera] = true;
        _localMouseOverPosition[explorerCamera] = Vector3d.InverseTransformAsDirection(parent.transform.rotation,
          (Vector3d)pickPosition + explorerCamera.position - parent.worldPosition);

        var latLonHeight = _referenceEllipsoid.CentricVectorToCentricLatLonAlt(_localMouseOverPosition[explorerCamera]);
        _mouseOverLatitude[explorerCamera] = latLonHeight.x;
        _mouseOverLongitude[explorerCamera] = latLonHeight.y;
      }
    }
    #endregion

    #region private fields

    private int _segments;

    protected CubeMap _defaultCubeMap;

    protected WeakCubeMap _activeCubeMap;

    protected DependentState<bool> _mouseOverLastFrame;

    protected DependentState<Vector3d> _localMouseOverPosition;

    protected DependentState<double> _mouseOverLatitude;

    protected DependentState<double> _mouseOverLongitude;

    /// <summary>
    /// Set from XML by the static Parse. When true, Update downloads textures even while the parent
    /// is hidden.
    /// </summary>
    public bool downloadImmediately;

    protected WeakDocumentComponent _dataset;

    protected MeshSet _meshSet;

    protected GameObjectSet _objectSet;

    /// <summary>
    /// True when the default cube map was built for this body rather than taken from the library.
    /// </summary>
    protected bool ownsCubeMap = true;

    #endregion
  }
}
