/*
 * Wraps a UnityEngine.GameObject with a named frame and pose, reads three lists of operators from
 * XML, and places the object on demand. ParseConstruct builds the object, ParseUpdate fills the
 * operator lists, and LoadPostProcess applies the one-time operators. TransformToFramePose runs
 * the pre-process operators, rebuilds mx_cc_oo by chaining PoseDB change transforms from a
 * requested frame and pose to this object's frame and pose, writes the result to the transform,
 * and then runs the post-process operators. RenderWireframe reuses that same mx_cc_oo to draw
 * child meshes as GL lines.
 */
namespace Precise
{
    /// <summary>
    /// A UnityObject is an Object which wraps a UnityEngine.GameObject to handle dynamic behaviors over time and asynchronous localization with custom reference frame and coordinate origin handlers.
    /// </summary>
    public class UnityObject : Object
    {
        /// <summary>
        /// A UnityEngine.GameObject representing the three-dimensional rendering of this definition.
        /// </summary>
        public UnityEngine.GameObject gameObject;
        /// <summary>
        /// A UnityEngine.Vector3 in Euler angles for a final rotation of self axis-space
        /// </summary>
        public UnityEngine.Vector3 unityCorrectionEulerRotation;
        /// <summary>
        /// One-time operators waiting to run. LoadPostProcess applies them and removes each one, so
        /// the list is empty afterwards.
        /// </summary>
        private System.Collections.ArrayList _loadPostProcessOperators;
        /// <summary>
        /// Operators applied on every TransformToFramePose call, before the matrix is rebuilt. They
        /// stay in the list between calls.
        /// </summary>
        private System.Collections.ArrayList _transformPreProcess;
        /// <summary>
        /// Operators applied on every TransformToFramePose call, after position and rotation have
        /// been written.
        /// </summary>
        private System.Collections.ArrayList _transformPostProcess;
        public bool _isEnabled = true;
        /// <summary>
        /// Accumulated placement matrix. UpdateTransformToFramePoseMatrix resets it and fills it,
        /// TransformToFramePose splits it into rotation and translation, and RenderWireframe uses
        /// it in the modelview matrix.
        /// </summary>
        public Ranger.Matrix4x4 mx_cc_oo;
		/// <summary>
		/// Construct this instance of UnityObject given a UnityEngine.GameObject
		/// </summary>
		/// <param name="gameObject">The UnityEngine.GameObject that this UnityObject consists of</param>
		/// <param name="frameName">The name of the reference frame to transform geometry into local coordinates given</param>
		/// <param name="poseName">The name of the coordinate frame origin to displace geometry given</param>
		/// <returns>Returns this constructors for UnityObject</returns>
        public UnityObject(UnityEngine.GameObject gameObject, string frameName = "", string poseName = "") : base(gameObject.name, frameName, poseName)
        {
            // The supplied GameObject is kept as is, and its name was already passed to the base
            // constructor as this object's name.
            this.gameObject = gameObject;
            this.unityCorrectionEulerRotation = UnityEngine.Vector3.zero;

            this._loadPostProcessOperators = new System.Collections.ArrayList();
            this._transformPreProcess = new System.Collections.ArrayList();
            this._transformPostProcess = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Gets or sets a value indicating if this object is enabled
        /// </summary>
        [EcmaScript.ExposedMember]
        public bool isEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }
        /// <summary>
        /// Returns a formatted string representing this UnityObject
        /// </summary>
        /// <returns>Returns a string representation of this object</returns>
        public override string ToString()
        {
            return string.Format("UnityObject, name = '{0:s}', frame = '{1:s}', pose = '{2:s}'", this.name, this.frameName, this.poseName);
        }
		/// <summary>
		/// Gives a UnityObject its XML parsing definition associated with the connector and 3D object geometry renderer.
		/// </summary>
		/// <param name="name">The name of the object to construct</param>
		/// <param name="frameName">The name of the local reference frame of this object</param>
		/// <param name="poseName">The name of the coordinate frame origin representing the "center" location of this object</param>
        /// <returns>Returns this constructors for UnityObject</returns>
        public UnityObject(string name, string frameName = "", string poseName = "")
            : base(name, frameName, poseName)
        {
            // This overload creates a fresh GameObject that carries the object's name, and the
            // rest of its setup matches the other constructor.
            this.gameObject = new UnityEngine.GameObject(name);
            this.unityCorrectionEulerRotation = UnityEngine.Vector3.zero;

            this._loadPostProcessOperators = new System.Collections.ArrayList();
            this._transformPreProcess = new System.Collections.ArrayList();
            this._transformPostProcess = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Construct a UnityObject from an XML Element
        /// </summary>
        public static UnityObject ParseConstruct(Common.Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                // An element with no name attribute produces null. Frame and pose fall back to
                // "j2000" and "ssb" when absent.
                string name = Common.Xml.XmlParser.ParseStringAttribute("name", rootElem, System.String.Empty);
                string frameName = Common.Xml.XmlParser.ParseStringAttribute("frame", rootElem, "j2000");
                string poseName = Common.Xml.XmlParser.ParseStringAttribute("pose", rootElem, "ssb");
                if (name != System.String.Empty)
                {
                    UnityObject unityObject = new UnityObject(name, frameName, poseName);
                    unityObject.ParseUpdate(rootElem);
                    // One-time operators run right after parsing, because the GameObject already
                    // exists here. UnityAssetBundle instead calls LoadPostProcess from its
                    // download callback, after it replaces the GameObject.
                    unityObject.LoadPostProcess();
                    return unityObject;
                }
            }
            return null;
        }
        /// <summary>
        /// Only the first element of each of the three block kinds is read, and operators are added
        /// in document order. A child that its ParseConstruct turns into null is skipped. Calling
        /// this again adds operators on top of the existing lists rather than replacing them.
        /// </summary>
        public virtual void ParseUpdate(Common.Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
                Common.Xml.XmlElement loadPostProcess = rootElem.GetFirstElem("loadPostProcess");
                if (loadPostProcess != null)
                {
                    foreach (Common.Xml.XmlElement operatorElement in loadPostProcess.children)
                    {
                        UnityObjectOperators.OnceOperator operatorObject = UnityObjectOperators.OnceOperator.ParseConstruct(operatorElement, this);
                        if (operatorObject != null)
                        {
                            this._loadPostProcessOperators.Add(operatorObject);
                        }
                    }
                }
                Common.Xml.XmlElement transformPreProcess = rootElem.GetFirstElem("transformPreProcess");
                if (transformPreProcess != null)
                {
                    foreach (Common.Xml.XmlElement operatorElement in transformPreProcess.children)
                    {
                        UnityObjectOperators.DynamicOperator operatorObject = UnityObjectOperators.DynamicOperator.ParseConstruct(operatorElement, this);
                        if (operatorObject != null)
                        {
                            this._transformPreProcess.Add(operatorObject);
                        }
                    }
                }
                Common.Xml.XmlElement transformPostProcess = rootElem.GetFirstElem("transformPostProcess");
                if (transformPostProcess != null)
                {
                    foreach (Common.Xml.XmlElement operatorElement in transformPostProcess.children)
                    {
                        UnityObjectOperators.DynamicOperator operatorObject = UnityObjectOperators.DynamicOperator.ParseConstruct(operatorElement, this);
                        if (operatorObject != null)
                        {
                            this._transformPostProcess.Add(operatorObject);
                        }
                    }
                }
            }
        }
        public void LoadPostProcess()
        {
            // The i-- and i++ cancel out, so i stays 0 and each pass applies and removes the
            // current head of the list. The operators therefore run once each, in parse order,
            // until the list is empty. On an empty list the loop body never runs.
            for (int i = 0; i < this._loadPostProcessOperators.Count; i--, i++)
            {
                UnityObjectOperators.OnceOperator operatorObject = this._loadPostProcessOperators[i] as UnityObjectOperators.OnceOperator;
                operatorObject.Apply();
                this._loadPostProcessOperators.RemoveAt(i);
            }
        }
        public void TransformPreProcess()
        {
            for (int i = 0; i < this._transformPreProcess.Count; ++i)
            {
                UnityObjectOperators.DynamicOperator operatorObject = this._transformPreProcess[i] as UnityObjectOperators.DynamicOperator;
                operatorObject.Apply();
            }
        }
		public void TransformPostProcess()
        {
            for (int i = 0; i < this._transformPostProcess.Count; ++i)
            {
                UnityObjectOperators.DynamicOperator operatorObject = this._transformPostProcess[i] as UnityObjectOperators.DynamicOperator;
                operatorObject.Apply();
            }
        }
        public void UpdateTransformRecursively(string r, string x, string s, string y)
        {
            // A comma in the frame or pose name marks a chain of names. The part after the last
            // comma is peeled off on each recursion step.
            int lastComma_frameName_RxS = s.LastIndexOf(',');
            int lastComma_poseName_xSoO = y.LastIndexOf(',');
            // This is the base case: neither name holds a comma, so one change transform from (r,
            // x) to (s, y) is multiplied onto the left.
            if (lastComma_frameName_RxS == -1 && lastComma_poseName_xSoO == -1)
            {
                Ranger.Matrix4x4 m = PoseDB.Get().GetChangeTransform(r, x, s, y);
                this.mx_cc_oo = m * this.mx_cc_oo;
            }
            else
            {
                // For a chained name, the transform from "j2000"/"ssb" to the full chain is
                // multiplied on first. Example: with s = "a,b" and y = "p", this step applies
                // T("j2000","ssb","a,b","p"). The recursion then runs with s = "a" and y = "p",
                // reaches the base case and applies T(r,x,"a","p"). The result is T(r,x,"a","p") *
                // T("j2000","ssb","a,b","p") * the earlier matrix.
                Ranger.Matrix4x4 m = PoseDB.Get().GetChangeTransform("j2000", "ssb", s, y);
                this.mx_cc_oo = m * this.mx_cc_oo;
                // Only a name that contains a comma is shortened. Each call removes at least one
                // segment, so the recursion ends once neither name holds a comma.
                this.UpdateTransformRecursively(r, x, lastComma_frameName_RxS == -1 ? s : s.Substring(0, lastComma_frameName_RxS), lastComma_poseName_xSoO == -1 ? y : y.Substring(0, lastComma_poseName_xSoO));
            }
        }
        public void UpdateTransformToFramePoseMatrix(string r, string x)
        {
            // UpdateTransformRecursively only multiplies onto mx_cc_oo, so it must start from
            // identity. Otherwise the transforms of earlier calls would pile up.
            this.mx_cc_oo = Ranger.Matrix4x4.identity;
            this.UpdateTransformRecursively(r, x, this.frameName, this.poseName);
        }
        public void TransformToFramePose(string r, string x)
        {
            this.TransformPreProcess();
            this.UpdateTransformToFramePoseMatrix(r, x);
            Ranger.Matrix3x3 m_matrix3x3;
            Ranger.Vector3 v_vector3;
            // The 4x4 matrix is split into a rotation part and a translation part, which become
            // the transform's local rotation and local position.
            this.mx_cc_oo.SplitIntoMatrix3x3AndVector3(out m_matrix3x3, out v_vector3);
            this.gameObject.transform.localPosition = (UnityEngine.Vector3)v_vector3;
            // The Euler correction is multiplied on the right, so it rotates the object about its
            // own axes after the frame rotation.
            this.gameObject.transform.localRotation = m_matrix3x3.ToUnityQuaternion() * UnityEngine.Quaternion.Euler(this.unityCorrectionEulerRotation);
            this.TransformPostProcess();
        }

