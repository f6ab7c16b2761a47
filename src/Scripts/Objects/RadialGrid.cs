/*
 * Draws a flat grid around a parent object: radialSegments concentric rings, broken into arcs by
 * spokeCount straight spokes, with each ring and each spoke a separate mesh under one master
 * GameObject. CreateMeshes builds the GameObjects, materials and fixed triangle index buffers
 * whenever a shape setting changes. PostCameraUpdate recomputes every vertex each frame from the
 * parent's world position, the grid rotation and the camera origin, or disables all renderers when
 * the grid is not shown. The shown flag set there is read by the nested GridLabel objects, which
 * place text at fixed points and hide it when the grid is hidden or a picked body lies in front.
 * Parse builds a grid from XML attributes and label elements.
 */
using Common.Xml;
using EcmaScript;
using Explorer.Camera;
using Ranger;
using UnityEngine;
using System;

namespace Explorer.Objects
{
    /// <summary>
    /// Class for grid lines.  Two distinct parts: the rectangular spherical grid lines, and the spoked lines
    /// </summary>
    public class RadialGrid : Component
    {
        /// <summary>
        /// Initial shape values that both constructors overwrite, except _start. It has no
        /// constructor parameter and stays 0, which places the first ring one step from the centre.
        /// </summary>
        private int _circularSegments = 11;
        private int _radialSegments = 5;
        private int _spokeCount = 8;
        private double _step = 9.4605284E+14;
        private double _start;
        private double _thickness = 9.4605284E+12;
        private double _spokeThickness = 9.4605284E+12;

        /// <summary>
        /// True if the grid should be visible in any case.
        /// </summary>
        [ExposedMember]
        public bool neverSuppress = false;

        /// <summary>
        /// Number of meshes: radialSegments rings followed by spokeCount spokes. Every per-mesh
        /// array below holds rings at 0 to radialSegments - 1 and spokes after them.
        /// </summary>
        private int meshCount;
        private GameObject masterGameObject;
        private GameObject[] gameObjects;
        private MeshFilter[] meshFilters;
        private Mesh[] meshes;
        private MeshRenderer[] renderers;
        /// <summary>
        /// CPU-side buffers kept per mesh, so PostCameraUpdate can rewrite vertex positions each
        /// frame while the index, uv, normal and color data built by CreateMeshes stay as they are.
        /// </summary>
        private UnityEngine.Vector3[][] vertices;
        private UnityEngine.Vector2[][] uvs;
        private UnityEngine.Vector3[][] normals;
        private Color[][] colors;
        private int[][] indices;
        /// <summary>
        /// Set on every PostCameraUpdate of the grid; GridLabel instances read it to decide whether
        /// to draw.
        /// </summary>
        private bool shown;

        [ExposedMember]
        public Color color = Color.white;

        [ExposedMember]
        public bool faceCamera = true;

        [ExposedMember]
        public RotationQuaternion rotation = RotationQuaternion.identity;

        /// <summary>
        /// Name of the shader used in this component.
        /// </summary>
        private string shaderName = "Particles/Additive";

        /// <summary>
        /// Name of the texture used on the surface of the mesh.
        /// </summary>
        private string textureName = "Common/Textures/WhitePixel";

        /// <summary>
        /// Label color.
        /// </summary>
        [ExposedMember]
        public Color labelColor = new Color(0.263f, 0.416f, 0.518f, 0.85f);

        /// <summary>
        /// Class to contain label information.
        /// </summary>
        private class GridLabel : AbstractObject
        {
            /// <summary>
            /// Text label created under the grid's master GameObject; it changes only through the
            /// ManualUpdate calls in PostCameraUpdate.
            /// </summary>
            private Label label;

            /// <summary>
            /// Parent reference.
            /// </summary>
            private WeakReference _parent;

            /// <summary>
            /// Name of the grid label.
            /// </summary>
            private string name = "Unknown";

