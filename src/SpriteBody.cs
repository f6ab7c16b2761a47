/*
 * Builds and drives a textured quad that is attached under a parent object's transform and is
 * typically loaded from XML. A constructor stores the texture source and shader, then builds the
 * game object, mesh and renderer at once. Each frame, Update asks for the texture download while
 * the parent is visible, and PostCameraUpdate places, scales, textures and orients the quad for
 * the camera. The texture is either passed in directly or arrives later through the download
 * callback, which fills the shared texture field that PostCameraUpdate reads.
 */
using System;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Camera;
using Explorer.Document.Content;

namespace Explorer.Objects {
	public class SpriteBody : Component {
		[ExposedMember]
		public bool isBillboard = true;
		/// <summary>
		/// Empty when the sprite was built from a ready texture; Dispose uses that to decide
		/// whether it owns the texture.
		/// </summary>
		private string _textureUrl;
		[ExposedMember]
		public bool useCameraUpVector;
		[ExposedMember]
		public bool inheritRotation;
		/// <summary>
		/// Face direction used only when the sprite is not a billboard.
		/// </summary>
		public Vector3 normalVector3f = Vector3.forward;
		/// <summary>
		/// Up direction for non-billboard orientation, and the source of the forward axis in the
		/// inherited-rotation billboard case.
		/// </summary>
		public Vector3 upVector3f = Vector3.up;
		[ExposedMember]
		public Vector2 scale = new Vector2(1,1);
		/// <summary>
		/// Offset in the parent's space; PostCameraUpdate divides it by the parent's object radius
		/// before applying it.
		/// </summary>
		public Vector3 localOffset3f = Vector3.zero;
		private GameObject gameObject;
		private Transform transform;
		private MeshFilter meshFilter;
		private Mesh mesh;
		private MeshRenderer renderer;
		private ShaderDefinition _shaderDefinition;
		/// <summary>
		/// Stays null until a download completes when built from a URL; PostCameraUpdate shows a
		/// clear texture meanwhile.
		/// </summary>
		private Texture2D texture;
		
		public SpriteBody(SystemObject parent, string id, string textureUrl, ShaderDefinition shaderDefinition) : base(parent, id) {
			this._textureUrl = textureUrl;
			this._shaderDefinition = shaderDefinition;
			BuildGameObjects();
		}
		/// <summary>
		/// Takes an already loaded texture, so no download is requested while it stays non-null.
		/// </summary>
		public SpriteBody(SystemObject parent, string id, Texture2D texture, ShaderDefinition shaderDefinition) : base(parent, id) {
			this._textureUrl = string.Empty;
			this.texture = texture;
			this._shaderDefinition = shaderDefinition;
			BuildGameObjects();
		}
		
		public override string TypeName () {
			return "SpriteBody";
		}
		[ExposedMember]
		public string textureUrl {
			get {
				return this._textureUrl;
			}
		}
		[ExposedMember]
		public Vector3d normalVector3d {
			get {
				return normalVector3f;
			}
			set {
				normalVector3f = value;
			}
		}
		[ExposedMember]
		public Vector3d upVector {
			get {
				return upVector3f;
			}
			set {
				upVector3f = value;
			}
		}
		[ExposedMember]
		public Vector3d localOffset {
			get {
				return localOffset3f;
			}
			set {
				localOffset3f = value;
			}
		}

		public ShaderDefinition shaderDefinition {
			get {
				return this._shaderDefinition;
			}
		}
		/// <summary>
		/// Reports false before CreateMesh has made the renderer.
		/// </summary>
		public override bool isVisible {
			get {
				if (renderer == null)
					return false;
				return renderer.enabled;
			}
		}
		
