/*
 * Draws a flat ring around its parent system object as a Unity mesh and can attach text labels to
 * it. The mesh's vertices alternate between an inner and an outer circle. CreateMesh creates the
 * GameObject once and reallocates the vertex, UV, normal, color and index buffers when the segment
 * count or a radius changes, but it uploads zero positions. PostCameraUpdate fills in the real
 * positions every frame, relative to the camera's transform origin, and uploads them. The static
 * Parse checks the XML and constructs the ring, then the instance Parse reads attributes and
 * labels and rebuilds the mesh once. Each RingLabel reads the ring's renderer state to decide
 * whether to show itself.
 */
using System;

using UnityEngine;

using Common.Xml;

namespace Explorer.Objects
{
  [EcmaScript.Type]
  public class Ring : Component
  {
    /// <summary>
    /// Uses the default shader and texture names. The parent must already have a gameObject,
    /// because CreateMesh names the new object after it.
    /// </summary>
    public Ring(SystemObject parent, string id, int segments)
      : base(parent, id)
    {
      _segments = segments;
      CreateMesh();
    }

    /// <summary>
    /// shaderName and textureName are set before CreateMesh because the material is only created on
    /// its first call. Setting them afterwards would leave the defaults in place.
    /// </summary>
    public Ring(SystemObject parent, string id, int segments, string shaderName, string textureName)
      : base(parent, id)
    {
      _segments = segments;
      this.shaderName = shaderName;
      this.textureName = textureName;
      CreateMesh();
    }

    public override string TypeName()
    {
      return "Ring";
    }

    #region script API

    /// <summary>
    /// A new count makes CreateMesh reallocate every buffer at 2 * segments, a size
    /// PostCameraUpdate relies on when it fills vertices. Unlike the static Parse, this setter
    /// applies no minimum or evenness check.
    /// </summary>
    [EcmaScript.ExposedMember]
    public int segments
    {
      get { return _segments; }
      set 
      {
        if (_segments != value)
        {
          _segments = value;
          CreateMesh();
        }
      }
    }

    /// <summary>
    /// A different value reruns CreateMesh. The radius itself is only read when PostCameraUpdate
    /// places the even-indexed inner vertices.
    /// </summary>
    [EcmaScript.ExposedMember]
    public double innerRadius
    {
      get { return _innerRadius; }
      set
      {
        if (_innerRadius != value)
        {
          _innerRadius = value;
          CreateMesh();
        }
      }
    }

    /// <summary>
    /// Read by PostCameraUpdate for the odd-indexed outer vertices. A change reruns CreateMesh, as
    /// innerRadius does.
    /// </summary>
    [EcmaScript.ExposedMember]
    public double outerRadius
    {
      get { return _outerRadius; }
      set
      {
        if (_outerRadius != value)
        {
          _outerRadius = value;
          CreateMesh();
        }
      }
    }

    [EcmaScript.ExposedMember]
    public bool neverSuppress;    // overrides suppression and thusly shows the ring whenever it would otherwise be hidden.

    [EcmaScript.ExposedMember]
    public Color color = Color.white;   // the color applied to the ring's vertices.

    [EcmaScript.ExposedMember]
    public bool faceCamera = true;      // whether or not the ring should be controlled via the 'rotation' field or if it should always face the camera.

    /// <summary>
    /// While faceCamera is true, PostCameraUpdate overwrites this with the camera rotation every
    /// frame, so a value set by script only matters when faceCamera is false.
    /// </summary>
    [EcmaScript.ExposedMember]
    public Ranger.RotationQuaternion rotation = Ranger.RotationQuaternion.identity; // the rotation for the ring

    #endregion script API

    /// <summary>
    /// Creates the GameObject, MeshFilter, MeshRenderer and material only on the first call. Every
    /// call then rebuilds all buffers for the current segment count.
    /// </summary>
    private void CreateMesh()
    {
      if (gameObject == null)
      {
        gameObject = new GameObject(parent.gameObject.name + " Ring");
        meshFilter = gameObject.AddComponent<MeshFilter>();
        mesh = meshFilter.mesh;
        renderer = gameObject.AddComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find(shaderName));
        renderer.material.mainTexture = Resources.Load(textureName) as Texture;
      }

