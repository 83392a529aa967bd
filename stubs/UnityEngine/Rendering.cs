// Stand-in for the engine's renderer-side types (UnityEngine): textures, materials, meshes, renderers, text meshes, lights, cameras, particles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }
	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf }
	public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
	public enum LightType { Spot, Directional, Point }
	public enum LightShadows { None, Hard, Soft }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial class Texture : Object
	{
		internal int Width, Height;
		public virtual int width { get { return Width; } set { throw new Exception("not implemented"); } }
		public virtual int height { get { return Height; } set { throw new Exception("not implemented"); } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
		public float mipMapBias;
	}

	public partial class Texture2D : Texture
	{
		Color[] Pixels;
		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }
		Texture2D() { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height, format, mipmap); }
		public bool Resize(int width, int height) { return Resize(width, height, format, mipmapCount > 1); }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			Width = width; Height = height; this.format = format; Pixels = new Color[width * height];
			mipmapCount = hasMipMap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
			return true;
		}
		bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1; } }
		internal static Color Texel(Color c, bool alpha) { return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), alpha ? Mathf.Clamp01(c.a) : 1); }
		internal static int Wrap(int i, int n, TextureWrapMode mode) { return mode == TextureWrapMode.Clamp ? Math.Min(Math.Max(i, 0), n - 1) : ((i % n) + n) % n; }
		public Color GetPixel(int x, int y) { return Pixels[Wrap(y, Height, wrapMode) * Width + Wrap(x, Width, wrapMode)]; }
		public void SetPixel(int x, int y, Color color) { Pixels[Wrap(y, Height, wrapMode) * Width + Wrap(x, Width, wrapMode)] = Texel(color, HasAlpha); }
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public void SetPixels(Color[] colors) { SetPixels(0, 0, Width, Height, colors); }
		/// <summary>
		/// Any mip level above 0 is ignored and leaves the texture unchanged, unlike Unity, which
		/// writes that mip level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) Pixels[(y + j) * Width + x + i] = Texel(colors[j * blockWidth + i], HasAlpha);
		}
		public void Apply() { }
		/// <summary>
		/// Empty body: the texture's pixels stay as they were, unlike Unity, which copies the given
		/// rectangle of the screen or active render target into them.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>
		/// Only format changes; the stored pixels keep their exact values, while Unity's
		/// compression replaces them with lossy block-compressed ones.
		/// </summary>
		public void Compress(bool highQuality) { format = HasAlpha ? TextureFormat.DXT5 : TextureFormat.DXT1; }
	}

	public partial class Cubemap : Texture
	{
		Color[][] Faces = new Color[6][];
		Cubemap() { }
		public TextureFormat format { get; private set; }
		public Cubemap(int size, TextureFormat format, bool mipmap)
		{
			Width = Height = size; this.format = format;
			for (int f = 0; f < 6; f++) Faces[f] = new Color[size * size];
		}
		bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1; } }
		public void SetPixels(Color[] colors, CubemapFace face)
		{
			if (colors.Length < Faces[(int)face].Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < Faces[(int)face].Length; i++) Faces[(int)face][i] = Texture2D.Texel(colors[i], HasAlpha);
		}
		public void SetPixels(Color[] colors, CubemapFace face, int miplevel) { if (miplevel == 0) SetPixels(colors, face); }
		public Color GetPixel(CubemapFace face, int x, int y) { return Faces[(int)face][Texture2D.Wrap(y, Height, wrapMode) * Width + Texture2D.Wrap(x, Width, wrapMode)]; }
		public void Apply() { }
	}

	public partial class RenderTexture : Texture
	{
		static readonly List<RenderTexture> Pool = new List<RenderTexture>();
		public int depth;
		public RenderTextureFormat format;
		public override int width { get { return Width; } set { Width = value; } }
		public override int height { get { return Height; } set { Height = value; } }
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Width = width; Height = height; this.depth = depth; this.format = format; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32)
		{
			RenderTexture rt = Pool.FirstOrDefault(t => t && t.Width == width && t.Height == height && t.depth == depthBuffer && t.format == format);
			if (rt) Pool.Remove(rt); else rt = new RenderTexture(width, height, depthBuffer, format);
			return rt;
		}
		public static void ReleaseTemporary(RenderTexture temp) { if (temp && !Pool.Contains(temp)) Pool.Add(temp); }
	}

	public partial class MovieTexture : Texture
	{
		public bool isPlaying { get; private set; }
		public bool loop;
		/// <summary>
		/// Only sets isPlaying; no frames advance and isPlaying never turns false again, even with
		/// loop off, unlike Unity, whose movie stops at its end.
		/// </summary>
		public void Play() { isPlaying = true; }
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
		public int renderQueue = 2000;
		public static Shader Find(string name)
		{
			Shader s;
			// An unknown name makes and caches a new shader, so Find never returns null here,
			// unlike Unity, which returns null for a shader it cannot find.
			if (!Known.TryGetValue(name, out s) || !s) Known[name] = s = new Shader { name = name };
			return s;
		}
	}

	public partial class Material : Object
	{
		Dictionary<string, Color> Colors = new Dictionary<string, Color>();
		Dictionary<string, float> Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> Offsets = new Dictionary<string, Vector2>(), Scales = new Dictionary<string, Vector2>();
		Dictionary<string, Matrix4x4> Matrices = new Dictionary<string, Matrix4x4>();
		int? Queue;
		public Shader shader;
		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); Queue = source.Queue; }
		public Material(string contents)
		{
			// Only the quoted name after Shader is read and looked up with Shader.Find; the rest
			// of the text is ignored, unlike Unity, which compiles the given shader source.
			Match m = Regex.Match(contents, "Shader\\s*\"([^\"]*)\"");
			shader = Shader.Find(m.Success ? m.Groups[1].Value : "");
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public int renderQueue { get { return Queue ?? (shader ? shader.renderQueue : 2000); } set { Queue = value; } }
		public bool HasProperty(string propertyName)
		{
			// Answers from what was set on this material, plus _Color and _MainTex always, not
			// from the shader's declared properties as Unity does.
			return propertyName == "_Color" || propertyName == "_MainTex" || Colors.ContainsKey(propertyName) || Floats.ContainsKey(propertyName)
				|| Textures.ContainsKey(propertyName) || Offsets.ContainsKey(propertyName) || Scales.ContainsKey(propertyName) || Matrices.ContainsKey(propertyName);
		}
		static T Get<T>(Dictionary<string, T> d, string key, T fallback) { T v; return d.TryGetValue(key, out v) ? v : fallback; }
		public Color GetColor(string propertyName) { return Get(Colors, propertyName, propertyName == "_Color" ? Color.white : default(Color)); }
		public void SetColor(string propertyName, Color color) { Colors[propertyName] = color; }
		public void SetVector(string propertyName, Vector4 vector) { Colors[propertyName] = new Color(vector.x, vector.y, vector.z, vector.w); }
		public float GetFloat(string propertyName) { return Get(Floats, propertyName, 0f); }
		public void SetFloat(string propertyName, float value) { Floats[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get(Textures, propertyName, null); }
		public void SetTexture(string propertyName, Texture texture) { Textures[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { Offsets[propertyName] = offset; }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { Matrices[propertyName] = matrix; }
		public Matrix4x4 GetMatrix(string propertyName) { return Get(Matrices, propertyName, Matrix4x4.identity); }
		public Vector4 GetVector(string propertyName) { Color c = GetColor(propertyName); return new Vector4(c.r, c.g, c.b, c.a); }
		public void CopyPropertiesFromMaterial(Material mat)
		{
			Colors = new Dictionary<string, Color>(mat.Colors); Floats = new Dictionary<string, float>(mat.Floats);
			Textures = new Dictionary<string, Texture>(mat.Textures); Offsets = new Dictionary<string, Vector2>(mat.Offsets);
			Scales = new Dictionary<string, Vector2>(mat.Scales); Matrices = new Dictionary<string, Matrix4x4>(mat.Matrices);
		}
	}

	public partial class Mesh : Object
	{
		Vector3[] Vertices = new Vector3[0], Normals = new Vector3[0];
		Vector2[] UV = new Vector2[0], UV2 = new Vector2[0];
		Vector4[] Tangents = new Vector4[0];
		Color[] Colors = new Color[0];
		List<int[]> SubMeshes = new List<int[]> { new int[0] };
		public Bounds bounds;
		public Mesh() { }
		internal Mesh(Mesh m)
		{
			name = m.name; Vertices = m.vertices; Normals = m.normals; UV = m.uv; UV2 = m.uv2; Tangents = m.tangents; Colors = m.colors;
			SubMeshes = m.SubMeshes.Select(t => (int[])t.Clone()).ToList(); bounds = m.bounds;
		}
		public Vector3[] vertices { get { return (Vector3[])Vertices.Clone(); } set { Vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])Normals.Clone(); } set { Normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])UV.Clone(); } set { UV = (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])UV2.Clone(); } set { UV2 = (Vector2[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])Tangents.Clone(); } set { Tangents = (Vector4[])value.Clone(); } }
		public Color[] colors { get { return (Color[])Colors.Clone(); } set { Colors = (Color[])value.Clone(); } }
		public int vertexCount { get { return Vertices.Length; } }
		public int subMeshCount
		{
			get { return SubMeshes.Count; }
			set { while (SubMeshes.Count < value) SubMeshes.Add(new int[0]); if (value < SubMeshes.Count) SubMeshes.RemoveRange(value, SubMeshes.Count - value); }
		}
		/// <summary>
		/// Indices are not checked against vertexCount here, unlike Unity, which rejects triangles
		/// that reference vertices out of range.
		/// </summary>
		public int[] triangles { get { return SubMeshes.SelectMany(t => t).ToArray(); } set { SubMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); } }
		public int[] GetTriangles(int submesh) { return (int[])SubMeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { SubMeshes[submesh] = (int[])triangles.Clone(); RecalculateBounds(); }
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[Vertices.Length];
			foreach (int[] t in SubMeshes)
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 f = Vector3.Cross(Vertices[t[i + 1]] - Vertices[t[i]], Vertices[t[i + 2]] - Vertices[t[i]]);
					n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			Normals = n;
		}
		public void RecalculateBounds()
		{
			if (Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = Vertices[0], max = Vertices[0];
			foreach (Vector3 v in Vertices) { min = Renderer.Min(min, v); max = Renderer.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
		public void Optimize() { }
	}

	public partial class MeshFilter : Component
	{
		Mesh Own;
		public Mesh sharedMesh;
		public Mesh mesh
		{
			get
			{
				if (!sharedMesh) sharedMesh = Own = new Mesh();
				else if (sharedMesh != Own) { Own = new Mesh(sharedMesh); Own.name = sharedMesh.name + " Instance"; sharedMesh = Own; }
				return sharedMesh;
			}
			set { sharedMesh = Own = value; }
		}
	}

	public partial class Renderer : Component
	{
		Material[] Mats = new Material[0];
		readonly List<Material> Instances = new List<Material>();
		bool _Enabled = true;
		public bool enabled { get { return _Enabled; } set { _Enabled = value; } }
		/// <summary>
		/// True whenever the renderer is enabled and its object active; Unity instead reports
		/// whether any camera is currently rendering it.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject && gameObject.active; } }
		public Material sharedMaterial { get { return Mats.Length > 0 ? Mats[0] : null; } set { if (Mats.Length == 0) Mats = new Material[1]; Mats[0] = value; } }
		public Material[] sharedMaterials { get { return (Material[])Mats.Clone(); } set { Mats = (Material[])value.Clone(); } }
		Material Instance(int i)
		{
			Material m = Mats[i];
			if (m && !Instances.Contains(m)) { m = Mats[i] = new Material(m); m.name += " (Instance)"; Instances.Add(m); }
			return m;
		}
		public Material material
		{
			get { if (Mats.Length == 0) return null; return Instance(0); }
			set { sharedMaterial = value; Instances.Add(value); }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < Mats.Length; i++) Instance(i); return (Material[])Mats.Clone(); }
			set { Mats = (Material[])value.Clone(); Instances.AddRange(value); }
		}
		internal virtual Mesh BoundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f ? f.sharedMesh : null; } }
		internal static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		internal static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				if (!mesh) return new Bounds(transform.position, Vector3.zero);
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 lo = mesh.bounds.min, hi = mesh.bounds.max, min = new Vector3(), max = new Vector3();
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
					min = i == 0 ? p : Min(min, p); max = i == 0 ? p : Max(max, p);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public bool skinNormals = true, updateWhenOffscreen;
		internal override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public partial class TrailRenderer : Renderer
	{
		public float time = 5, startWidth = 1, endWidth = 1;
	}

	public partial class ParticleRenderer : Renderer
	{
	}

	public partial class TextMesh : Component
	{
		public string text = "";
	}

	public partial class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public partial class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1, range = 10, spotAngle = 30, shadowStrength = 1;
	}

	public partial class Camera : Behaviour
	{
		float? Aspect;
		Matrix4x4? Projection;
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth, orthographicSize = 5;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public bool orthographic;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

		public static Camera main { get { return FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); } }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture ? targetTexture.width : Screen.width, h = targetTexture ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set { float w = targetTexture ? targetTexture.width : Screen.width, h = targetTexture ? targetTexture.height : Screen.height; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
		}
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect { get { return Aspect ?? pixelWidth / pixelHeight; } set { Aspect = value; } }

		/// OpenGL-style projection: camera space looks down -z; clip space x, y, z in [-1, 1].
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (Projection.HasValue) return Projection.Value;
				float n = nearClipPlane, f = farClipPlane;
				if (orthographic) return new Matrix4x4 { m00 = 1 / (aspect * orthographicSize), m11 = 1 / orthographicSize, m22 = -2 / (f - n), m23 = -(f + n) / (f - n), m33 = 1 };
				float c = 1 / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
				return new Matrix4x4 { m00 = c / aspect, m11 = c, m22 = (f + n) / (n - f), m23 = 2 * f * n / (n - f), m32 = -1 };
			}
			set { Projection = value; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Matrix4x4 m = projectionMatrix;
			float z = -l.z, w = m.m30 * l.x + m.m31 * l.y + m.m32 * z + m.m33;
			float x = (m.m00 * l.x + m.m01 * l.y + m.m02 * z + m.m03) / w, y = (m.m10 * l.x + m.m11 * l.y + m.m12 * z + m.m13) / w;
			return new Vector3((x + 1) / 2, (y + 1) / 2, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 m = projectionMatrix;
			float z = -position.z, w = m.m32 * z + m.m33;
			float x = ((position.x * 2 - 1) * w - m.m02 * z - m.m03) / m.m00, y = ((position.y * 2 - 1) * w - m.m12 * z - m.m13) / m.m11;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 a = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), b = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// How often Render was called, and the culling mask of the last call (nothing is drawn).
		public int RenderCount, RenderedMask;
		public void Render() { RenderCount++; RenderedMask = cullingMask; }
	}

	public partial class GUILayer : Behaviour { }

	public partial struct Particle
	{
		public Vector3 position, velocity;
		public float energy, startEnergy, size, rotation, angularVelocity;
		public Color color;
	}

	public partial class ParticleEmitter : Component
	{
		List<Particle> Live = new List<Particle>();
		float Owed;
		internal bool HadParticles;
		bool _Enabled = true;
		public bool enabled { get { return _Enabled; } set { _Enabled = value; } }
		public bool emit = true, useWorldSpace = true, rndRotation;
		public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3, maxEnergy = 3, minEmission = 50, maxEmission = 50;
		public float angularVelocity, rndAngularVelocity;
		public Vector3 worldVelocity, localVelocity, rndVelocity;
		public int particleCount { get { return Live.Count; } }
		public Particle[] particles { get { return Live.ToArray(); } set { Live = new List<Particle>(value); if (Live.Count > 0) HadParticles = true; } }
		public void ClearParticles() { Live.Clear(); }
		public void Emit() { Emit((int)Math.Round(Random.Range(minEmission, maxEmission))); }
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Vector3 v = useWorldSpace ? worldVelocity + transform.rotation * localVelocity : Quaternion.Inverse(transform.rotation) * worldVelocity + localVelocity;
				v += new Vector3(Random.Range(-rndVelocity.x, rndVelocity.x), Random.Range(-rndVelocity.y, rndVelocity.y), Random.Range(-rndVelocity.z, rndVelocity.z));
				Emit(useWorldSpace ? transform.position : Vector3.zero, v, Random.Range(minSize, maxSize), Random.Range(minEnergy, maxEnergy), Color.white,
					rndRotation ? Random.Range(0f, 360f) : 0, angularVelocity + Random.Range(-rndAngularVelocity, rndAngularVelocity));
			}
		}
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { Emit(pos, velocity, size, energy, color, 0, 0); }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
		{
			Live.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color, rotation = rotation, angularVelocity = angularVelocity });
			HadParticles = true;
		}
		void Update()
		{
			if (!enabled) return;
			float dt = Time.deltaTime;
			for (int i = Live.Count - 1; i >= 0; i--)
			{
				Particle p = Live[i];
				p.energy -= dt; p.position += p.velocity * dt; p.rotation += p.angularVelocity * dt;
				if (p.energy <= 0) Live.RemoveAt(i); else Live[i] = p;
			}
			if (!emit) { Owed = 0; return; }
			Owed += Random.Range(minEmission, maxEmission) * dt;
			int n = (int)Owed;
			Owed -= n;
			Emit(n);
		}
	}

	public partial class ParticleAnimator : Component
	{
		public bool doesAnimateColor = true, autodestruct;
		Color[] ColorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };
		public Color[] colorAnimation { get { return (Color[])ColorAnimation.Clone(); } set { ColorAnimation = (Color[])value.Clone(); } }
		public Vector3 worldRotationAxis, localRotationAxis, rndForce, force;
		public float sizeGrow, damping = 1;
		void Update()
		{
			ParticleEmitter e = GetComponent<ParticleEmitter>();
			if (!e || !e.enabled) return;
			if (autodestruct && e.HadParticles && e.particleCount == 0) { Destroy(gameObject); return; }
			float dt = Time.deltaTime;
			Particle[] ps = e.particles;
			for (int i = 0; i < ps.Length; i++)
			{
				ps[i].velocity = (ps[i].velocity + (force + new Vector3(Random.Range(-rndForce.x, rndForce.x), Random.Range(-rndForce.y, rndForce.y), Random.Range(-rndForce.z, rndForce.z))) * dt) * damping;
				ps[i].size *= 1 + sizeGrow * dt;
				if (doesAnimateColor && ColorAnimation.Length > 0 && ps[i].startEnergy > 0)
				{
					float t = Mathf.Clamp01(1 - ps[i].energy / ps[i].startEnergy) * (ColorAnimation.Length - 1);
					int k = Math.Min((int)t, ColorAnimation.Length - 1);
					ps[i].color = Color.Lerp(ColorAnimation[k], ColorAnimation[Math.Min(k + 1, ColorAnimation.Length - 1)], t - k);
				}
			}
			e.particles = ps;
		}
	}

	public static partial class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1);
	}

	public static partial class Gizmos
	{
		public static Color color = Color.white;
		/// <summary>
		/// Draws nothing, here and in DrawRay, unlike Unity, which shows the line in the Scene
		/// view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}
}