		/// <summary>
		/// Parents the new object to the parent's transform with an identity local transform, so
		/// all later placement is relative to the parent.
		/// </summary>
		private void BuildGameObjects() {
			gameObject = new GameObject(parent.id + " Sprite Body");
			gameObject.transform.parent = parent.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.layer = 10;
			transform = gameObject.transform;
			CreateMesh();
		}
		private void CreateMesh() {
			// The mesh is filled before the renderer is added; a null shader definition falls back
			// to the default material tinted white.
			meshFilter = (MeshFilter) gameObject.AddComponent (typeof(MeshFilter));
			mesh = meshFilter.mesh;
			InitializeMesh();
			
			renderer = (MeshRenderer) gameObject.AddComponent (typeof(MeshRenderer));
			if (_shaderDefinition == null) {
				renderer.material = ShaderDefinition.defaultDefinition.CreateMaterial();
				renderer.material.color = Color.white;
			} else {
				renderer.material = _shaderDefinition.CreateMaterial();
			}
		}
		/// <summary>
		/// Builds a quad from -1 to 1 in x and y at z = 0, facing +z, with the u coordinate running
		/// opposite to x (the vertex at x = 1 gets u = 0).
		/// </summary>
		private void InitializeMesh() {
			Vector3[] verts = new Vector3[4];
			verts[0] = new Vector3(1f, 1f, 0f);
			verts[1] = new Vector3(-1f, 1f, 0f);
			verts[2] = new Vector3(1f, -1f, 0f);
			verts[3] = new Vector3(-1f, -1f, 0f);
			
			Vector2[] uv = new Vector2[4];
			uv[0] = new Vector2(0, 1);
			uv[1] = new Vector2(1, 1);
			uv[2] = new Vector2(0, 0);
			uv[3] = new Vector2(1, 0);
			
			Vector3[] normals = new Vector3[4];
			normals[0] = Vector3.forward;
			normals[1] = Vector3.forward;
			normals[2] = Vector3.forward;
			normals[3] = Vector3.forward;
			
			// Two triangles, (0,1,2) and (2,1,3), share the edge from vertex 1 to vertex 2.
			int[] tris = new int[6];
			tris[0] = 0;
			tris[1] = 1;
			tris[2] = 2;
			tris[3] = 2;
			tris[4] = 1;
			tris[5] = 3;
			
			mesh.vertices = verts;
			mesh.normals = normals;
			mesh.uv = uv;
			mesh.triangles = tris;
		}
		