            /// <summary>
            /// Position of the grid label in the grid's parent's coordinate system.
            /// </summary>
            private UnityEngine.Vector3 position = UnityEngine.Vector3.zero;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="position">Position.</param>
            /// <param name="name">Name.</param>
            /// <param name="grid">Parent.</param>
            public GridLabel(UnityEngine.Vector3 position, string name, RadialGrid grid)
            {
                this.position = position;
                this.name = name;
                // The grid is held through a WeakReference so a label does not keep its grid
                // alive; the parent property yields null once the grid is collected.
                this._parent = new WeakReference(grid);
                // Reads parent.masterGameObject, so the grid must have run CreateMeshes first;
                // both constructors do that before Parse creates any label.
                label = new Label(name, parent.masterGameObject.transform);
                label.updateManuallyOnly = true;
                label.ChangeFont("HelveticaNeueBold 14");
            }

            /// <summary>
            /// Get the parent grid, will NULL-reference if it does not exist.
            /// </summary>
            private RadialGrid parent
            {
                get
                {
                    return (RadialGrid)_parent.Target;
                }
            }

            /// <summary>
            /// Post-camera-update.
            /// </summary>
            /// <param name="explorerCamera">Camera.</param>
            public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
            {
                // The position is assigned before the shown check, so a hidden label still tracks
                // its point.
                this.label.position = (Vector3d)position;
                if (!parent.shown)
                {
                    // Hiding clears the text and pushes that state through ManualUpdate, because
                    // the label is not updated any other way.
                    label.DisableRender();
                    label.guiText.text = string.Empty;
                    label.ManualUpdate(explorerCamera);
                    return;
                }
                label.EnableRender();
                Rect viewport = explorerCamera.pixelViewport;
                UnityEngine.Camera camera = Application.Get().primaryCamera;

                // Find the location of the label in camera space so we can force to the center if it's close enough to view center, or too close to the camera.
                UnityEngine.Vector3 positionTransformed;
                Double distance;
                float distanceDiscarded, magnitudeDiscarded;
                // Converts the double-precision position, taken against the camera's
                // transformOrigin, into a float point for the Unity camera; distanceDiscarded is
                // kept for the occlusion test below.
                WorldTransform.Transform((Vector3d)position, explorerCamera.transformOrigin, out positionTransformed, out distance, out distanceDiscarded, out magnitudeDiscarded);
                UnityEngine.Vector3 viewportPoint = camera.WorldToViewportPoint(positionTransformed);

                // Implement a threshold. 1.5 pixel distance is about all the margin allowed in and still have the system selection pick work.
                // Getting at system pick output is not possible through this interface, so give slight margins with 1.5 instead of 2.
                if (UnityEngine.Mathf.Abs(viewportPoint.x - 0.5f) <= 1.5f / viewport.width && UnityEngine.Mathf.Abs(viewportPoint.y - 0.5f) <= 1.5f / viewport.height)
                {
                    // Example: with a 1000-pixel-wide viewport the x tolerance is 1.5 / 1000 =
                    // 0.0015, so a label at x = 0.5012 snaps to 0.5.
                    viewportPoint.x = 0.5f;
                    viewportPoint.y = 0.5f;
                }

                // Find out if a SystemObject at this screen position is closer than this label or not.  We make it so UI doesn't draw over bodies that should appear in front, as
                // dictated by a raycast test.
                SystemObject pickedObject;
                UnityEngine.Vector3 viewportSpaceIntersection;
                // The label is hidden only when the pick hits a SystemObject and the hit lies
                // nearer than the label's own distance; a miss leaves the label visible.
                if (explorerCamera.ViewportPick(viewportPoint, out viewportSpaceIntersection, out pickedObject) && viewportSpaceIntersection.magnitude < distanceDiscarded)
                {
                    label.DisableRender();
                    label.guiText.text = string.Empty;
                    label.ManualUpdate(explorerCamera);
                    return;
                }

                // Text, screen position and color are rewritten on each shown frame, so a change
                // to labelColor appears on the next update.
                label.isActive = true;
                label.displayText = name;
                label.normalizedScreenPosition = viewportPoint;
                label.additionalText = null;
                label.color = parent.labelColor;

                // Force the label to update position now so objects parented to it (like Lines) update in the same frame
                label.ManualUpdate(explorerCamera);
            }
        }

