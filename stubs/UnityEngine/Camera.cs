// Part of the Unity engine stand-in: the camera's projection maths (it draws nothing).
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

	public sealed class Camera : Behaviour
	{
		Matrix4x4? _projection, _worldToCamera;
		// The viewport as a share of the screen (or of the target texture).
		Rect _rect = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView { get; set; } = 60f;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }

		Vector2 target { get { return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height); } }

		public Rect pixelRect
		{
			get
			{
				Vector2 s = target;
				return new Rect(_rect.x * s.x, _rect.y * s.y, _rect.width * s.x, _rect.height * s.y);
			}
			set
			{
				Vector2 s = target;
				_rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y);
			}
		}

		/// <summary>
		/// Always the pixel rectangle's width over its height here; Unity's camera also lets aspect
		/// be set, overriding that until ResetAspect is called.
		/// </summary>
		public float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.width / r.height;
			}
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue)
					return _projection.Value;
				if (!orthographic)
					return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
			set { _projection = value; }
		}
		public void ResetProjectionMatrix() { _projection = null; }

		// Camera space looks down -z, as OpenGL's.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (_worldToCamera.HasValue)
					return _worldToCamera.Value;
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
			set { _worldToCamera = value; }
		}

		// x and y from 0 to 1 across the viewport, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -c.z);
		}

		public void Render() { }
	}
}