      // Index 2i is the inner vertex of segment i and 2i+1 its outer vertex. These stay at zero
      // until PostCameraUpdate fills them.
      vertices = new Vector3[_segments * 2];

      // Every UV points at texel (0,0), so the texture acts as one color. Vertex colors are plain
      // gray, and the script color is applied through the material tint instead.
      uvs = new Vector2[vertices.Length];
      for (int i = 0; i < _segments; ++i)
      {
        uvs[i * 2] = Vector2.zero;
        uvs[i * 2 + 1] = Vector2.zero;
      }

      normals = new Vector3[vertices.Length];
      for (int i = 0; i < vertices.Length; ++i)
      {
        normals[i] = Vector3.up;
      }

      colors = new Color[vertices.Length];
      for (int i = 0; i < vertices.Length; ++i)
      {
        colors[i] = Color.gray;
      }

      // Each segment adds two triangles (six indices) that join its inner and outer vertex with
      // the neighbouring vertices, wrapping at both ends. With 4 segments, segment 0 gives (0, 7,
      // 1) and (1, 2, 0), and segment 3 gives (6, 5, 7) and (7, 0, 6), which closes the loop.
      indices = new int[_segments * 2 * 3];
      for (int i = 0; i < _segments; ++i)
      {
        indices[i * 6 + 0] = i * 2;
        indices[i * 6 + 1] = (i == 0) ? (_segments * 2 - 1) : (i * 2 - 1);
        indices[i * 6 + 2] = i * 2 + 1;
        indices[i * 6 + 3] = i * 2 + 1;
        indices[i * 6 + 4] = (i == _segments - 1) ? 0 : (i * 2 + 2);
        indices[i * 6 + 5] = i * 2;
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.normals = normals;
      mesh.colors = colors;
      mesh.triangles = indices;
    }

    /// <summary>
    /// Turns the ring's local +Z axis toward the cross product of +Z and the direction from the
    /// parent to target. When that cross product has no nonzero component, the rotation resets to
    /// identity. The result only lasts while faceCamera is false.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public void RotateTo(SystemObject target)
    {
      var axis = Ranger.Vector3.Cross(new Ranger.Vector3(0, 0, 1f), (Ranger.Vector3)(target.worldPosition - parent.worldPosition).normalized);
      if (axis.any)
        this.rotation = Ranger.RotationQuaternion.FromToRotation(new Ranger.Vector3(0, 0, 1f), axis);
      else
        this.rotation = Ranger.RotationQuaternion.identity;
    }

    /// <summary>
    /// Returns null unless a parent is given and segments is even and greater than 3. The default
    /// of 90 passes, while 3 or 5 are rejected. The ring is built with the default shader and
    /// texture, and the instance Parse then applies the other attributes.
    /// </summary>
    public static Ring Parse(XmlElement rootElem, SystemObject parentSystemObject)
    {
      string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
      int segments = XmlParser.ParseIntAttribute("segments", rootElem, 90);

      if (parentSystemObject != null && segments > 3 && (segments & 1) == 0)
      {
        var newRing = new Ring(parentSystemObject, id, segments);
        newRing.Parse(rootElem);
        return newRing;
      }

      return null;
    }

