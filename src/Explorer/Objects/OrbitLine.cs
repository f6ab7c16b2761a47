/*
 * Draws the parent object's orbit as a camera-facing ribbon mesh with two vertices per sample
 * point. Each camera update decides whether the line should show and eases a per-camera alpha.
 * While that alpha stays visible, it picks the body being orbited by strongest gravitational pull
 * and builds an osculating orbit from the relative position and velocity. It then samples the
 * ellipse or hyperbola into camera-relative points and widens each point to a fixed pixel width.
 * Parse builds a line from XML attributes.
 */
using System;

using UnityEngine;

using Common.Xml;

using EcmaScript;

using Explorer.Camera;

namespace Explorer.Objects
{
    public class OrbitLine : Component
    {
        /// <summary>
        /// Alpha is kept per camera and indexed by the camera object.
        /// </summary>
        private DependentState<float>       alpha;

        /// <summary>
        /// Set by the constructor, and CreateMesh sizes every mesh array from this value.
        /// </summary>
        private int _segments = 90;
        [ExposedMember]
        public int segments
        {
            get { return _segments; }
            set { _segments = value; }
        }

        [ExposedMember]
        public float maxAlpha = 0.4f;
        [ExposedMember]
        public float fadeSpeed = 10.0f;
        [ExposedMember]
        public UnityEngine.Color color = UnityEngine.Color.white;

        [ExposedMember]
        public bool neverSuppress;
        /// <summary>
        /// When set, FindOrbitParent returns the parent's parent without the gravity search.
        /// </summary>
        [ExposedMember]
        public bool onlyOrbitParent;
        /// <summary>
        /// Turns off the cutoff that hides the line when the camera is close to the body.
        /// </summary>
        [ExposedMember]
        public bool neverTooClose;

        /// <summary>
        /// A custom mass that the orbiting object uses to orbit its parent.
        /// Olny used if strictly greater than 0.0.
        /// </summary>
        [ExposedMember]
        public double parentMass;

        /// <summary>
        /// Recomputed from the current state vector on each update while the line is visible.
        /// </summary>
        private OsculatingOrbit orbit;

        private WeakSystemObject _orbitParent;
        private SystemObject orbitParent
        {
            get { return _orbitParent; }
            set { _orbitParent = value; }
        }

        #region Mesh Components

        private GameObject  gameObject;
        private MeshFilter  meshFilter;
        private Mesh        mesh;
        private MeshRenderer    renderer;

        private Vector3[]   vertices;

        #endregion

        #region Construction and Destruction

        public OrbitLine(SystemObject parent, string id, int segments) : base(parent, id)
        {
            this._segments = segments;

            this.alpha = new DependentState<float>(0.0f);

            orbit = new OsculatingOrbit();

            // Uses an additive particle shader and a gradient texture when none are given.
            CreateMesh("Particles/Additive", "Common/Textures/GradientBarAsymmetric");
        }

        public OrbitLine(SystemObject parent, string id, int segments, string shaderName, string textureName) : base(parent, id)
        {
            this._segments = segments;

            this.alpha = new DependentState<float>(0.0f);

            orbit = new OsculatingOrbit();

            CreateMesh(shaderName, textureName);
        }

        public override string TypeName()
        {
            return "OrbitLine";
        }

