// Stand-in for UnityEngine's player services: Time (game time, a fixed step a frame), Application (platform from a
// setting, Android by default), Screen, SystemInfo, Debug, PlayerPrefs (kept in a JSON file), Resources (data files
// from the build's Resources folder, prefabs the host registers, blank placeholders for art), JsonUtility, Input:
// the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Chinese = 6, English = 10, Korean = 23, ChineseSimplified = 40, ChineseTraditional = 41 }
	public enum OperatingSystemFamily { Other }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1;
		static float unscaled;
		internal static bool inFixedStep;
		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : fixedDeltaTime * timeScale; } }
		/// <summary>
		/// Grows by one fixed step per frame regardless of wall-clock time, unlike Unity, where it
		/// is real time since start.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaled; } }
		internal static void Advance() { time += fixedDeltaTime * timeScale; unscaled += fixedDeltaTime; }
		internal static void Reset() { time = 0; unscaled = 0; timeScale = 1; }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static string version = "1.0.0";
		public static string identifier = "com.example.battle";
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate = -1;
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return true; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// The device is never asked to open anything: the URL is only recorded and logged, while
		/// Unity hands it to the system.
		/// </summary>
		public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		/// <summary>The folder the player writes to (a setting of the host).</summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		/// <summary>The URLs the game asked the device to open, newest last.</summary>
		public static readonly List<string> openedUrls = new List<string>();
		public static bool quitRequested;
		internal static LogCallback logCallback;
		public static event LogCallback logMessageReceived;
		public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>Quits the player: every live behaviour is sent OnApplicationQuit first, as Unity does.</summary>
		public static void Quit()
		{
			if (quitRequested) return;
			quitRequested = true;
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) Engine.Call(b, "OnApplicationQuit", null);
		}
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		internal static void RaiseLog(string message, string stack, LogType type)
		{
			if (logCallback != null) logCallback(message, stack, type);
			if (logMessageReceived != null) logMessageReceived(message, stack, type);
		}
	}

	public struct Resolution { public int width, height; }

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static int sleepTimeout;
		public static bool fullScreen = true;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A new identifier is made for each process; in Unity it stays the same on a device.
		/// </summary>
		public static string deviceUniqueIdentifier = Guid.NewGuid().ToString();
		public static string deviceModel = "Stand-in Phone";
		public static string deviceName = "stand-in";
		public static string operatingSystem { get { return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS 12.0" : "Android OS 9 / API-28"; } }
		public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Other; } }
	}

	public static class Debug
	{
		/// <summary>Whether log lines go to the console (the host may quiet them).</summary>
		public static bool echo = true;
		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			if (echo) Console.Error.WriteLine("[" + type + "] " + text);
			// Log handlers always get an empty stack trace here; Unity passes the caller's stack.
			Application.RaiseLog(text, "", type);
		}
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception e) { Write(e, LogType.Exception); }
	}

	public static class PlayerPrefs
	{
		/// <summary>The file the preferences are kept in (a setting of the host).</summary>
		public static string path = Path.Combine(Path.GetTempPath(), "game-playerprefs.json");
		static Dictionary<string, object> values;
		static string loadedFrom;
		// A new player process reads the file again.
		static PlayerPrefs() { Engine.onReset += () => values = null; }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null && loadedFrom == path) return values;
				values = new Dictionary<string, object>();
				loadedFrom = path;
				JsonData json = File.Exists(path) ? JsonMapper.ToObject(File.ReadAllText(path)) : null;
				if (json != null)
					foreach (string key in json.Keys)
						values[key] = json[key].IsInt ? (object)(int)json[key] : json[key].IsDouble ? (object)(float)(double)json[key] : (string)json[key];
				return values;
			}
		}
		/// <summary>
		/// Every change is written to the file at once; Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }
		static T Get<T>(string key, T fallback) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int fallback) { return Get(key, fallback); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string fallback) { return Get(key, fallback); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, JsonMapper.ToJson(Values));
		}
	}

	public static class Resources
	{
		/// <summary>Prefabs and other assets the host registers by path.</summary>
		public static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		/// <summary>The folder holding the data files (src/Resources, copied beside the build).</summary>
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Object o;
			if (registered.TryGetValue(path, out o))
				return type.IsInstanceOfType(o) ? o : o is GameObject && typeof(Component).IsAssignableFrom(type) ? ((GameObject)o).GetComponent(type) : null;
			string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file != null && (type == typeof(Object) || type == typeof(TextAsset)))
				return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			return Placeholder(type, Path.GetFileName(path));
		}

		/// <summary>Art that is asked for and not held is a blank placeholder; anything else is missing (null).</summary>
		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero).Named(name);
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
			if (type == typeof(AudioClip)) return new AudioClip { name = name };
			if (type == typeof(Material)) return new Material((Shader)null) { name = name };
			if (type == typeof(Mesh)) return new Mesh { name = name };
			return null;
		}
		/// <summary>Every object of the type, inactive ones and prefabs included.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Engine.AllGameObjects().SelectMany(g => typeof(GameObject).IsAssignableFrom(type) ? new Object[] { g } : g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray()).ToArray();
		}
		/// <summary>
		/// Unloads nothing and is finished before it is returned; Unity's operation runs in the
		/// background.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			object target = Activator.CreateInstance(type, true);
			Fill(target, JsonMapper.ToObject(json));
			return target;
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized)
						yield return f;
		}

		static void Fill(object target, JsonData json)
		{
			if (json == null || !json.IsObject) return;
			foreach (FieldInfo f in Fields(target.GetType()))
				if (json.ContainsKey(f.Name)) f.SetValue(target, Convert(json[f.Name], f.FieldType));
		}

		static object Convert(JsonData v, Type type)
		{
			if (v == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return v.IsString ? (string)v : v.ToJson();
			if (type == typeof(int)) return v.IsString ? int.Parse((string)v) : v.IsDouble ? (int)(double)v : v.IsLong ? (int)(long)v : (int)v;
			if (type == typeof(long)) return v.IsLong ? (long)v : v.IsInt ? (long)(int)v : v.IsDouble ? (long)(double)v : long.Parse((string)v);
			if (type == typeof(float) || type == typeof(double))
			{
				double d = v.IsDouble ? (double)v : v.IsInt ? (int)v : v.IsLong ? (long)v : double.Parse((string)v, System.Globalization.CultureInfo.InvariantCulture);
				return type == typeof(float) ? (object)(float)d : d;
			}
			if (type == typeof(bool)) return v.IsBoolean ? (bool)v : v.IsInt ? (int)v != 0 : bool.Parse((string)v);
			if (type.IsEnum) return v.IsString ? Enum.Parse(type, (string)v) : Enum.ToObject(type, (int)v);
			if (type.IsArray)
			{
				Array a = Array.CreateInstance(type.GetElementType(), v.Count);
				for (int i = 0; i < v.Count; i++) a.SetValue(Convert(v[i], type.GetElementType()), i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				System.Collections.IList l = (System.Collections.IList)Activator.CreateInstance(type);
				for (int i = 0; i < v.Count; i++) l.Add(Convert(v[i], type.GetGenericArguments()[0]));
				return l;
			}
			// Any class is built and filled here; Unity's JsonUtility handles only nested types
			// marked Serializable.
			object o = Activator.CreateInstance(type, true);
			Fill(o, v);
			return o;
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool pretty)
		{
			JsonWriter w = new JsonWriter { PrettyPrint = pretty };
			Write(w, obj);
			return w.ToString();
		}
		static void Write(JsonWriter w, object o)
		{
			if (o == null) { w.Write(null); return; }
			Type t = o.GetType();
			if (o is string) w.Write((string)o);
			else if (o is int || t.IsEnum) w.Write(System.Convert.ToInt32(o));
			else if (o is long) w.Write((long)o);
			else if (o is float) w.Write((double)(float)o);
			else if (o is double) w.Write((double)o);
			else if (o is bool) w.Write((bool)o);
			else if (o is System.Collections.IList)
			{
				w.WriteArrayStart();
				foreach (object item in (System.Collections.IList)o) Write(w, item);
				w.WriteArrayEnd();
			}
			else
			{
				w.WriteObjectStart();
				foreach (FieldInfo f in Fields(t)) { w.WritePropertyName(f.Name); Write(w, f.GetValue(o)); }
				w.WriteObjectEnd();
			}
		}
	}

	public enum KeyCode { Escape = 27, Alpha1 = 49, Alpha2 }

	/// <summary>Keys and pointer set by the host's input steps.</summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		/// <summary>
		/// True for as long as the key is in the set, which only the host changes; Unity clears it
		/// after one frame.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
	}

	public static class Handheld
	{
		public static int vibrations;
		public static void Vibrate() { vibrations++; }
	}
}
