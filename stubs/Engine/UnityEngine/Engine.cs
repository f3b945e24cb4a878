// Stand-in for the Unity player loop: keeps the live objects, runs the life-cycle messages by reflection (Awake,
// OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, deferred Destroy,
// Instantiate (copying serialized fields with references inside the copied hierarchy remapped) and scene loads
// (a scene is built by the builder the host registers for its name). Game time advances one fixed step a frame.
// Only the members the game calls are public.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<GameObject> all = new List<GameObject>();
		static readonly List<Component> toStart = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<MethodInfo, int> parameterCounts = new Dictionary<MethodInfo, int>();
		static List<Component> deferred;
		/// <summary>The scene builders the host registers by scene name.</summary>
		public static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		/// <summary>Exceptions thrown by the game's messages, logged and kept as Unity would go on after them.</summary>
		public static readonly List<Exception> errors = new List<Exception>();
		internal static string pendingScene;
		public static int frameCount { get; private set; }
		/// <summary>Called once a frame after LateUpdate (physics, network and input stand-ins hook in here).</summary>
		public static event Action onFrame;
		public static event Action onFixedUpdate;
		/// <summary>Called by Reset (stand-ins that keep state between frames forget it here).</summary>
		public static event Action onReset;

		internal static void Register(GameObject go) { all.Add(go); roots.Add(go); }
		internal static IEnumerable<GameObject> AllGameObjects() { return all.Where(g => !g.destroyed).ToList(); }
		internal static IEnumerable<GameObject> Roots() { return roots.Where(g => !g.destroyed).ToList(); }

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return AllGameObjects().Where(g => g.activeInHierarchy).Cast<Object>();
			List<Object> found = new List<Object>();
			foreach (GameObject g in all)
			{
				if (g.destroyed || !g.activeInHierarchy) continue;
				foreach (Component c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found;
		}

		/// <summary>Builds objects without running Awake until the batch ends (a scene or a copy loads whole).</summary>
		public static void Batch(Action build)
		{
			List<Component> outer = deferred;
			deferred = new List<Component>();
			List<Component> batch = deferred;
			try { build(); }
			finally { deferred = outer; }
			foreach (Component c in batch)
				if (!c.destroyed && c.owner.activeInHierarchy) Wake(c);
		}

		internal static Component Attach(GameObject go, Type type, bool lifecycle)
		{
			if (typeof(Transform).IsAssignableFrom(type) && go.transformComponent != null)
			{
				if (!type.IsInstanceOfType(go.transformComponent)) ReplaceTransform(go, type);
				return go.transformComponent;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in req.types)
					if (t != null && go.GetComponent(t) == null) Attach(go, t, lifecycle);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			if (!lifecycle) return c;
			if (deferred != null) deferred.Add(c);
			else if (go.activeInHierarchy) Wake(c);
			return c;
		}

		// Adding a RectTransform turns the object's Transform into one, keeping its place in the hierarchy.
		static void ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.transformComponent, t = (Transform)Activator.CreateInstance(type, true);
			t.owner = go;
			t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
			t.parentTransform = old.parentTransform;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
			t.children.AddRange(old.children);
			foreach (Transform child in t.children) child.parentTransform = t;
			go.components[go.components.IndexOf(old)] = t;
			go.transformComponent = t;
		}

		static void Wake(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake", null);
				if (c.destroyed || !c.owner.activeInHierarchy) return;
			}
			if (c is Behaviour && ((Behaviour)c).enabledFlag && !c.enabledCalled)
			{
				c.enabledCalled = true;
				Call(c, "OnEnable", null);
			}
			if (!c.started && !toStart.Contains(c)) toStart.Add(c);
		}

		static void Sleep(Component c)
		{
			if (c is Behaviour && c.enabledCalled)
			{
				c.enabledCalled = false;
				Call(c, "OnDisable", null);
			}
			if (c is MonoBehaviour) StopCoroutine((MonoBehaviour)c, null, null, null, true);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToList())
				if (!c.destroyed) { if (active) Wake(c); else Sleep(c); }
			foreach (Transform child in go.transform.children.ToList())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, active);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (enabled) Wake(b);
			else if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable", null); }
		}

		// ---- messages by name ----
		public static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			methods[key] = m;
			return m;
		}

		/// <summary>Calls a message on a component; returns whether it has one.</summary>
		public static bool Call(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			int count;
			if (!parameterCounts.TryGetValue(m, out count)) parameterCounts[m] = count = m.GetParameters().Length;
			try
			{
				object result = m.Invoke(target, count == 0 ? null : new[] { arg });
				if (result is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
			return true;
		}

		public static void LogException(Exception e)
		{
			errors.Add(e);
			Debug.LogException(e);
		}

		// ---- the frame ----
		/// <summary>Runs one frame of the player loop.</summary>
		public static void Step()
		{
			frameCount++;
			Time.Advance();
			foreach (Component c in toStart.ToList())
			{
				if (c.destroyed || c.started || !c.owner.activeInHierarchy || c is Behaviour && !((Behaviour)c).enabledFlag) continue;
				c.started = true;
				toStart.Remove(c);
				Call(c, "Start", null);
			}
			toStart.RemoveAll(c => c.destroyed || c.started);
			Time.inFixedStep = true;
			EachBehaviour("FixedUpdate");
			if (onFixedUpdate != null) onFixedUpdate();
			Time.inFixedStep = false;
			EachBehaviour("Update");
			foreach (Coroutine co in coroutines.ToList()) co.Step(false);
			coroutines.RemoveAll(co => co.done);
			EachBehaviour("LateUpdate");
			GUI.drawn.Clear();
			// OnGUI runs once a frame here, after the other updates, unlike Unity, which calls it
			// once per GUI event, usually several times a frame.
			EachBehaviour("OnGUI");
			if (onFrame != null) onFrame();
			foreach (KeyValuePair<Object, float> d in toDestroy.ToList())
				if (Time.time >= d.Value) { toDestroy.Remove(d); DestroyNow(d.Key); }
			if (pendingScene != null) LoadPendingScene();
		}

		static readonly Dictionary<string, Dictionary<Type, MethodInfo>> messages = new Dictionary<string, Dictionary<Type, MethodInfo>>();

		static void EachBehaviour(string message)
		{
			Dictionary<Type, MethodInfo> byType;
			if (!messages.TryGetValue(message, out byType)) messages[message] = byType = new Dictionary<Type, MethodInfo>();
			foreach (GameObject go in all.ToArray())
			{
				if (go.destroyed) continue;
				List<Component> components = go.components;
				for (int i = 0; i < components.Count; i++)
				{
					Component c = components[i];
					Behaviour b = c as Behaviour;
					if (b == null || !c.started || c.destroyed || !b.enabledFlag) continue;
					MethodInfo m;
					Type type = c.GetType();
					if (!byType.TryGetValue(type, out m)) byType[type] = m = FindMethod(type, message);
					if (m != null && go.activeInHierarchy) Call(c, message, null);
				}
			}
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object obj, float t) { toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				foreach (Component c in go.components.ToList()) DestroyComponent(c, active);
				go.destroyed = true;
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
				all.Remove(go);
				roots.Remove(go);
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { DestroyNow(comp.gameObject); return; }
			if (comp != null) { DestroyComponent(comp, comp.owner.activeInHierarchy); comp.owner.components.Remove(comp); return; }
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed) return;
			if (active) Sleep(c);
			if (c.awoken) Call(c, "OnDestroy", null);
			c.destroyed = true;
		}

		// ---- instantiate ----
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			return Clone(original, parent, position, rotation, null);
		}

		/// <summary>Copies an object; beforeAwake sees the copy before its Awake runs (as network instantiation needs).</summary>
		public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, Action<GameObject> beforeAwake)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (source == null)
			{
				// This is a shallow copy, so array, list and other reference fields stay shared
				// with the original, unlike Unity, which copies an asset's serialized data into
				// the clone.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject result = null;
			Batch(() =>
			{
				result = CopyTree(source, map);
				result.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map.ToList())
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				if (parent != null) result.transform.SetParent(parent, false);
				if (position.HasValue) result.transform.position = position.Value;
				if (rotation.HasValue) result.transform.rotation = rotation.Value;
				if (beforeAwake != null) beforeAwake(result);
			});
			return original is Component ? map[original] : result;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.transform.GetType(), source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelfFlag = source.activeSelfFlag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
				if (!(c is Transform) && !c.destroyed)
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.owner = copy;
					copy.components.Add(n);
					if (deferred != null) deferred.Add(n);
					map[c] = n;
				}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				roots.Remove(cc);
				cc.transform.parentTransform = copy.transform;
				copy.transform.children.Add(cc.transform);
			}
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (serialized.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
						list.Add(f);
			return serialized[type] = list.ToArray();
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).enabledFlag = ((Behaviour)from).enabledFlag;
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (o != null) { Object n; return map.TryGetValue(o, out n) ? n : o; }
			if (value is Array)
			{
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			// A UnityEvent's runtime listeners stay with the original.
			for (Type t = value == null ? null : value.GetType(); t != null; t = t.BaseType)
				if (t == typeof(Events.UnityEvent) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Events.UnityEvent<>))
					return Activator.CreateInstance(value.GetType());
			if (value is IList && value.GetType().IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) l.Add(Remap(item, map));
				return l;
			}
			// Dictionaries, instances of serializable classes and any other values not handled
			// above are shared by reference between original and copy, unlike Unity, which
			// deep-copies serializable class fields and leaves fields it cannot serialize, such as
			// dictionaries, at their initial values.
			return value;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			Coroutine co = new Coroutine(owner, routine);
			if (!owner.owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			co.Step(true);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine, string method = null, bool all = false)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)owner && (all || c == co || c.root == routine || method != null && c.root.GetType().Name.Contains("<" + method + ">")))
					c.done = true;
		}

		// ---- prefabs ----
		static Transform prefabs;
		/// <summary>Makes a prefab asset: kept out of the scene under an inactive holder (no Awake, not found), copied by Instantiate.</summary>
		public static GameObject NewPrefab(string name)
		{
			if (prefabs == null)
			{
				GameObject holder = new GameObject("(prefabs)");
				holder.activeSelfFlag = false;
				holder.keptOnLoad = true;
				prefabs = holder.transform;
			}
			GameObject go = new GameObject(name);
			go.transform.SetParent(prefabs, false);
			return go;
		}

		// ---- scenes ----
		internal static void LoadPendingScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in Roots())
				if (!go.keptOnLoad) DestroyNow(go);
			SceneManager.activeScene = new Scene(name);
			Action builder;
			if (!sceneBuilders.TryGetValue(name, out builder)) Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered.");
			else Batch(builder);
			SceneManager.RaiseLoaded();
		}

		/// <summary>Forgets every object and timer (a new player process).</summary>
		public static void Reset()
		{
			foreach (GameObject go in Roots()) DestroyNow(go);
			all.Clear(); roots.Clear(); toStart.Clear(); coroutines.Clear(); toDestroy.Clear(); errors.Clear();
			pendingScene = null;
			Time.Reset();
			if (onReset != null) onReset();
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool finished;
		public virtual bool isDone { get { return finished; } }
		public event Action<AsyncOperation> completed;
		internal void Finish() { finished = true; if (completed != null) completed(this); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waiting;
		float resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

		bool Waiting()
		{
			if (waiting == null) return false;
			if (waiting is WaitForSeconds) return Time.time < resumeAt;
			if (waiting is Coroutine) return !((Coroutine)waiting).done;
			if (waiting is AsyncOperation) return !((AsyncOperation)waiting).isDone;
			if (waiting is CustomYieldInstruction) return ((CustomYieldInstruction)waiting).keepWaiting;
			// Any other yield, null and WaitForEndOfFrame included, resumes at the next Step after
			// Update, unlike Unity, where WaitForEndOfFrame resumes at the end of the same frame.
			return false;
		}

		internal void Step(bool first)
		{
			if (done) return;
			if (owner.destroyed || !owner.owner.activeInHierarchy) { done = true; return; }
			if (!first && Waiting()) return;
			waiting = null;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Engine.LogException(e); done = true; return; }
				if (done) return;
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { stack.Push((IEnumerator)y); continue; }
				waiting = y;
				if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			done = true;
		}
	}
}
