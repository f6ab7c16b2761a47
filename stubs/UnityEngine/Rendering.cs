// Part of the Unity engine stand-in: textures (real pixels), meshes, materials, renderers, lights, GL, particles, text.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3 }
	public enum RenderTextureFormat { Depth = 1 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Bilinear = 1 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		// RGBA bytes, rows from the bottom up as Unity's; the format asked for does not change how they are kept.
		byte[] _data;

		public Texture2D(int width, int height) { Init(width, height); }
		/// <summary>
		/// The format and mipmap arguments are ignored in this stub, so no mip levels are made,
		/// unlike Unity, which builds a mip chain when mipmap is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Init(width, height); }

		void Init(int w, int h)
		{
			width = w;
			height = h;
			_data = new byte[w * h * 4];
		}

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % width) + width) % width;
				y = ((y % height) + height) % height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, width - 1);
				y = Mathf.Clamp(y, 0, height - 1);
			}
			return (y * width + x) * 4;
		}

		public Color GetPixel(int x, int y)
		{
			int i = Index(x, y);
			return new Color(_data[i] / 255f, _data[i + 1] / 255f, _data[i + 2] / 255f, _data[i + 3] / 255f);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			int i = (y * width + x) * 4;
			for (int c = 0; c < 4; c++)
				_data[i + c] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color[c]) * 255f);
		}

		// u and v from 0 to 1, texel centres at half steps.
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		public Color[] GetPixels()
		{
			Color[] colors = new Color[width * height];
			for (int i = 0; i < colors.Length; i++)
				colors[i] = GetPixel(i % width, i / width);
			return colors;
		}

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < colors.Length; i++)
				SetPixel(i % width, i / width, colors[i]);
		}

		/// <summary>
		/// Does nothing in this stub, because pixels are read straight from the byte array; Unity's
		/// Apply uploads the pending pixel changes to the graphics card.
		/// </summary>
		public void Apply() { }

		// As Unity's, the pixels are undefined (blank here) after a resize.
		public bool Resize(int width, int height)
		{
			Init(width, height);
			return true;
		}

		// Decodes a PNG or JPG; the texture takes the image's size.
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Init(image.Width, image.Height);
			int row = image.Width * 4;
			for (int y = 0; y < image.Height; y++)
				Buffer.BlockCopy(image.Data, (image.Height - 1 - y) * row, _data, y * row, row);
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth and format arguments are ignored and no buffers are made in this stub, unlike
		/// Unity, which uses them for the texture's depth and colour buffers.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		// Every shader name is found: the stand-in has no shader files to miss.
		public static Shader Find(string name)
		{
			Shader s;
			if (!_shaders.TryGetValue(name, out s))
				_shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = "";
		}
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			_properties = new Dictionary<string, object>(source._properties);
		}

		// Unity 4 builds a material from shader source text; the shader takes the name the text gives it.
		public Material(string contents)
		{
			int start = contents.IndexOf('"') + 1, end = start > 0 ? contents.IndexOf('"', start) : -1;
			shader = Shader.Find(end > start ? contents.Substring(start, end - start) : "");
			name = "";
		}

		internal Object owner;

		// The material as the owner's own instance: a copy unless the owner holds it already (Unity's instancing).
		internal static Material InstanceFor(Material material, Object owner)
		{
			if (material == null || material.owner == owner)
				return material;
			Material instance = new Material(material);
			instance.name = material.name + " (Instance)";
			instance.owner = owner;
			return instance;
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string key, T otherwise)
		{
			object v;
			return _properties.TryGetValue(key, out v) ? (T)v : otherwise;
		}

		/// <summary>
		/// Only names already set on this material count in this stub; Unity's HasProperty answers
		/// from the properties the shader declares, whether or not they were set.
		/// </summary>
		public bool HasProperty(string propertyName) { return _properties.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { _properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 vector) { _properties[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { _properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureScale(string propertyName, Vector2 scale) { _properties[propertyName + "_scale"] = scale; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _properties[propertyName + "_offset"] = offset; }

		/// <summary>
		/// Always gives true and readies nothing in this stub; Unity's SetPass activates that
		/// shader pass for the GL drawing that follows.
		/// </summary>
		public bool SetPass(int pass) { return true; }

		internal override Object Clone() { return new Material(this); }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		int[][] _triangles = { new int[0] };
		internal MeshFilter owner;

		public Mesh() { name = ""; }

		Vector3[] _normals = new Vector3[0];
		Vector4[] _tangents = new Vector4[0];
		Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];

		// The arrays go in and out as copies, as Unity's do.
		static T[] C<T>(T[] a) { return (T[])a.Clone(); }
		public Vector3[] vertices { get { return C(_vertices); } set { _vertices = C(value); } }
		public Vector3[] normals { get { return C(_normals); } set { _normals = C(value); } }
		public Vector4[] tangents { get { return C(_tangents); } set { _tangents = C(value); } }
		public Vector2[] uv { get { return C(_uv); } set { _uv = C(value); } }
		public Vector2[] uv2 { get { return C(_uv2); } set { _uv2 = C(value); } }
		public Color[] colors { get { return C(_colors); } set { _colors = C(value); } }
		public Bounds bounds { get; set; }

		public int subMeshCount
		{
			get { return _triangles.Length; }
			set
			{
				Array.Resize(ref _triangles, value);
				for (int i = 0; i < value; i++)
					if (_triangles[i] == null)
						_triangles[i] = new int[0];
			}
		}

		// Setting triangles recalculates the bounds, as Unity's does.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] t in _triangles)
					all.AddRange(t);
				return all.ToArray();
			}
			set
			{
				_triangles = new[] { C(value) };
				RecalculateBounds();
			}
		}
		public void SetTriangles(int[] triangles, int submesh)
		{
			_triangles[submesh] = C(triangles);
			RecalculateBounds();
		}

		public void Clear()
		{
			_vertices = _normals = new Vector3[0];
			_triangles = new[] { new int[0] };
			_tangents = new Vector4[0];
			_uv = _uv2 = new Vector2[0];
			_colors = new Color[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			bounds = b;
		}

		// Area-weighted face normals summed at each vertex.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[_vertices.Length];
			foreach (int[] tris in _triangles)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
					Vector3 f = Vector3.Cross(b - a, c - a);
					n[tris[i]] += f;
					n[tris[i + 1]] += f;
					n[tris[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			_normals = n;
		}

		/// <summary>
		/// Empty in this stub; Unity's Optimize reorders the mesh data for faster rendering.
		/// </summary>
		public void Optimize() { }

		internal override Object Clone()
		{
			Mesh m = (Mesh)Copy();
			m._triangles = C(_triangles);
			m.name = name + " Instance";
			m.owner = null;
			return m;
		}
	}

	public class Renderer : Component
	{
		Material[] _materials = new Material[0];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0)
					_materials = new Material[1];
				_materials[0] = value;
			}
		}

		// As Unity's, asking for the materials gives the renderer its own copies; with none set, a default one.
		public Material material
		{
			get
			{
				if (_materials.Length == 0)
					sharedMaterial = new Material(Shader.Find("Diffuse")) { owner = this };
				return materials[0];
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _materials.Length; i++)
					_materials[i] = Material.InstanceFor(_materials[i], this);
				return (Material[])_materials.Clone();
			}
			set { _materials = (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		Mesh _mesh;

		// As Unity's, asking for the mesh gives the filter its own copy; with none set, an empty one.
		public Mesh mesh
		{
			get
			{
				if (_mesh == null || _mesh.owner != this)
					_mesh = _mesh == null ? new Mesh() : (Mesh)_mesh.Clone();
				_mesh.owner = this;
				return _mesh;
			}
			set { _mesh = value; }
		}
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2 }
	public enum LightShadows { None = 0 }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 0.5f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; }
		public int cullingMask { get; set; } = -1;
	}

	public static class GL
	{
		public const int LINES = 1;

		static readonly Stack<Matrix4x4[]> _matrices = new Stack<Matrix4x4[]>();
		static Matrix4x4 _projection = Matrix4x4.identity;

		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

		public static void PushMatrix() { _matrices.Push(new[] { modelview, _projection }); }
		public static void PopMatrix()
		{
			Matrix4x4[] m = _matrices.Pop();
			modelview = m[0];
			_projection = m[1];
		}
		public static void LoadProjectionMatrix(Matrix4x4 mat) { _projection = mat; }
		/// <summary>
		/// Begin, End, Vertex3, Vertex and Color draw nothing in this stub; in Unity they draw
		/// immediate-mode geometry with the current matrices and material pass.
		/// </summary>
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Vertex(Vector3 v) { }
		public static void Color(Color c) { }
	}

	public struct Particle
	{
		public Vector3 position { get; set; }
		public float size { get; set; }
		public Color color { get; set; }
	}

	// Legacy particles: the emitter holds its particles; nothing moves or ages them.
	public class ParticleEmitter : Component
	{
		Particle[] _particles = new Particle[0];

		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
		public float minEmission { get; set; } = 50f;
		public float maxEmission { get; set; } = 50f;
		public bool useWorldSpace { get; set; } = true;
		public Vector3 localVelocity { get; set; }
		public Vector3 rndVelocity { get; set; }

		// Null empties it: the app sets it before it has made any particles.
		public Particle[] particles
		{
			get { return (Particle[])_particles.Clone(); }
			set { _particles = value == null ? new Particle[0] : (Particle[])value.Clone(); }
		}

		// New particles at the emitter, of a size between minSize and maxSize.
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				Emit(useWorldSpace ? transform.position : Vector3.zero, localVelocity, Random.Range(minSize, maxSize), Random.Range(minEnergy, maxEnergy), Color.white);
		}
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			Array.Resize(ref _particles, _particles.Length + 1);
			_particles[_particles.Length - 1] = new Particle { position = pos, size = size, color = color };
		}
	}

	// Made by name: AddComponent("EllipsoidParticleEmitter").
	public class EllipsoidParticleEmitter : ParticleEmitter { }

	public sealed class ParticleRenderer : Renderer
	{
		public float maxParticleSize { get; set; } = 0.25f;
	}

	public sealed class Font : Object
	{
		// The size a font asset was made at, from the number ending its name ("Courier New Bold 12").
		internal int size
		{
			get
			{
				string n = name ?? "";
				int i = n.LastIndexOf(' '), s;
				return i >= 0 && int.TryParse(n.Substring(i + 1), out s) ? s : 0;
			}
		}
		// A font's glyphs are drawn with its own material, as Unity's.
		public Material material { get; } = new Material(Shader.Find("GUI/Text Shader"));
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		Material _material;
		// As Unity's, each GUIText draws with its own instance of the material set on it.
		public Material material
		{
			get
			{
				_material = Material.InstanceFor(_material, this);
				return _material;
			}
			set { _material = value; }
		}
		public Vector2 pixelOffset { get; set; }
	}

	public sealed class GUITexture : Behaviour
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }
	}

	public sealed class GUILayer : Behaviour { }

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
