// Stand-ins for the Unity engine's rendering classes (Camera, Renderer, Material, Shader, textures, Mesh, Sprite, Font, Light): plain holders that keep what is set; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera() { cameras.Add(this); }

		public float orthographicSize = 5f;
		public bool orthographic;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		/// <summary>
		/// The setter ignores its value, unlike Unity, where setting aspect overrides the screen
		/// ratio until ResetAspect is called; here the ratio always comes from Screen, and
		/// ResetAspect does nothing.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public bool useOcclusionCulling = true;
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } set { } }

		// The tagged main camera, or the first enabled camera of an active object.
		public static Camera main
		{
			get
			{
				cameras.RemoveAll(c => c.m_Destroyed);
				foreach (Camera c in cameras)
					if (c.m_GameObject != null && c.m_GameObject.m_InScene && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		/// <summary>
		/// Unlike Unity, where current is the camera rendering at that moment and null outside
		/// rendering events, this stub always returns main.
		/// </summary>
		public static Camera current { get { return main; } }

		public static Camera[] allCameras
		{
			get
			{
				cameras.RemoveAll(c => c.m_Destroyed);
				return cameras.FindAll(c => c.m_GameObject != null && c.m_GameObject.m_InScene && c.isActiveAndEnabled).ToArray();
			}
		}

		public static int allCamerasCount { get { return allCameras.Length; } }

		// Orthographic mapping: the camera's height spans 2 * orthographicSize world units.
		float UnitsPerPixel { get { return orthographic ? orthographicSize * 2f / Mathf.Max(1, pixelHeight) : 1f; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			float u = UnitsPerPixel;
			return new Vector3(local.x / u + pixelWidth / 2f + rect.x * Screen.width, local.y / u + pixelHeight / 2f + rect.y * Screen.height, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float u = UnitsPerPixel;
			Vector3 local = new Vector3((position.x - rect.x * Screen.width - pixelWidth / 2f) * u, (position.y - rect.y * Screen.height - pixelHeight / 2f) * u, position.z);
			return transform.TransformPoint(local);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3((s.x - rect.x * Screen.width) / Mathf.Max(1, pixelWidth), (s.y - rect.y * Screen.height) / Mathf.Max(1, pixelHeight), s.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(new Vector3(position.x * pixelWidth + rect.x * Screen.width, position.y * pixelHeight + rect.y * Screen.height, position.z));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3((position.x - rect.x * Screen.width) / Mathf.Max(1, pixelWidth), (position.y - rect.y * Screen.height) / Mathf.Max(1, pixelHeight), position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth + rect.x * Screen.width, position.y * pixelHeight + rect.y * Screen.height, position.z); }

		/// <summary>
		/// Every ray points along the camera's forward axis from the unprojected screen point,
		/// unlike Unity's perspective cameras, whose rays spread out from the camera position.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward); }
		public Ray ViewportPointToRay(Vector3 position) { return ScreenPointToRay(ViewportToScreenPoint(position)); }

		public void Render() { }
		public void ResetAspect() { }
	}

	public class Renderer : Component
	{
		internal static readonly List<Renderer> renderers = new List<Renderer>();

		public Renderer() { renderers.Add(this); }

		Material[] m_Materials = new Material[0];

		public bool enabled = true;
		// Seen while enabled on an active object inside the screen rectangle of an enabled camera that draws its layer
		// (cameras here cut by neither depth nor occlusion).
		public bool isVisible { get { return SeenBy(Camera.allCameras); } }

		internal bool SeenBy(Camera[] cameras)
		{
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Bounds box = bounds;
			Vector3[] corners = new Vector3[box.extents == Vector3.zero ? 1 : 8];
			for (int i = 0; i < corners.Length; i++)
			{
				corners[i] = new Vector3((i & 1) == 0 ? box.min.x : box.max.x, (i & 2) == 0 ? box.min.y : box.max.y, (i & 4) == 0 ? box.min.z : box.max.z);
			}
			return EngineHost.InView(cameras, gameObject.layer, corners);
		}
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public bool castShadows;
		public bool receiveShadows;
		// The world box of the mesh drawn (its MeshFilter's); a point where there is none.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = filter.sharedMesh.bounds;
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) return null;
				if (m_Materials[0] != null && !m_Materials[0].m_Instance)
				{
					m_Materials[0] = new Material(m_Materials[0]);
					m_Materials[0].m_Instance = true;
				}
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		/// <summary>
		/// Reading materials copies the array without making per-renderer instances, unlike Unity,
		/// where reading it instances each material, as the material property does for the first
		/// one.
		/// </summary>
		public Material[] materials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public bool autodestruct;
		public void Clear() { }
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		// as in Unity, the mesh read from a filter that has none is a new empty one
		public Mesh mesh { get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; } set { m_Mesh = value; } }
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount = 1;

		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
		public void Optimize() { }
		/// <summary>
		/// The submesh index is ignored, so every submesh shares one triangle array here, while
		/// Unity keeps one list per submesh.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
		public int[] GetTriangles(int submesh) { return triangles; }
	}

	public class Material : Object
	{
		internal bool m_Instance;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = 2000;
		public string[] shaderKeywords = new string[0];

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
		}
		public Material(string contents) { name = ""; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public int passCount { get { return 1; } }

		T Get<T>(string key, T fallback) { object v; return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		/// <summary>
		/// Always true, unlike Unity, which returns false when the shader has no property of that
		/// name.
		/// </summary>
		public bool HasProperty(string propertyName) { return true; }
		public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetInt(string propertyName, int value) { properties[propertyName] = (float)value; }
		public int GetInt(string propertyName) { return (int)Get(propertyName, 0f); }
		public void SetVector(string propertyName, Vector4 vector) { properties[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
		public void SetTexture(string propertyName, Texture texture) { properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { properties[propertyName + "_ST_offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string propertyName, Vector2 scale) { properties[propertyName + "_ST_scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST_scale", Vector2.one); }
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (KeyValuePair<string, object> p in mat.properties) properties[p.Key] = p.Value; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader() { }

		// Every shader name is found: shaders are only names here.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}

		public static int PropertyToID(string name) { return name.GetHashCode(); }
		public bool isSupported { get { return true; } }
		public int maximumLOD { get; set; }
		public static void SetGlobalColor(string propertyName, Color color) { }
		public static void SetGlobalFloat(string propertyName, float value) { }
		public static void SetGlobalTexture(string propertyName, Texture tex) { }
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	// Image files load as blank textures: LoadImage keeps the bytes and leaves the size alone.
	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		byte[] encoded;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
			pixels = new Color[Math.Max(0, width * height)];
		}

		public TextureFormat format { get; private set; }
		public int mipmapCount { get { return 1; } }

		public Color GetPixel(int x, int y) { int i = y * m_Width + x; return i >= 0 && i < pixels.Length ? pixels[i] : Color.clear; }
		public void SetPixel(int x, int y, Color color) { int i = y * m_Width + x; if (i >= 0 && i < pixels.Length) pixels[i] = color; }
		/// <summary>
		/// No filtering is done: the coordinates are truncated to one pixel, so u 0.5 on a 4-wide
		/// texture reads column (int)(0.5 * 3) = 1, whereas Unity blends neighbouring pixels.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * (m_Width - 1)), (int)(v * (m_Height - 1))); }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public Color[] GetPixels(int miplevel) { return GetPixels(); }
		public void SetPixels(Color[] colors) { if (colors.Length == pixels.Length) pixels = (Color[])colors.Clone(); }
		public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
		public Color32[] GetPixels32() { Color32[] r = new Color32[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
		public void SetPixels32(Color32[] colors) { if (colors.Length == pixels.Length) for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i]; }
		/// <summary>
		/// ReadPixels copies nothing from the screen or the active render texture, unlike Unity, so
		/// the pixels stay as they were.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) { m_Width = width; m_Height = height; pixels = new Color[width * height]; return true; }
		public bool LoadImage(byte[] data) { encoded = data; return data != null && data.Length > 0; }
		/// <summary>
		/// Encoding returns the bytes last given to LoadImage, or an empty array, rather than
		/// encoding the current pixels as Unity does.
		/// </summary>
		public byte[] EncodeToPNG() { return encoded ?? new byte[0]; }
		public byte[] EncodeToJPG() { return encoded ?? new byte[0]; }
		public byte[] EncodeToJPG(int quality) { return encoded ?? new byte[0]; }
		public void Compress(bool highQuality) { }
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool isCreated { get; private set; }
		public static RenderTexture active { get; set; }

		public bool Create() { isCreated = true; return true; }
		public void Release() { isCreated = false; }
		public void DiscardContents() { }
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Rect textureRect;
		public Vector2 pivot;
		public float pixelsPerUnit = 100f;
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.texture = texture; s.rect = rect; s.textureRect = rect; s.pivot = pivot; s.pixelsPerUnit = pixelsPerUnit;
			return s;
		}
	}

	public struct CharacterInfo
	{
		public int index;
		public float width;
		public int size;
		public FontStyle style;
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public Material material;
		public string[] fontNames = new string[0];
		public bool dynamic { get { return true; } }
		public int fontSize { get { return 16; } }
		public int lineHeight { get { return 16; } }
		public CharacterInfo[] characterInfo = new CharacterInfo[0];

		public bool HasCharacter(char c) { return true; }
		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, 16, FontStyle.Normal); }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }
		/// <summary>
		/// Every character is reported as present, with a width of half the size (8 for the default
		/// 16), unlike Unity, which returns false for characters not yet in the font texture.
		/// </summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			info.index = ch; info.size = size; info.style = style; info.width = size * 0.5f;
			return true;
		}
	}

	public sealed class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
	}
}
