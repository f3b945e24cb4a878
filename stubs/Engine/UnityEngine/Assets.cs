// Stand-in for UnityEngine's assets and rendering components: Sprite, Texture2D, AudioClip, Material, Mesh,
// TextAsset, AssetBundle (a plain ZIP archive of named assets), renderers, Camera, Animator and audio, with the
// members the game calls. Nothing is drawn: art is a blank placeholder and the renderers only keep what the game
// sets on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>Takes the image's size from its PNG header when it has one.</summary>
		public bool LoadImage(byte[] data)
		{
			byte[] encoded = data ?? new byte[0];
			// Only the size is taken, read from the big-endian width and height words of a PNG's
			// IHDR header; no pixels are decoded and other formats leave the size unchanged,
			// whereas Unity decodes PNG or JPG data into the texture.
			if (encoded.Length > 24 && encoded[1] == 'P' && encoded[2] == 'N' && encoded[3] == 'G')
			{
				width = encoded[16] << 24 | encoded[17] << 16 | encoded[18] << 8 | encoded[19];
				height = encoded[20] << 24 | encoded[21] << 16 | encoded[22] << 8 | encoded[23];
			}
			// Always true here, even for empty or undecodable data, unlike Unity, which returns
			// false when the data cannot be decoded.
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, name = texture.name }; }
		internal Sprite Named(string n) { name = n; return this; }
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Always one second here, whatever the clip, unlike Unity, which gives the clip's real
		/// duration.
		/// </summary>
		public float length { get { return 1; } }
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>Nothing is drawn, so no colour is kept.</summary>
		public void SetColor(string property, Color value) { }
	}

	public class Mesh : Object
	{
	}

	public class AssetBundle : Object
	{
		static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
		string file;

		/// <summary>Opens a bundle: a ZIP archive whose entries are assets named by their asset names.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path) || loaded.ContainsKey(path)) return null;
			AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path), file = path };
			using (ZipArchive zip = ZipFile.OpenRead(path))
				foreach (ZipArchiveEntry e in zip.Entries)
					using (Stream s = e.Open())
					using (MemoryStream m = new MemoryStream())
					{
						s.CopyTo(m);
						bundle.entries[e.FullName] = m.ToArray();
					}
			loaded[path] = bundle;
			return bundle;
		}

		byte[] Find(string name)
		{
			byte[] data;
			if (entries.TryGetValue(name, out data)) return data;
			string bare = Path.GetFileNameWithoutExtension(name);
			return entries.Where(e => e.Key == bare || Path.GetFileNameWithoutExtension(e.Key) == bare).Select(e => e.Value).FirstOrDefault();
		}

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type)
		{
			string key = Path.GetFileNameWithoutExtension(name);
			Object prefab;
			if (Resources.registered.TryGetValue(key, out prefab) && (type == typeof(Object) || type.IsInstanceOfType(prefab))) return prefab;
			byte[] data = Find(name);
			if (data != null && (type == typeof(Object) || type == typeof(TextAsset))) return new TextAsset(data) { name = key };
			return data == null ? null : Resources.Placeholder(type, key);
		}
		public T[] LoadAllAssets<T>() where T : Object { return entries.Keys.Select(k => LoadAsset(k, typeof(T)) as T).Where(a => a != null).ToArray(); }
		public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(file); destroyed = true; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material((Shader)null);
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}
	public class TrailRenderer : Renderer { public void Clear() { } }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		/// <summary>A plain perspective projection on the stand-in screen.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = transform.InverseTransformPoint(p);
			float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return local.z == 0 ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0)
				: new Vector3(Screen.width / 2f + local.x * f / local.z, Screen.height / 2f + local.y * f / local.z, local.z);
		}
	}

	public enum AvatarIKGoal { LeftHand, RightHand }

	/// <summary>Keeps the parameters the game sets; there are no animation clips to play.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		/// <summary>Moves the value toward the target as a critically damped spring would over dampTime.</summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			SetFloat(name, dampTime <= 0 ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime));
		}
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? (float)v : 0; }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters.Remove(name); }
		/// <summary>
		/// The four IK setters ignore their arguments, unlike Unity, which applies the goals to a
		/// humanoid's pose.
		/// </summary>
		public void SetIKPositionWeight(AvatarIKGoal goal, float w) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float w) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 p) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion r) { }
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true from Play until Stop because no clip time passes, unlike Unity,
		/// where it turns false once a non-looping clip ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireSphere(Vector3 c, float r) { }
		public static void DrawSphere(Vector3 c, float r) { }
		public static void DrawWireCube(Vector3 c, Vector3 s) { }
		public static void DrawCube(Vector3 c, Vector3 s) { }
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Keeps the exposed parameters the game sets.</summary>
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}
}