    /// <summary>
    /// Writes the radius backing fields directly instead of going through the properties, so the
    /// mesh is rebuilt only once, at the end. Each attribute defaults to its current value except
    /// rotation, which falls back to identity. Labels are appended, so parsing the same element
    /// twice duplicates them. A null element does nothing.
    /// </summary>
    public override void Parse(XmlElement rootElem)
    {
      if (rootElem != null)
      {
        _innerRadius = XmlParser.ParseDoubleAttribute("innerRadius", rootElem, innerRadius);
        _outerRadius = XmlParser.ParseDoubleAttribute("outerRadius", rootElem, outerRadius);

        color = XmlParser.ParseColorAttribute("color", rootElem, color);
        neverSuppress = XmlParser.ParseBoolAttribute("neverSuppress", rootElem, neverSuppress);
        faceCamera = XmlParser.ParseBoolAttribute("faceCamera", rootElem, faceCamera);
        rotation = XmlParser.ParseRangerQuaternionAttribute("rotation", rootElem, Ranger.RotationQuaternion.identity);

        labelColor = XmlParser.ParseColorAttribute("labelColor", rootElem, labelColor);

        if (rootElem.HasElem("label"))
        {
          // Each enumerated label element becomes a RingLabel from its position and text
          // attributes, which default to the origin and an empty string.
          foreach (XmlElement labelElem in rootElem["label"])
          {
            Vector3 position = XmlParser.ParseVector3Attribute("position", labelElem, Vector3.zero);
            string name = XmlParser.ParseStringAttribute("text", labelElem, string.Empty);

            ArrayUtil<RingLabel>.Add(ref labels, new RingLabel(position, name, this));
          }
        }

        base.Parse(rootElem);

        CreateMesh();
      }
    }

