/*
 * Owns a Unity camera and an orthographic shadow camera that renders into a depth texture. It
 * draws a World by moving the world's Unity objects into the Precise camera's frame and pose, then
 * rendering once from a Unity camera whose view matrix stays fixed. The constructor builds both
 * cameras, two line materials and the first projection. Render reapplies the projection only when
 * the viewport rectangle changes, tracked in _lastViewportRect. RenderWireframe reuses the current
 * view and projection for GL line drawing, and DebugGUI shows the shadow texture.
 */
using Ranger;
using UnityEngine;

namespace Precise {
	public class Renderer {
		private GameObject _unityCameraGameObject;
		private UnityEngine.Camera _unityCamera;
		private RenderTexture _unityShadowMap;
		private GameObject _unityShadowCameraGameObject;
		private UnityEngine.Camera _unityShadowCamera;
		public UnityEngine.Quaternion sunDirection;
		private Rect _lastViewportRect;
		private Material _wireframeMaterial;
		private Material _lineMaterial;
		
		private bool doDraw = true;

		public Renderer() {
			_unityCameraGameObject = new GameObject("_dpcamera");
			_unityCamera = _unityCameraGameObject.AddComponent<UnityEngine.Camera>();
			_unityCamera.enabled = true;
			_unityCamera.clearFlags = CameraClearFlags.SolidColor;
			_unityCameraGameObject.AddComponent<GUILayer>();
			
			// The 512 by 512 depth texture with a 32-bit depth buffer is the shadow camera's
			// target and is what DebugGUI displays.
			_unityShadowMap = new RenderTexture(512, 512, 32, RenderTextureFormat.Depth);
			_unityShadowCameraGameObject = new GameObject("_dpshadowcamera");
			_unityShadowCamera = _unityShadowCameraGameObject.AddComponent<UnityEngine.Camera>();
			_unityShadowCamera.enabled = true;
			_unityShadowCamera.clearFlags = CameraClearFlags.Depth;
			_unityShadowCamera.clearFlags = CameraClearFlags.SolidColor;
			_unityShadowCamera.targetTexture = _unityShadowMap;
			_unityShadowCamera.orthographicSize = 300f;
			_unityShadowCamera.cullingMask = 16384;
			// A negative near plane lets the orthographic shadow camera capture geometry behind
			// its own position, giving a 600-unit deep slab centred on it.
			_unityShadowCamera.near = -300f;
			_unityShadowCamera.far = 300f;
			
			// Inline shader for vertex-coloured lines, alpha blended, with depth writes and
			// culling off; RenderWireframe uses it.
			_wireframeMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass {     Blend SrcAlpha OneMinusSrcAlpha     ZWrite Off Cull Off Fog { Mode Off }     BindChannels {      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			_wireframeMaterial.hideFlags = HideFlags.HideAndDontSave;
			_wireframeMaterial.shader.hideFlags = HideFlags.HideAndDontSave;

			// Like the wireframe shader but unblended and with ZTest Always, so its lines draw
			// over everything.
			_lineMaterial = new Material("Shader \"Lines/Colored No Z\" {SubShader { Pass {     ZWrite Off ZTest Always Cull Off Fog { Mode Off }     BindChannels {      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			_lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;

			SetProjectionMatrix(null);
		}
		
		public GameObject unityCameraGameObject {
			get {
				return _unityCameraGameObject;
			}
		}
		public UnityEngine.Camera unityCamera {
			get {
				return _unityCamera;
			}
		}

		/// <summary>
		/// With the local flags as set, only the reverse-Z branch runs. Far becomes 0.1 ×
		/// 6.666666657839894e+07, about 6.67e6. After Unity rebuilds its default projection from
		/// these planes, entries 10 and 11 are overwritten with -0.99999997 and -0.2.
		/// </summary>
		private void SetProjectionMatrix(Explorer.Camera.Camera explorerCamera) {
			// _dpcamera:color    : unity default   (left handed, y-up)
			// _dpcamera:depth    : unity default   (left handed, y-up)
			// _dpcamera:normal   : unity default   (left handed, y-up)
			// _dpcamera:other    : unity default   (left handed, y-up)
			
			double unityCameraNearDistance = 1e-1; // positive, the smallest
			double unityCameraFarDistance = 1e18; // positive, the biggest
			bool isOpenGLProjectionConvention = false;
			bool isReverseZ = true;
			
			if (isOpenGLProjectionConvention || isReverseZ) {
				unityCameraFarDistance = unityCameraNearDistance * 6.666666657839894e+07;
			}
			
			_unityCamera.nearClipPlane = (float)unityCameraNearDistance;
			_unityCamera.farClipPlane = (float)unityCameraFarDistance;
			_unityCamera.ResetProjectionMatrix();
			// The view matrix is a fixed signed permutation of the axes with no translation, so
			// this camera never moves; Render moves the world's objects relative to it instead.
			_unityCamera.worldToCameraMatrix =
				(UnityEngine.Matrix4x4)new Ranger.Matrix4x4(
					0d, 0d, -1d, 0d,
					-1d, 0d, 0d, 0d,
					0d, 1d, 0d, 0d,
					0d, 0d, 0d, 1d,
					true);
			
			
			Ranger.Matrix4x4 mx_proj = new Ranger.Matrix4x4(_unityCamera.projectionMatrix);
			
			if (isOpenGLProjectionConvention) {
				mx_proj[10] = -1;
				mx_proj[11] = -2f * unityCameraNearDistance;
			}
			
			if (isReverseZ) {
				mx_proj[10] = -0.99999997;
				mx_proj[11] = -2f * unityCameraNearDistance;
			}
			
			_unityCamera.projectionMatrix = (UnityEngine.Matrix4x4)mx_proj;
			
			// The constructor's call passes null and keeps the current pixel rectangle. Either way
			// the rectangle is recorded so Render can detect later viewport changes.
			if (explorerCamera != null) {
				_unityCamera.pixelRect = (Rect)explorerCamera.pixelViewport;
			}
			
			_lastViewportRect = _unityCamera.pixelRect;
		}
		
		/// <summary>
		/// Points the shadow camera along sunDirection and resets its projection to Unity's default
		/// for its orthographic settings.
		/// </summary>
		private void SetShadowCamera(Camera camera) {
			_unityShadowCamera.orthographic = true;
			_unityShadowCamera.transform.rotation = sunDirection;
			_unityShadowCamera.ResetProjectionMatrix();
		}
		
		/// <summary>
		/// Homogeneous point with w = 1; the Vector2 and (x, y) overloads also set z to 0.
		/// </summary>
		private UnityEngine.Vector4 make4(UnityEngine.Vector3 v) {
			return new UnityEngine.Vector4(v.x, v.y, v.z, 1);
		}
		private UnityEngine.Vector4 make4(UnityEngine.Vector2 v) {
			return new UnityEngine.Vector4(v.x, v.y, 0, 1);
		}
		private UnityEngine.Vector4 make4(float x, float y) {
			return new UnityEngine.Vector4(x, y, 0, 1);
		}
		/// <summary>
		/// Perspective divide; a w of zero gives infinite or NaN components.
		/// </summary>
		private UnityEngine.Vector2 proj(UnityEngine.Vector4 v) {
			return new UnityEngine.Vector2(v.x / v.w, v.y / v.w);
		}
		private UnityEngine.Matrix4x4 makeMat(UnityEngine.Vector4 r0, UnityEngine.Vector4 r1, UnityEngine.Vector4 r2, UnityEngine.Vector4 r3) {
			UnityEngine.Matrix4x4 mx = new UnityEngine.Matrix4x4();
			mx.SetRow(0, r0);
			mx.SetRow(1, r1);
			mx.SetRow(2, r2);
			mx.SetRow(3, r3);
			return mx;
		}
		private UnityEngine.Vector3 proj3(UnityEngine.Vector4 v) {
			return new UnityEngine.Vector3(v.x / v.w, v.y / v.w, v.z / v.w);
		}
		
		private void PrepareShadowParameters(bool debug = false) {
		}
		
		/// <summary>
		/// explorerCamera and camera are dereferenced whenever world is non-null, so both must then
		/// be set.
		/// </summary>
		public void Render(Explorer.Camera.Camera explorerCamera, World world, Precise.Camera camera) {
			// Skip if there is no world to render
			if (world == null)
				return;
			
			_unityCamera.cullingMask = world.unityLayerMask;
			
			// Update Unity objects in the world to contend with the current camera orientation
			string frameName = camera.frameName;
			string poseName = camera.poseName;
			for (int i = 0; i < world.unityObjects.Length; i++) {
				UnityObject unityObject = world.unityObjects[i];
				
				// Mono views place objects at the camera's frame and pose. Stereo and anaglyph
				// views also shift them along the Unity camera's up vector by eye distance × 1000,
				// negative for the left eye; for example, an eye distance of 0.03 gives a 30-unit
				// shift.
				if (!explorerCamera.isUsingStereoscopic && !explorerCamera.isUsingAnaglyphic) {
					unityObject.TransformToFramePose(frameName, poseName);
				} else {
					unityObject.TransformToFramePoseWithOffset(frameName, poseName, (explorerCamera.isLeftEye ? -1 : 1) * _unityCameraGameObject.transform.up * (float)explorerCamera.stereoscopicEyeDistance * 1000f);
				}
			}
			
			// The projection is rebuilt only if the camera's rectangle changed since the last
			// rebuild or the explorer viewport differs from the recorded one.
			bool needsProjectionMatrixChange = _unityCamera.pixelRect != _lastViewportRect || (Rect)_lastViewportRect != (Rect)explorerCamera.pixelViewport;
			if (needsProjectionMatrixChange) {
				SetProjectionMatrix(explorerCamera);
			}
			
			// Render the Unity objects in the world
			_unityCamera.Render();
		}
		
		public void DebugGUI() {
			if (doDraw) {
				// GUI.DrawTexture only works during an OnGUI pass; it draws the shadow map at the
				// top-left at its native 512 by 512 size.
				GUI.DrawTexture(new Rect(0, 0, _unityShadowMap.width, _unityShadowMap.height), _unityShadowMap);// shadowMap
			}
		}
		
		/// <summary>
		/// world must be non-null, and the call belongs where GL immediate-mode drawing is allowed.
		/// </summary>
		public void RenderWireframe(World world, Precise.Camera camera) {
			// Render the Unity objects in the world in wireframe mode
			_wireframeMaterial.SetPass(0);
			
			GL.Color(Color.white);
			
			// View and projection are read back from the Unity camera, so wireframes match the
			// last SetProjectionMatrix result.
			Ranger.Matrix4x4 mx_unity_view = new Ranger.Matrix4x4(_unityCamera.worldToCameraMatrix);
			UnityEngine.Matrix4x4 mx_unity_proj = _unityCamera.projectionMatrix;
			for (int i = 0; i < world.unityObjects.Length; i++) {
				UnityObject unityObject = world.unityObjects[i];
				unityObject.RenderWireframe(mx_unity_view, mx_unity_proj);
			}
		}
	}
}