		/// <summary>
		/// Returns null unless there is a parent, a texture URL or resource name, and a shader
		/// element; when both texture attributes are set, the resource name wins and the URL is
		/// ignored.
		/// </summary>
		public static SpriteBody Parse(XmlElement rootElem, SystemObject parentSystemObject) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string textureUrl = Application.Get().ProcessUrl(XmlParser.ParseStringAttribute("textureUrl", rootElem, string.Empty));
			string textureResourceName = XmlParser.ParseStringAttribute("textureResourceName", rootElem, string.Empty);
			ShaderDefinition shaderDefinition = null;
			if (rootElem.HasElem("shader")) {
				shaderDefinition = ShaderDefinition.Parse(rootElem.GetFirstElem("shader"));
			}
			if (parentSystemObject != null) {
				if ((textureUrl != string.Empty || textureResourceName != string.Empty)) {
					if (shaderDefinition != null) {
						if (textureResourceName != string.Empty) {
							// Loads synchronously from bundled resources; a missing or non-texture
							// resource yields null, which then falls back to a download attempt
							// using the empty URL.
							Texture2D texture = Resources.Load(textureResourceName) as Texture2D;
							SpriteBody spriteBody = new SpriteBody(parentSystemObject, id, texture, shaderDefinition);
							spriteBody.Parse(rootElem);
							return spriteBody;
						} else {
							SpriteBody spriteBody = new SpriteBody(parentSystemObject, id, textureUrl, shaderDefinition);
							spriteBody.Parse(rootElem);
							return spriteBody;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Each attribute keeps its current value as the default, so absent attributes leave the
		/// field unchanged.
		/// </summary>
		public override void Parse (XmlElement rootElem) {
			if (rootElem != null) {
				isBillboard = XmlParser.ParseBoolAttribute("isBillboard", rootElem, isBillboard);
				useCameraUpVector = XmlParser.ParseBoolAttribute("useCameraUpVector", rootElem, useCameraUpVector);
				inheritRotation = XmlParser.ParseBoolAttribute("inheritRotation", rootElem, inheritRotation);
				scale = XmlParser.ParseVector2Attribute("scale", rootElem, scale);
				normalVector3f = XmlParser.ParseVector3Attribute("normalVector", rootElem, normalVector3f);
				upVector3f = XmlParser.ParseVector3Attribute("upVector", rootElem, upVector3f);
				localOffset3f = XmlParser.ParseVector3Attribute("localOffset", rootElem, localOffset3f);
				base.Parse(rootElem);
			}
		}
		protected override void Dispose (bool disposing) {
			if (!disposed) {
				transform = null;
				UnityEngine.Object.Destroy(renderer);
				UnityEngine.Object.Destroy(mesh);
				UnityEngine.Object.Destroy(meshFilter);
				// A texture handed in by the texture constructor has an empty URL and is not
				// destroyed here.
				if (textureUrl != string.Empty) {
					UnityEngine.Object.Destroy(this.texture);
				}
				UnityEngine.Object.Destroy(gameObject);
				this._shaderDefinition = null;
			}
			base.Dispose (disposing);
		}
		
		public override void Hide() {
			if (renderer != null)
				renderer.enabled = false;
		}

		public override void Show() {
			if (renderer != null)
				renderer.enabled = true;
		}
		/// <summary>
		/// Requests the texture each frame the parent is visible; TriggerDownload itself skips work
		/// once the texture exists or a request is pending.
		/// </summary>
		public override void Update () {
			if (parent.isVisibleAtAll) {
				TriggerDownload();
			}
		}
		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera) {
			if (doRender) {
				renderer.enabled = true;
			} else {
				renderer.enabled = false;
			}
			// Example: an offset of (0, 2, 0) on a parent with object radius 4 gives a local
			// position of (0, 0.5, 0).
			transform.localPosition = localOffset3f / parent.objectRadius;
			transform.localScale = scale;
			if (texture == null) {
				renderer.material.mainTexture = Image.clear.GetBaseTexture();
			} else {
				renderer.material.mainTexture = texture;
			}
			
			if (isBillboard) {
				// A zero position is skipped because looking along a zero vector has no defined
				// direction.
				if (transform.position != Vector3.zero) {
					// Both the camera-up case and the plain case point the quad's forward away
					// from the world origin with the camera's up; only inheritRotation without
					// camera up differs.
					if (useCameraUpVector) {
						transform.rotation = Quaternion.LookRotation(-transform.position, explorerCamera.transform.up);
					} else {
						if (inheritRotation) {
							// Forward follows the parent's up vector in world space with up facing
							// the origin, then a 90 degree turn about x tips the quad to face the
							// origin.
							transform.rotation = Quaternion.LookRotation(parent.transform.TransformDirection(upVector3f), -transform.position) * Quaternion.Euler(90, 0, 0);
						} else {
							transform.rotation = Quaternion.LookRotation(-transform.position, explorerCamera.transform.up);
						}
					}
				}
				
			} else {
				// Local rotation makes the normal and up vectors relative to the parent; otherwise
				// they are world directions.
				if (inheritRotation) {
					transform.localRotation = Quaternion.LookRotation(normalVector3f, upVector3f);
				} else {
					transform.rotation = Quaternion.LookRotation(normalVector3f, upVector3f);
				}
			}
		}
		[ExposedFunction]
		public void ResetTexture (string textureUrl) {
			this._textureUrl = textureUrl;
			if (this.texture != null) {
				UnityEngine.Object.Destroy(this.texture);
				this.texture = null;
			}
		}
		[ExposedFunction]
		public virtual void TriggerDownload() {
			TriggerDownload(DownloadQueueLocation.Front, DownloadPriority.High);
		}
		[ExposedFunction]
		public virtual void TriggerDownload(DownloadQueueLocation downloadQueueLocation, DownloadPriority downloadPriority) {
			if (texture == null) {
				// Asking the download manager first avoids queuing the same URL twice across
				// frames.
				if (!DownloadManager.Get().IsDownloadRequested(this._textureUrl)) {
					DownloadManager.Get().AddDownload(downloadQueueLocation, downloadPriority, this._textureUrl, null, new DownloadDoneDelegate(OnTextureDownloadDone), new DownloadFailDelegate(OnTextureDownloadFail), 0, false);
				}
			}
		}
		
		private void OnTextureDownloadDone(Download download, WWW webObject) {
			// Clamp wrapping keeps edge texels from bleeding across the quad's borders.
			this.texture = webObject.texture;
			this.texture.wrapMode = TextureWrapMode.Clamp;
		}
		private void OnTextureDownloadFail(Download download) {
		}
	}
}