    /// <summary>
    /// Unity objects are destroyed whether or not disposing is true. Labels are disposed and the
    /// vertex buffer released only on an explicit Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if(!disposed)
      {
        GameObject.Destroy(renderer);
        GameObject.Destroy(mesh);
        GameObject.Destroy(meshFilter);
        GameObject.Destroy(gameObject);

        if (disposing)
        {
          vertices = null;

          foreach(RingLabel ringLabel in labels)
          {
            ringLabel.Dispose();
          }
          labels = null;
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// shouldRender starts from the camera's orbit-line setting. It is cleared when the parent's
    /// animation is inactive, when the parent is suppressed for this camera, or when doRender is
    /// false. neverSuppress overrides all of these.
    /// </summary>
    public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
    {
      bool shouldRender = explorerCamera.settings.doShowOrbitLines;

      if (! parent.animationIsActive)
      {
        shouldRender = false;
      }
      if (parent.isSuppressed[explorerCamera] || ! doRender)
      {
        shouldRender = false;
      }

      if (shouldRender || neverSuppress)
      {
        renderer.enabled = true;

        if (faceCamera)
        {
          rotation = new Ranger.RotationQuaternion(
            explorerCamera.rotation.w,
            explorerCamera.rotation.x,
            explorerCamera.rotation.y,
            explorerCamera.rotation.z);
        }

        renderer.material.SetColor("_TintColor", this.color);

        // camDist, f1 and f2 are outputs of WorldTransform.Transform that this method does not
        // use.
        Vector3 worldPos = Vector3.zero;
        double camDist;
        float f1, f2;

        // Inner vertices sit at angle i*delta and outer ones half a step further on, so the edges
        // zigzag. With 90 segments, delta is 4 degrees and the outer vertices are offset by 2
        // degrees.
        double delta = (double)(2f * Mathf.PI) / this._segments;
        double halfOfDelta = (double)Mathf.PI / this._segments;

        for (int i = 0; i < _segments; ++i)
        {
          // Positions are computed in double precision in the ring's local XY plane, rotated and
          // added to the parent's world position. Only then are they converted to a float position
          // relative to the camera's transform origin.
          var temp = (Ranger.Vector3)this.parent.worldPosition + this.rotation * (Ranger.Vector3)new Vector3d(innerRadius * System.Math.Cos(i * delta), innerRadius * System.Math.Sin(i * delta), 0);
          WorldTransform.Transform((Vector3d)temp, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);
          vertices[i * 2] = worldPos;

          temp = (Ranger.Vector3)this.parent.worldPosition + this.rotation * (Ranger.Vector3)new Vector3d(outerRadius * System.Math.Cos(i * delta + halfOfDelta), outerRadius * System.Math.Sin(i * delta + halfOfDelta), 0);
          WorldTransform.Transform((Vector3d)temp, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);
          vertices[i * 2 + 1] = worldPos;
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.normals = normals;
        mesh.colors = colors;
        mesh.triangles = indices;

        mesh.vertices = vertices; //order matters
        // Bounds are recomputed after the final vertex assignment so they match this frame's
        // positions.
        mesh.RecalculateBounds();
      }
      else
      {
        renderer.enabled = false;
      }
    }

    #region private class RingLabel

    /// <summary>
    /// A screen-space text label pinned to a fixed position. It holds only a weak reference to its
    /// ring, so it does not keep the ring alive.
    /// </summary>
    private class RingLabel : AbstractObject
    {
      /// <summary>
      /// The label is parented to the transform of the ring's own parent system object. It only
      /// updates when ManualUpdate is called, which every path of PostCameraUpdate does.
      /// </summary>
      public RingLabel(Vector3 position, string name, Ring ring)
      {
        this.position = position;
        this.name = name;
        this._parent = new System.WeakReference(ring);

        label = new Label(name, parent.parent.transform);
        label.updateManuallyOnly = true;
        label.ChangeFont("HelveticaNeueBold 14");
      }

      public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
      {
        label.position = position;

        // While the ring's renderer is off, the label is disabled and its text cleared.
        // ManualUpdate still runs so that hidden state is applied.
        if (!parent.renderer.enabled)
        {
          label.DisableRender();
          label.guiText.text = string.Empty;
          label.ManualUpdate(explorerCamera);
          return;
        }

        label.EnableRender();
        Rect viewport = explorerCamera.pixelViewport;
        UnityEngine.Camera primaryCamera = Application.Get().primaryCamera;

        Vector3 worldPos;
        double camDist;
        float f1, f2;
        WorldTransform.Transform(position, explorerCamera.transformOrigin, out worldPos, out camDist, out f1, out f2);
        Vector3 viewPortPoint = primaryCamera.WorldToViewportPoint(worldPos);

        // A point within 1.5 pixels of the viewport center snaps to exactly (0.5, 0.5). On a
        // 1000-pixel-wide viewport the horizontal tolerance is 0.0015.
        if (Mathf.Abs(viewPortPoint.x - 0.5f) <= 1.5f / viewport.width &&
          Mathf.Abs(viewPortPoint.y - 0.5f) <= 1.5f / viewport.height)
        {
          viewPortPoint.x = 0.5f;
          viewPortPoint.y = 0.5f;
        }

        Vector3 pickPosition;
        SystemObject pickObject;
        // Hides the label when a viewport pick at its screen point hits something whose pick
        // position magnitude is below the f1 value returned for the label position.
        if (explorerCamera.ViewportPick(viewPortPoint, out pickPosition, out pickObject) &&
          pickPosition.magnitude < f1)
        {
          label.DisableRender();
          label.guiText.text = string.Empty;
          label.ManualUpdate(explorerCamera);
          return;
        }

        label.isActive = true;
        label.displayText = name;
        label.normalizedScreenPosition = viewPortPoint;
        label.additionalText = null;
        label.color = parent.labelColor;
        label.ManualUpdate(explorerCamera);
      }

      #region private properties

      /// <summary>
      /// Resolves the weak reference, which yields null once the ring has been collected.
      /// </summary>
      private Ring parent { get { return (Ring)this._parent.Target; } }
      #endregion

      #region private fields

      private System.WeakReference _parent;
      private Label label;
      private string name = "Unknown";
      private Vector3 position = Vector3.zero;
      #endregion
    }
    #endregion

    #region private fields

    private GameObject gameObject;
    private MeshFilter meshFilter;
    private Mesh mesh;
    private MeshRenderer renderer;

    private Vector3[] vertices;
    private Vector2[] uvs;
    private Vector3[] normals;
    private Color[] colors;
    private int[] indices;

    private int _segments = 90;

    /// <summary>
    /// Default radii, in use until Parse or a script sets others.
    /// </summary>
    private double _innerRadius = 1e6;
    private double _outerRadius = 1e8;

    [EcmaScript.ExposedMember]
    public Color labelColor = new Color(0.263f, 0.416f, 0.518f, 0.85f);   // the color of any labels.

    private RingLabel[] labels = new RingLabel[0];

    /// <summary>
    /// Used by CreateMesh when the material is first made. The five-argument constructor replaces
    /// them before that.
    /// </summary>
    private string shaderName = "Particles/Additive";
    private string textureName = "Common/Textures/WhitePixel";
    #endregion
  }
}
