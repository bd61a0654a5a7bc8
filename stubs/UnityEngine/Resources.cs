// Stand-in for the Unity engine's Resources, TextAsset and AssetBundle: assets read from the Resources folder (EngineHost.ResourcesRoot); .prefab views give GameObject templates, .obj files meshes, .anim files blank animation clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];

		public TextAsset() { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

		public string text { get { string s = Encoding.UTF8.GetString(m_Bytes); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public sealed class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml" };
		static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr" };
		static readonly string[] AudioExtensions = { ".mp3", ".ogg", ".wav", ".aif", ".aiff" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (systemTypeInstance == null) systemTypeInstance = typeof(Object);
			string key = path + "|" + systemTypeInstance.FullName;
			Object found;
			if (cache.TryGetValue(key, out found) && found) return found;
			found = Find(path, systemTypeInstance);
			if (found != null) cache[key] = found;
			return found;
		}

		static Object Find(string path, Type type)
		{
			string basePath = Path.Combine(EngineHost.ResourcesRoot, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(basePath);
			string file = Path.GetFileName(basePath);
			if (!Directory.Exists(dir)) return null;
			string[] candidates = Directory.GetFiles(dir, file + ".*");
			Array.Sort(candidates, StringComparer.Ordinal);
			foreach (string candidate in candidates)
			{
				if (Path.GetFileNameWithoutExtension(candidate) != file) continue;
				string ext = Path.GetExtension(candidate).ToLowerInvariant();
				Object asset = null;
				if (ext == ".prefab")
				{
					if (type.IsAssignableFrom(typeof(GameObject))) asset = LoadPrefab(path, candidate);
					else if (typeof(Component).IsAssignableFrom(type))
					{
						GameObject go = LoadPrefab(path, candidate);
						asset = go == null ? null : go.GetComponent(type);
					}
				}
				else if (Array.IndexOf(TextExtensions, ext) >= 0)
				{
					if (type.IsAssignableFrom(typeof(TextAsset))) { TextAsset t = new TextAsset(); t.m_Bytes = File.ReadAllBytes(candidate); asset = t; }
				}
				else if (Array.IndexOf(ImageExtensions, ext) >= 0)
				{
					// Images become blank 2 by 2 textures or sprites whatever the file holds,
					// unlike Unity, which loads the image's own pixels and size.
					if (type == typeof(Sprite)) asset = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
					else if (type.IsAssignableFrom(typeof(Texture2D))) asset = new Texture2D(2, 2);
				}
				else if (Array.IndexOf(AudioExtensions, ext) >= 0)
				{
					if (type.IsAssignableFrom(typeof(AudioClip))) asset = new AudioClip();
				}
				else if (ext == ".anim")
				{
					if (type.IsAssignableFrom(typeof(AnimationClip))) asset = new AnimationClip();
				}
				else if (ext == ".mat")
				{
					// A .mat file gives a material with no shader and no properties, unlike Unity,
					// which loads the saved shader and values.
					if (type.IsAssignableFrom(typeof(Material))) asset = new Material((Shader)null);
				}
				else if (ext == ".obj")
				{
					if (type.IsAssignableFrom(typeof(Mesh))) asset = LoadMesh(candidate);
				}
				else if (ext == ".shader")
				{
					if (type.IsAssignableFrom(typeof(Shader))) asset = Shader.Find(file);
				}
				if (asset != null)
				{
					if (!(asset is Component)) asset.name = file;
					return asset;
				}
			}
			return null;
		}

		// A mesh from a Wavefront .obj file: its vertices ("v x y z" lines) and its bounds.
		static Mesh LoadMesh(string file)
		{
			List<Vector3> vertices = new List<Vector3>();
			foreach (string line in File.ReadAllLines(file))
			{
				string[] v = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (v.Length >= 4 && v[0] == "v") vertices.Add(new Vector3(float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[3], System.Globalization.CultureInfo.InvariantCulture)));
			}
			Mesh mesh = new Mesh();
			mesh.vertices = vertices.ToArray();
			mesh.RecalculateBounds();
			return mesh;
		}

		static GameObject LoadPrefab(string path, string file)
		{
			string key = path + "|prefab";
			Object cached;
			if (cache.TryGetValue(key, out cached) && cached) return (GameObject)cached;
			GameObject go = PrefabReader.Read(File.ReadAllText(file, Encoding.UTF8), file);
			if (go != null) cache[key] = go;
			return go;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(EngineHost.ResourcesRoot, path ?? "");
			if (Directory.Exists(dir))
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
				{
					string rel = Path.GetRelativePath(EngineHost.ResourcesRoot, f).Replace('\\', '/');
					string noExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
					Object o = Load(noExt, systemTypeInstance);
					if (o != null && !list.Contains(o)) list.Add(o);
				}
			}
			else
			{
				Object o = Load(path, systemTypeInstance);
				if (o != null) list.Add(o);
			}
			return list.ToArray();
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			// The load runs at once, so the request is already done when it is returned, unlike
			// Unity, where it may complete on a later frame.
			r.m_Asset = Load(path, type);
			r.Finish();
			return r;
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}

	// Asset bundles are not shipped: loading one gives null, as a missing download would.
	public class AssetBundle : Object
	{
		public Object mainAsset { get { return null; } }

		public static AssetBundle LoadFromFile(string path) { return null; }
		public static AssetBundle LoadFromMemory(byte[] binary) { return null; }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { AssetBundleCreateRequest r = new AssetBundleCreateRequest(); r.Finish(); return r; }
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) { return LoadFromMemoryAsync(binary); }
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return null; }
		public static AssetBundle CreateFromFile(string path) { return null; }

		public bool Contains(string name) { return false; }
		public Object Load(string name) { return null; }
		public Object Load(string name, Type type) { return null; }
		public Object LoadAsset(string name) { return null; }
		public Object LoadAsset(string name, Type type) { return null; }
		public T LoadAsset<T>(string name) where T : Object { return null; }
		public AssetBundleRequest LoadAsync(string name, Type type) { AssetBundleRequest r = new AssetBundleRequest(); r.Finish(); return r; }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return LoadAsync(name, type); }
		public Object[] LoadAll() { return new Object[0]; }
		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new T[0]; }
		public Object[] LoadAssetWithSubAssets(string name, Type type) { return new Object[0]; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public string[] GetAllAssetNames() { return new string[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