        /// <summary>
        /// Array of labels.
        /// </summary>
        private GridLabel[] labels = new GridLabel[0];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="id">Id.</param>
        /// <param name="circularSegments">Segments of the circular grid lines, must be odd and >= 3.</param>
        /// <param name="radialSegments">Number of circular grid lines.</param>
        /// <param name="spokeCount">Number of radial grid lines.</param>
        /// <param name="step">Distance between spherical grid lines.</param>
        /// <param name="thickness">Line thickness of the spherical grid lines.</param>
        /// <param name="spokeThickness">Thickness of the spokes.</param>
        public RadialGrid(SystemObject parent, string id, int circularSegments, int radialSegments, int spokeCount, Double step, Double thickness, Double spokeThickness) : base(parent, id)
        {
            this._circularSegments = circularSegments;
            this._radialSegments = radialSegments;
            this._spokeCount = spokeCount;
            this._step = step;
            this._thickness = thickness;
            this._spokeThickness = spokeThickness;
            // The mesh build runs after all shape fields are set, because CreateMeshes sizes every
            // buffer from them.
            CreateMeshes();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="id">Id.</param>
        /// <param name="circularSegments">Segments of the circular grid lines, must be odd and >= 3.</param>
        /// <param name="radialSegments">Number of circular grid lines.</param>
        /// <param name="spokeCount">Number of radial grid lines.</param>
        /// <param name="step">Distance between spherical grid lines.</param>
        /// <param name="thickness">Line thickness of the spherical grid lines.</param>
        /// <param name="spokeThickness">Thickness of the spokes.</param>
        /// <param name="shaderName">Name of the shader.</param>
        /// <param name="textureName">Name of the texture.</param>
        public RadialGrid(SystemObject parent, string id, int circularSegments, int radialSegments, int spokeCount, Double step, Double thickness, Double spokeThickness, string shaderName, string textureName) : base(parent, id)
        {
            this._circularSegments = circularSegments;
            this._radialSegments = radialSegments;
            this._spokeCount = spokeCount;
            this._step = step;
            this._thickness = thickness;
            this._spokeThickness = spokeThickness;
            // Shader and texture names are stored before CreateMeshes, which creates each material
            // from them.
            this.shaderName = shaderName;
            this.textureName = textureName;
            CreateMeshes();
        }

        /// <summary>
        /// Type name accessor.
        /// </summary>
        /// <returns>Type as a string.</returns>
        public override String TypeName()
        {
            return "RadialGrid";
        }

        /// <summary>
        /// Number of segments in circular grid line.
        /// </summary>
        [ExposedMember]
        public Int32 circularSegments
        {
            get
            {
                return _circularSegments;
            }
            set
            {
                // The rebuild runs only on a real change. A new circularSegments keeps the
                // GameObjects and rebuilds only the vertex and index buffers, because the mesh
                // count does not depend on it.
                if (_circularSegments != value)
                {
                    _circularSegments = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Number of radial segments of grid line (per spoke).
        /// </summary>
        [ExposedMember]
        public Int32 radialSegments
        {
            get
            {
                return _radialSegments;
            }
            set
            {
                if (_radialSegments != value)
                {
                    // Changing the ring count changes meshCount, so CreateMeshes destroys and
                    // recreates every per-mesh GameObject.
                    _radialSegments = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Number of spoke lines.
        /// </summary>
        [ExposedMember]
        public Int32 spokeCount
        {
            get
            {
                return _spokeCount;
            }
            set
            {
                if (_spokeCount != value)
                {
                    // Like radialSegments, this changes meshCount and so recreates all mesh
                    // objects.
                    _spokeCount = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Step (distance between circular grid lines).
        /// </summary>
        [ExposedMember]
        public double step
        {
            get
            {
                return _step;
            }
            set
            {
                if (_step != value)
                {
                    _step = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Start distance of circumference lines.  Overrides step.
        /// </summary>
        [ExposedMember]
        public double start
        {
            get
            {
                return _start;
            }
            set
            {
                if (_start != value)
                {
                    // A nonzero start puts ring i at start + i * step. A start of 0 puts the first
                    // ring at step instead.
                    _start = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Thickness of circular grid line.
        /// </summary>
        [ExposedMember]
        public double thickness
        {
            get
            {
                return _thickness;
            }
            set
            {
                if (_thickness != value)
                {
                    _thickness = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Thickness of spoke lines.
        /// </summary>
        [ExposedMember]
        public double spokeThickness
        {
            get
            {
                return _spokeThickness;
            }
            set
            {
                if (_spokeThickness != value)
                {
                    _spokeThickness = value;
                    CreateMeshes();
                }
            }
        }

        /// <summary>
        /// Create the mesh for circular grid line.
        /// </summary>
        private void CreateMeshes()
        {
            // gameObjects is read only when masterGameObject exists, since it is null before the
            // first call. Objects are rebuilt on first use or when the ring-plus-spoke count has
            // changed.
            if (masterGameObject == null || gameObjects.Length != _radialSegments + _spokeCount)
            {
                if (masterGameObject != null)
                {
                    // Old per-mesh objects are destroyed but the master GameObject is reused, so
                    // labels parented to it survive a rebuild.
                    for (int i = 0; i < meshes.Length; ++i)
                    {
                        UnityEngine.GameObject.Destroy(renderers[i].material);
                        UnityEngine.GameObject.Destroy(renderers[i]);
                        UnityEngine.GameObject.Destroy(meshes[i]);
                        UnityEngine.GameObject.Destroy(meshFilters[i]);
                        UnityEngine.GameObject.Destroy(gameObjects[i]);
                    }
                }
                else
                {
                    // Reads parent.gameObject, so the parent SystemObject must already have its
                    // GameObject when the grid is constructed.
                    masterGameObject = new GameObject(parent.gameObject.name + " Grid");
                }
                meshCount = _radialSegments + _spokeCount;
                gameObjects = ArrayUtil<GameObject>.Create(meshCount);
                meshFilters = ArrayUtil<MeshFilter>.Create(meshCount);
                meshes = ArrayUtil<Mesh>.Create(meshCount);
                renderers = ArrayUtil<MeshRenderer>.Create(meshCount);
                vertices = ArrayUtil<UnityEngine.Vector3[]>.Create(meshCount);
                uvs = ArrayUtil<UnityEngine.Vector2[]>.Create(meshCount);
                normals = ArrayUtil<UnityEngine.Vector3[]>.Create(meshCount);
                colors = ArrayUtil<Color[]>.Create(meshCount);
                indices = ArrayUtil<int[]>.Create(meshCount);

                for (int i = 0; i < meshCount; ++i)
                {
                    gameObjects[i] = new GameObject(i.ToString());
                    gameObjects[i].transform.parent = masterGameObject.transform;
                    meshFilters[i] = gameObjects[i].AddComponent<MeshFilter>();
                    // Reading MeshFilter.mesh gives the filter's own mesh instance, which is kept
                    // in meshes for direct writes.
                    meshes[i] = meshFilters[i].mesh;
                    renderers[i] = gameObjects[i].AddComponent<MeshRenderer>();
                    // Each renderer gets its own new Material, so PostCameraUpdate can set the
                    // tint per mesh. Shader.Find and Resources.Load resolve the names in
                    // shaderName and textureName.
                    renderers[i].material = new Material(Shader.Find(shaderName));
                    renderers[i].material.mainTexture = Resources.Load(textureName) as Texture;
                }
            }
            // A ring has one strip of circularSegments + 2 vertices per gap between spokes, with
            // outer-edge vertices at even offsets and inner-edge vertices at odd offsets. Example:
            // 27 segments and 4 spokes give 15 outer and 14 inner vertices per strip, so 29 * 4 =
            // 116 per ring.
            for (int i = 0; i < _radialSegments; ++i)
            {
                vertices[i] = new UnityEngine.Vector3[(_circularSegments + 2) * _spokeCount];
                uvs[i] = new UnityEngine.Vector2[vertices[i].Length];
                // Only the first 2 * circularSegments entries are written; the rest keep the zero
                // default of a new array, so every uv is zero.
                for (int j = 0; j < _circularSegments; ++j)
                {
                    uvs[i][j * 2] = UnityEngine.Vector2.zero;
                    uvs[i][j * 2 + 1] = UnityEngine.Vector2.zero;
                }
                normals[i] = new UnityEngine.Vector3[vertices[i].Length];
                for (int j = 0; j < vertices[i].Length; ++j)
                {
                    normals[i][j] = UnityEngine.Vector3.up;
                }
                colors[i] = new Color[vertices[i].Length];
                for (int j = 0; j < vertices[i].Length; ++j)
                {
                    colors[i][j] = Color.gray;
                }
                // Each strip is a zigzag of circularSegments triangles, so a ring needs spokeCount
                // * circularSegments * 3 indices, and strip j starts at 3 * circularSegments * j.
                indices[i] = new Int32[_spokeCount * _circularSegments * 3];
                for (int j = 0; j < _spokeCount; ++j)
                {
                    // Each k adds the triangle (2k+2, 2k+1, 2k) and, on every k but the last,
                    // (2k+1, 2k+2, 2k+3), which totals circularSegments triangles only when the
                    // count is odd. Example for 3: k=0 adds (2,1,0) and (1,2,3), and k=1 adds
                    // (4,3,2).
                    for (int k = 0; k < (_circularSegments + 1) / 2; ++k)
                    {
                        indices[i][3 * _circularSegments * j + k * 6] = (_circularSegments + 2) * j + 2 * k + 2;
                        indices[i][3 * _circularSegments * j + k * 6 + 1] = (_circularSegments + 2) * j + 2 * k + 1;
                        indices[i][3 * _circularSegments * j + k * 6 + 2] = (_circularSegments + 2) * j + 2 * k;
                        // The last k has no further outer vertex to close a second triangle;
                        // without this check its writes would run past this strip's slots.
                        if (k < (_circularSegments + 1) / 2 - 1)
                        {
                            indices[i][3 * _circularSegments * j + k * 6 + 3] = (_circularSegments + 2) * j + 2 * k + 1;
                            indices[i][3 * _circularSegments * j + k * 6 + 4] = (_circularSegments + 2) * j + 2 * k + 2;
                            indices[i][3 * _circularSegments * j + k * 6 + 5] = (_circularSegments + 2) * j + 2 * k + 3;
                        }
                    }
                }
                // Vertices are assigned before triangles because Unity rejects triangle indices
                // beyond the current vertex count. The positions are still zero here until
                // PostCameraUpdate fills them.
                meshes[i].vertices = vertices[i];
                meshes[i].uv = uvs[i];
                meshes[i].normals = normals[i];
                meshes[i].colors = colors[i];
                meshes[i].triangles = indices[i];
            }
            // Each spoke is a quad of four vertices, split into triangles (0,2,3) and (0,3,1).
            // Vertices 0 and 1 sit on the innermost ring's inner edge and 2 and 3 on the outermost
            // ring's outer edge.
            for (int i = 0; i < spokeCount; ++i)
            {
                int k = i + _radialSegments;
                vertices[k] = new UnityEngine.Vector3[4];
                uvs[k] = new UnityEngine.Vector2[4];
                normals[k] = new UnityEngine.Vector3[4];
                colors[k] = new Color[4];
                indices[k] = new Int32[6];
                for (int j = 0; j < 4; ++j)
                {
                    uvs[k][j] = UnityEngine.Vector2.zero;
                    normals[k][j] = UnityEngine.Vector3.up;
                    colors[k][j] = Color.gray;
                }
                indices[k][0] = 0;
                indices[k][1] = 2;
                indices[k][2] = 3;
                indices[k][3] = 0;
                indices[k][4] = 3;
                indices[k][5] = 1;
                meshes[k].vertices = vertices[k];
                meshes[k].uv = uvs[k];
                meshes[k].normals = normals[k];
                meshes[k].colors = colors[k];
                meshes[k].triangles = indices[k];
            }
        }

        /// <summary>
        /// Point the grid lines as if a ray from the parent origin directed towards the target.
        /// </summary>
        /// <param name="target">Pointing target.</param>
        [ExposedFunction]
        public void RotateTo(SystemObject target)
        {
            // The local grid lies in the XY plane with normal +Z. Crossing +Z with the direction
            // to the target gives an axis perpendicular to both, and turning +Z onto it makes the
            // grid plane contain that direction.
            Ranger.Vector3 parentAxis = Ranger.Vector3.Cross(new Ranger.Vector3(0.0, 0.0, 1.0), (Ranger.Vector3)(target.worldPosition - parent.worldPosition).normalized);
            // A zero cross product, as when the target lies straight along the Z axis, leaves no
            // axis, so the rotation falls back to identity. With faceCamera true, PostCameraUpdate
            // overwrites rotation each frame anyway.
            if (parentAxis.any)
            {
                rotation = RotationQuaternion.FromToRotation(new Ranger.Vector3(0.0, 0.0, 1.0), parentAxis);
            }
            else
            {
                rotation = RotationQuaternion.identity;
            }
        }

        /// <summary>
        /// Parse a RadialGrid.
        /// </summary>
        /// <param name="rootElem">Element representing the object.</param>
        /// <param name="parentSystemObject">Parent system object.</param>
        /// <returns>Parsed system object.</returns>
        public new static RadialGrid Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            string id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
            int radialSegments = XmlParser.ParseIntAttribute("radialSegments", rootElem, 5);
            int circularSegments = XmlParser.ParseIntAttribute("circularSegments", rootElem, 27);
            int spokeCount = XmlParser.ParseIntAttribute("spokes", rootElem, 4);
            double step = XmlParser.ParseDoubleAttribute("step", rootElem, 9.4605284e+15);
            double thickness = XmlParser.ParseDoubleAttribute("thickness", rootElem, 9.4605284e+12);
            // spokeThickness defaults to the thickness just parsed.
            double spokeThickness = XmlParser.ParseDoubleAttribute("spokeThickness", rootElem, thickness);
            // Rejects a null parent, circularSegments that are even or below 3 (the index layout
            // in CreateMeshes needs them odd and at least 3), no rings, a non-positive step and
            // zero thickness. spokeCount is not checked.
            if (parentSystemObject != null && circularSegments > 2 && circularSegments % 2 != 0 && radialSegments > 0 && step > 0.0 && thickness != 0.0)
            {
                RadialGrid ret = new RadialGrid(parentSystemObject, id, circularSegments, radialSegments, spokeCount, step, thickness, spokeThickness);
                // The instance Parse then reads the remaining attributes and labels and rebuilds
                // the meshes.
                ret.Parse(rootElem);
                return ret;
            }
            throw new ApplicationException("Invalid parameter while trying to create a RadialGrid");
        }

        /// <summary>
        /// Parse.
        /// </summary>
        /// <param name="rootElem">Root element.</param>
        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                this.color = XmlParser.ParseColorAttribute("color", rootElem, this.color);
                this.neverSuppress = XmlParser.ParseBoolAttribute("neverSuppress", rootElem, this.neverSuppress);
                this.faceCamera = XmlParser.ParseBoolAttribute("faceCamera", rootElem, this.faceCamera);
                // Unlike the other attributes, a missing rotation resets to identity instead of
                // keeping the current value.
                this.rotation = XmlParser.ParseRangerQuaternionAttribute("rotation", rootElem, RotationQuaternion.identity);
                this.labelColor = XmlParser.ParseColorAttribute("labelColor", rootElem, this.labelColor);

                // Each label element adds one GridLabel from its position and text attributes.
                // Labels are appended, so parsing again adds to the existing ones.
                if (rootElem.HasElem("label"))
                {
                    foreach (XmlElement labelElem in rootElem["label"])
                    {
                        UnityEngine.Vector3 pos = XmlParser.ParseVector3Attribute("position", labelElem, UnityEngine.Vector3.zero);
                        string name = XmlParser.ParseStringAttribute("text", labelElem, String.Empty);
                        ArrayUtil<GridLabel>.Add(ref this.labels, new GridLabel(pos, name, this));
                    }
                }
                
                base.Parse(rootElem);

                // With unchanged counts, this rebuild refreshes only the vertex and index buffers.
                CreateMeshes();
            }
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        /// <param name="disposing">Disposing flag.</param>
        protected override void Dispose(bool disposing)
        {
            // Unity objects are destroyed whether or not disposing is true; the managed arrays and
            // the labels are released only when disposing.
            if (!disposed)
            {
                if (this.masterGameObject != null && this.gameObjects != null)
                {
                    for (int i = 0; i < gameObjects.Length; ++i)
                    {
                        UnityEngine.GameObject.Destroy(renderers[i].material);
                        UnityEngine.GameObject.Destroy(renderers[i]);
                        UnityEngine.GameObject.Destroy(meshes[i]);
                        UnityEngine.GameObject.Destroy(meshFilters[i]);
                        UnityEngine.GameObject.Destroy(gameObjects[i]);
                    }
                    UnityEngine.GameObject.Destroy(this.masterGameObject);
                }
                if (disposing)
                {
                    this.meshFilters = null;
                    this.meshes = null;
                    this.renderers = null;
                    this.vertices = null;
                    this.uvs = null;
                    this.normals = null;
                    this.colors = null;
                    this.indices = null;
                    foreach (GridLabel label in labels)
                    {
                        label.Dispose();
                    }
                    this.labels = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Post-camera-update.
        /// </summary>
        /// <param name="explorerCamera">Camera.</param>
        public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
            // The grid follows the camera's orbit-line setting. It is also hidden when the parent
            // is not animating, is suppressed for this camera, or has rendering off, and
            // neverSuppress overrides all of these.
            bool showOrbits = explorerCamera.settings.doShowOrbitLines;
            shown = false;
            if (!parent.animationIsActive)
            {
                showOrbits = false;
            }
            if (parent.isSuppressed[explorerCamera] || !doRender)
            {
                showOrbits = false;
            }
            if (showOrbits || neverSuppress)
            {
                shown = true;
                if (faceCamera)
                {
                    // Copies the camera rotation, so the grid plane, built with normal +Z, turns
                    // with the camera each frame.
                    rotation = new RotationQuaternion(explorerCamera.rotation.w, explorerCamera.rotation.x, explorerCamera.rotation.y, explorerCamera.rotation.z);
                }
                // Example: start 0, step 10 and thickness 2 put ring 0 between radii 9 and 11 and
                // ring 1 between 19 and 21.
                double workingAmount = _start == 0.0 ? _step : _start;
                // Example: 4 spokes leave pi / 2 radians between spokes, and each arc of a ring
                // fills one such gap.
                Double angleBetweenSpokes = 2.0 * Math.PI / _spokeCount;
                Double spokeAngle = 0.0;
                UnityEngine.Vector3 transformedVertex = UnityEngine.Vector3.zero;
                for (int i = 0; i < radialSegments; ++i)
                {
                    renderers[i].enabled = true;
                    Double innerDistance = workingAmount - _thickness / 2.0f;
                    Double outerDistance = workingAmount + _thickness / 2.0f;
                    // At angle asin(spokeThickness / r), a point at radius r lies spokeThickness
                    // off the spoke's centre line. The spoke quads use the same angle, so each arc
                    // ends flush with their edges. The ratio must stay within [-1, 1], beyond
                    // which Math.Asin returns NaN, so spokeThickness must stay below the inner
                    // radius.
                    Double innerSpokeAngle = Math.Asin(_spokeThickness / innerDistance);
                    Double outerSpokeAngle = Math.Asin(_spokeThickness / outerDistance);
                    Double innerAngleToSpend = angleBetweenSpokes - 2.0 * innerSpokeAngle;
                    Double outerAngleToSpend = angleBetweenSpokes - 2 * outerSpokeAngle;
                    // The inner edge has one vertex fewer than the outer edge and so one interval
                    // fewer, and both edges span from their spoke angle to angleBetweenSpokes
                    // minus it. Example with 27 segments: 13 inner and 14 outer intervals.
                    Double innerAnglePerSegment = innerAngleToSpend / ((_circularSegments + 1) / 2 - 1);
                    Double outerAnglePerSegment = outerAngleToSpend / ((_circularSegments + 1) / 2);
                    spokeAngle = 0.0;
                    Double transformedDistance;
                    float discarded, discarded2;
                    for (int j = 0; j < _spokeCount; ++j)
                    {
                        // k runs over the outer vertices. The inner vertex for the same k is
                        // written only while k is below the inner count, matching the even and odd
                        // slots laid out in CreateMeshes.
                        for (int k = 0; k < (_circularSegments + 1) / 2 + 1; ++k)
                        {
                            // The point is built in the local XY plane, rotated, offset by the
                            // parent's world position, then converted against the camera's
                            // transformOrigin into a float vertex.
                            Ranger.Vector3 calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (outerDistance * new Ranger.Vector3(Math.Cos(spokeAngle + outerSpokeAngle + outerAnglePerSegment * k), Math.Sin(spokeAngle + outerSpokeAngle + outerAnglePerSegment * k), 0.0));
                            WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                            vertices[i][(_circularSegments + 2) * j + 2 * k] = transformedVertex;
                            if (k < (_circularSegments + 1) / 2)
                            {
                                calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (innerDistance * new Ranger.Vector3(Math.Cos(spokeAngle + innerSpokeAngle + innerAnglePerSegment * k), Math.Sin(spokeAngle + innerSpokeAngle + innerAnglePerSegment * k), 0.0));
                                WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                                vertices[i][(_circularSegments + 2) * j + 2 * k + 1] = transformedVertex;
                            }
                        }
                        spokeAngle += angleBetweenSpokes;
                    }
                    // _TintColor is set each frame, so a color change applies without a rebuild.
                    renderers[i].material.SetColor("_TintColor", color);
                    meshes[i].vertices = vertices[i];
                    meshes[i].uv = uvs[i];
                    meshes[i].normals = normals[i];
                    meshes[i].colors = colors[i];
                    meshes[i].triangles = indices[i];
                    meshes[i].vertices = vertices[i];
                    // Bounds are recalculated because the vertices move every frame; stale bounds
                    // would make Unity cull by the old positions.
                    meshes[i].RecalculateBounds();
                    workingAmount += _step;
                }
                // Spokes run from the inner edge of the first ring to the outer edge of the last.
                // Example: start 0, 5 rings, step 10 and thickness 2 give 9 and 5 * 10 + 1 = 51;
                // with start 15 they give 14 and 15 + 4 * 10 + 1 = 56.
                Double lastInnerDistance = _start == 0.0 ? _step - _thickness / 2.0 : _start - _thickness / 2.0;
                Double lastOuterDistance = _start == 0.0 ? _radialSegments * _step + _thickness / 2.0 : _start + (_radialSegments - 1) * _step + _thickness / 2.0;
                // The half-angles are taken at both spoke ends, so the quad lies spokeThickness to
                // each side of its centre line at either end.
                Double lastInnerSpokeAngle = Math.Asin(_spokeThickness / lastInnerDistance);
                Double lastOuterSpokeAngle = Math.Asin(_spokeThickness / lastOuterDistance);
                spokeAngle = 0.0;
                for (int j = 0; j < spokeCount; ++j)
                {
                    Double transformedDistance;
                    float discarded, discarded2;
                    int k = _radialSegments + j;
                    // The order of vertices 0 to 3 (inner at minus, inner at plus, outer at minus,
                    // outer at plus) must match the index pattern set in CreateMeshes.
                    Ranger.Vector3 calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (lastInnerDistance * new Ranger.Vector3(Math.Cos(spokeAngle - lastInnerSpokeAngle), Math.Sin(spokeAngle - lastInnerSpokeAngle)));
                    WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                    vertices[k][0] = transformedVertex;
                    calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (lastInnerDistance * new Ranger.Vector3(Math.Cos(spokeAngle + lastInnerSpokeAngle), Math.Sin(spokeAngle + lastInnerSpokeAngle)));
                    WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                    vertices[k][1] = transformedVertex;
                    calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (lastOuterDistance * new Ranger.Vector3(Math.Cos(spokeAngle - lastOuterSpokeAngle), Math.Sin(spokeAngle - lastOuterSpokeAngle)));
                    WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                    vertices[k][2] = transformedVertex;
                    calculatedCoordinate = (Ranger.Vector3)parent.worldPosition + rotation * (lastOuterDistance * new Ranger.Vector3(Math.Cos(spokeAngle + lastOuterSpokeAngle), Math.Sin(spokeAngle + lastOuterSpokeAngle)));
                    WorldTransform.Transform((Vector3d)calculatedCoordinate, explorerCamera.transformOrigin, out transformedVertex, out transformedDistance, out discarded, out discarded2);
                    vertices[k][3] = transformedVertex;
                    renderers[k].material.SetColor("_TintColor", color);
                    meshes[k].vertices = vertices[k];
                    meshes[k].uv = uvs[k];
                    meshes[k].normals = normals[k];
                    meshes[k].colors = colors[k];
                    meshes[k].triangles = indices[k];
                    meshes[k].vertices = vertices[k];
                    meshes[k].RecalculateBounds();
                    renderers[k].enabled = true;
                    spokeAngle += angleBetweenSpokes;
                }
            }
            else
            {
                // Only the renderers are turned off; the vertex buffers keep their last positions
                // until the next shown frame rewrites them.
                for (int i = 0; i < meshCount; ++i)
                {
                    renderers[i].enabled = false;
                }
            }
        }
    }
}