        private void CreateMesh(string shaderName, string textureName)
        {
            gameObject = new GameObject(parent.gameObject.name + " Orbit Line");
            meshFilter = gameObject.AddComponent<MeshFilter>();
            mesh = meshFilter.mesh;
            renderer = gameObject.AddComponent<MeshRenderer>();

            renderer.material = new Material(Shader.Find(shaderName));
            renderer.material.mainTexture = Resources.Load(textureName) as Texture;

            // Two vertices per sample, one on each side of the line. With 4 segments there are 5
            // samples and 10 vertices.
            vertices = new Vector3[(segments + 1) * 2];

            Vector2[] uvs = new Vector2[vertices.Length];
            for (int n = 0; n < segments + 1; ++n)
            {
                // u runs from 0 to 1 along the line, and v is 0 on one edge and 1 on the other.
                uvs[n * 2] = new Vector2((float)n / (float)segments, 0.0f);
                uvs[n * 2 + 1] = new Vector2((float)n / (float)segments, 1.0f);
            }

            Vector3[] normals = new Vector3[vertices.Length];
            for (int n = 0; n < vertices.Length; ++n)
                normals[n] = Vector3.zero;

            Color[] colors = new Color[vertices.Length];
            for (int n = 0; n < vertices.Length; ++n)
                colors[n] = Color.gray;

            // Each segment is a quad of two triangles. For n = 0 that is (0,2,1) and (1,2,3). The
            // array holds six more entries than are filled, and those stay 0, giving degenerate
            // triangles that draw nothing.
            int[] triangles = new int[(segments + 1) * 2 * 3];
            for (int n = 0; n < segments; ++n)
            {
                triangles[n * 6] = n * 2;
                triangles[n * 6 + 1] = (n + 1) * 2;
                triangles[n * 6 + 2] = n * 2 + 1;

                triangles[n * 6 + 3] = n * 2 + 1;
                triangles[n * 6 + 4] = (n + 1) * 2;
                triangles[n * 6 + 5] = (n + 1) * 2 + 1;
            }

            // Vertex positions are still all zero here. Real positions are written in
            // PostCameraUpdate.
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.normals = normals;
            mesh.colors = colors;
            mesh.triangles = triangles;
        }

        public static OrbitLine Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            int segments = XmlParser.ParseIntAttribute("segments", rootElem, 90);
            // Returns null when there is no parent or when segments is 3 or fewer, and the default
            // is 90.
            if ((parentSystemObject == null) || (segments <= 3))
                return null;

            OrbitLine orbitLine = new OrbitLine(parentSystemObject, id, segments);
            orbitLine.Parse(rootElem);
            return orbitLine;
        }

        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                // Each attribute falls back to the current field value, so a missing attribute
                // keeps the defaults.
                this.color = XmlParser.ParseColorAttribute("color", rootElem, this.color);

                this.maxAlpha = XmlParser.ParseFloatAttribute("maxAlpha", rootElem, this.maxAlpha);
                this.fadeSpeed = XmlParser.ParseFloatAttribute("fadeSpeed", rootElem, this.fadeSpeed);

                this.neverSuppress = XmlParser.ParseBoolAttribute("neverSuppress", rootElem, this.neverSuppress);
                this.onlyOrbitParent = XmlParser.ParseBoolAttribute("onlyOrbitParent", rootElem, this.onlyOrbitParent);
                this.neverTooClose = XmlParser.ParseBoolAttribute("neverTooClose", rootElem, this.neverTooClose);

                this.parentMass = XmlParser.ParseDoubleAttribute("parentMass", rootElem, this.parentMass);

                base.Parse(rootElem);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                GameObject.Destroy(renderer);
                GameObject.Destroy(mesh);
                GameObject.Destroy(meshFilter);
                GameObject.Destroy(gameObject);

