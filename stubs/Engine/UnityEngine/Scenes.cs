// Stand-in for UnityEngine.SceneManagement, UnityEngine.Events and UnityEngine.EventSystems: scenes load through the
// builders the host registers (Engine.sceneBuilders); events hold their listeners and fire them when invoked. Only
// the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly string sceneName;
		internal Scene(string name) { sceneName = name; }
		public string name { get { return sceneName; } }
	}

	public static class SceneManager
	{
		internal static Scene activeScene;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() { return activeScene; }
		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		/// <summary>Loads at the end of this frame, as Unity does; an additive load keeps the objects there are.</summary>
		public static void LoadScene(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) { Engine.pendingScene = name; return; }
			// An additive load builds its objects and raises sceneLoaded at once, while Unity also
			// finishes additive loads a frame later.
			Action builder;
			if (Engine.sceneBuilders.TryGetValue(name, out builder)) Engine.Batch(builder);
			else Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered.");
			if (sceneLoaded != null) sceneLoaded(new Scene(name), mode);
		}
		internal static void RaiseLoaded() { if (sceneLoaded != null) sceneLoaded(activeScene, LoadSceneMode.Single); }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnRectTransformDimensionsChange() { }
	}
	public class BaseEventData { }
	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;
	}
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

	public enum EventTriggerType { BeginDrag, EndDrag }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();
	}
}