		/// <summary>
		/// This is the same as TransformToFramePose, except that offset is added to the position in
		/// Unity units after the split. The offset does not change mx_cc_oo, so RenderWireframe
		/// does not include it.
		/// </summary>
		public void TransformToFramePoseWithOffset(string r, string x, UnityEngine.Vector3 offset)
		{
			this.TransformPreProcess();
			this.UpdateTransformToFramePoseMatrix(r, x);
			Ranger.Matrix3x3 m_matrix3x3;
			Ranger.Vector3 v_vector3;
			this.mx_cc_oo.SplitIntoMatrix3x3AndVector3(out m_matrix3x3, out v_vector3);
			this.gameObject.transform.localPosition = (UnityEngine.Vector3)v_vector3 + offset;
			this.gameObject.transform.localRotation = m_matrix3x3.ToUnityQuaternion() * UnityEngine.Quaternion.Euler(this.unityCorrectionEulerRotation);
			this.TransformPostProcess();
		}

        public void RenderWireframe(Ranger.Matrix4x4 mx_ww_cc, UnityEngine.Matrix4x4 mx_proj)
        {
            UnityEngine.GL.PushMatrix();
            // The modelview is the given mx_ww_cc times this object's mx_cc_oo, so mesh vertices
            // are passed in local coordinates without further conversion.
            UnityEngine.GL.modelview = (UnityEngine.Matrix4x4)(mx_ww_cc * this.mx_cc_oo);
            UnityEngine.GL.LoadProjectionMatrix(mx_proj);
            try
            {
                // This includes MeshFilters on child objects, and each mesh is drawn with the same
                // modelview matrix.
                UnityEngine.MeshFilter[] meshFilters = this.gameObject.GetComponentsInChildren<UnityEngine.MeshFilter>();
                foreach (UnityEngine.MeshFilter meshFilter in meshFilters)
                {
                    UnityEngine.Mesh sharedMesh = meshFilter.mesh;
                    if (sharedMesh != null)
                    {
                        UnityEngine.Vector3[] vertices = sharedMesh.vertices;
                        int[] triangles = sharedMesh.triangles;
                        // Triangles come as index triples, so for example 6 indices give 2
                        // triangles.
                        int triangleCount = triangles.Length / 3;

                        UnityEngine.GL.Begin(UnityEngine.GL.LINES);

                        for (int i = 0; i < triangleCount; ++i)
                        {
                            int i1 = triangles[3 * i];
                            int i2 = triangles[3 * i + 1];
                            int i3 = triangles[3 * i + 2];

                            // render as ∆ instead of line segments with vertex reuse
                            UnityEngine.GL.Vertex3(vertices[i1].x, vertices[i1].y, vertices[i1].z);
                            // Each edge is sent as its own pair of vertices for GL.LINES, so one
                            // triangle yields 6 vertices: 1-2, 2-3 and 3-1. Two triangles give 12
                            // vertices.
                            UnityEngine.GL.Vertex3(vertices[i2].x, vertices[i2].y, vertices[i2].z);
                            UnityEngine.GL.Vertex3(vertices[i2].x, vertices[i2].y, vertices[i2].z);
                            UnityEngine.GL.Vertex3(vertices[i3].x, vertices[i3].y, vertices[i3].z);
                            UnityEngine.GL.Vertex3(vertices[i3].x, vertices[i3].y, vertices[i3].z);
                            UnityEngine.GL.Vertex3(vertices[i1].x, vertices[i1].y, vertices[i1].z);
                        }

                        UnityEngine.GL.End();
                    }
                }
            }
            catch (UnityEngine.MissingComponentException) { }
            // PopMatrix sits after the try block, so the matrix pushed above is restored even when
            // a MissingComponentException is caught.
            UnityEngine.GL.PopMatrix();
        }
    }
}