                if (disposing)
                {
                    orbitParent = null;
                    vertices = null;
                    alpha = null;
                    orbit = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
            // A right-eye stereo camera reads and writes its left partner's alpha, so both eyes
            // fade together.
            Explorer.Camera.Camera parameterCamera = ((explorerCamera.isUsingStereoscopic) && (!explorerCamera.isLeftEye)) ? explorerCamera.stereoPartner : explorerCamera;
            float deltaTime = Common.Time.DeltaTimeManager.dt;

            bool shouldBeOn = explorerCamera.settings.doShowOrbitLines;

            if (parent.animationIsActive == false)
                shouldBeOn = false;

            // Disabled rendering or suppression for this camera hides the line. The next test also
            // hides it within max(60 × systemRadius, currentSplineDistance): a radius of 1000 and
            // a spline distance of 50000 give 60000.
            if (doRender == false || parent.isSuppressed[explorerCamera] == true)
                shouldBeOn = false;

            // Don't draw when camera is inside parent's radial spline
            if ((!neverTooClose) && parent.realDistance[explorerCamera] <= Math.Max(parent.systemRadius * 60.0, parent.currentSplineDistance))
                shouldBeOn = false;

            float currentAlpha = alpha[parameterCamera];
            // neverSuppress forces the fade-in branch even when every test above said off.
            if (shouldBeOn || neverSuppress)
            {
                // An approachable body that is highlighted or selected fades to full alpha 1.0. An
                // unapproachable one fades to maxAlpha times disabledAlphaModifier, and any other
                // body fades to maxAlpha.
                if (!(!parent.isUnapproachable && (parent.isHighlighted[parameterCamera] || SelectionManager.Get().selected == parent)))
                {
                    float ratio = 1.0f;
                    if (parent.isUnapproachable)
                        currentAlpha = Mathf.Lerp(currentAlpha, maxAlpha * ratio * explorerCamera.settings.disabledAlphaModifier, fadeSpeed * deltaTime);
                    else
                        currentAlpha = Mathf.Lerp(currentAlpha, maxAlpha * ratio, fadeSpeed * deltaTime);
                }
                else
                    currentAlpha = Mathf.Lerp(currentAlpha, 1.0f, fadeSpeed * deltaTime);
            }
            else
                currentAlpha = Mathf.Lerp(currentAlpha, 0.0f, fadeSpeed * deltaTime);

            // Below 0.01 the renderer is turned off and no orbit or geometry is computed.
            if (currentAlpha > 0.01f)
            {
                orbitParent = FindOrbitParent();
                // Returns before alpha is stored, so this camera's alpha is not updated this
                // frame.
                if (orbitParent == null)
                {
                    renderer.enabled = false;
                    return;
                }
                else
                    renderer.enabled = true;

                // Uses the state vector relative to the orbited body. A positive parentMass
                // replaces that body's mass.
                orbit.UpdateFromStateVector(parent.worldPosition - orbitParent.worldPosition, parent.worldVelocity - orbitParent.worldVelocity, parentMass > 0.0 ? parentMass : orbitParent.objectMass);

                // With an invalid orbit the vertices are not recomputed, and the previous ones are
                // uploaded again.
                if (orbit.isValid)
                {
                    color.a = currentAlpha;
                    renderer.material.SetColor("_TintColor", color);

                    Vector3 localPoint = Vector3.zero;

                    double ignoreDouble;
                    float ignoreFloat0, ignoreFloat1;

                    Vector3d orbitParentPosition = orbitParent.worldPosition;

                    if (orbit.isCircular || orbit.isElliptical)
                    {
                        // Steps of 2π/segments start at orbit.theta. Sample n = segments lands
                        // back on the start and closes the loop, so 90 segments gives 4° steps.
                        double theta = (2.0 * Math.PI) / segments;

                        for (int n = 0; n < segments + 1; ++n)
                        {
                            double nTheta = n * theta + orbit.theta;
                            // Converted relative to the camera's transform origin, so a point's
                            // magnitude later is its distance from the camera.
                            WorldTransform.Transform(orbit.EllipticalRadialVectorFromGeometricAngle(nTheta) + orbitParentPosition, explorerCamera.transformOrigin, out localPoint, out ignoreDouble, out ignoreFloat0, out ignoreFloat1);
                            vertices[n * 2] = localPoint;
                        }
                    }
                    else if (orbit.isHyperbolic)
                    {
                        // The samples sweep from acos(1/e) to 2π − acos(1/e). An eccentricity of 2
                        // gives π/3 to 5π/3, with steps of (4π/3)/segments.
                        double nuAsymptote = Math.Acos(1.0 / orbit.eccentricity);
                        double deltaNu = (2.0 * Math.PI - 2.0 * nuAsymptote) / segments;
                        double currentNu = nuAsymptote;

                        for (int n = 0; n < segments + 1; ++n)
                        {
                            // The two end samples are nudged inward by 1e-5 of a step so that the
                            // exact limit angles are never evaluated.
                            if (n == 0)
                                WorldTransform.Transform(orbit.HyperbolicRadialVectorFromGeometricAngle(currentNu + (deltaNu * 0.00001)) + orbitParentPosition, explorerCamera.transformOrigin, out localPoint, out ignoreDouble, out ignoreFloat0, out ignoreFloat1);
                            else if (n == segments)
                                WorldTransform.Transform(orbit.HyperbolicRadialVectorFromGeometricAngle(currentNu - (deltaNu * 0.00001)) + orbitParentPosition, explorerCamera.transformOrigin, out localPoint, out ignoreDouble, out ignoreFloat0, out ignoreFloat1);
                            else
                                WorldTransform.Transform(orbit.HyperbolicRadialVectorFromGeometricAngle(currentNu) + orbitParentPosition, explorerCamera.transformOrigin, out localPoint, out ignoreDouble, out ignoreFloat0, out ignoreFloat1);

                            vertices[n * 2] = localPoint;
                            currentNu += deltaNu;
                        }
                    }

                    float viewportHeight = explorerCamera.pixelViewport.height;
                    float cameraFieldOfView = explorerCamera.fieldOfView;
                    // Captured before the loop because the first pass overwrites vertices[0]. Each
                    // pass reads vertices[(n+1)*2] before that vertex is overwritten.
                    Vector3 lastSegmentDirection = vertices[2] - vertices[0];
                    Vector3 forward = Vector3.right;
                    for (int n = 0; n < segments + 1; ++n)
                    {
                        // For the last sample, closed orbits reuse the first segment's direction,
                        // and hyperbolic orbits keep the previous segment's direction.
                        if (n < segments)
                            forward = vertices[(n + 1) * 2] - vertices[n * 2];
                        else if (orbit.isCircular || orbit.isElliptical)
                            forward = lastSegmentDirection;

                        Vector3 center = vertices[n * 2];
                        // Perpendicular both to the line's direction and to the camera-to-point
                        // vector, so the ribbon faces the camera.
                        Vector3 upward = Vector3.Cross(forward, center).normalized;
                        // A 1.5-pixel size turned into world units at this point's distance and
                        // applied on each side of the centre.
                        float width = CameraUtil.PixelSizeToWorldSize(viewportHeight, cameraFieldOfView, center.magnitude, 1.5f);

                        vertices[n * 2] = center + upward * width;
                        vertices[n * 2 + 1] = center - upward * width;
                    }
                }

                // Uploaded on every visible frame, and bounds are recalculated so culling follows
                // the moved vertices.
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
            }
            else
            {
                renderer.enabled = false;
            }

            alpha[parameterCamera] = currentAlpha;
        }

        /// <summary>
        /// Starts from the parent's parent and moves to any child, other than the orbiting body,
        /// whose pull is at least as strong. It then searches that child's children, stopping when
        /// a pass changes nothing. Equal pulls move the search downward. With onlyOrbitParent set,
        /// the parent's parent is returned directly.
        /// </summary>
        private SystemObject FindOrbitParent()
        {
            SystemObject candidate = null;
            SystemObject parentSystemObject = parent.parent;

            while (!onlyOrbitParent && parentSystemObject != candidate)
            {
                candidate = parentSystemObject;
                double candidateForce = GetGravityForce(candidate);

                foreach (SystemObject topCandidateCandidate in candidate.children)
                {
                    if (topCandidateCandidate == parent)
                        continue;

                    double topCandidateCandidateForce = GetGravityForce(topCandidateCandidate);
                    if (topCandidateCandidateForce >= candidateForce)
                    {
                        parentSystemObject = topCandidateCandidate;
                        candidateForce = topCandidateCandidateForce;
                    }
                }
            }

            return parentSystemObject;
        }

        private double GetGravityForce(SystemObject orbitParent)
        {
            double distance = (parent.worldPosition - orbitParent.worldPosition).magnitude;
            // Newton's law of gravitation. The constant matches G with distances in kilometres,
            // and it is used only to compare candidates.
            return 6.673e-20 * parent.objectMass * orbitParent.objectMass / (distance * distance);
        }
    }
}
