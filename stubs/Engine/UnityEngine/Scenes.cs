// Stand-in for UnityEngine.SceneManagement, UnityEngine.Events and UnityEngine.EventSystems: scenes load through the
// builders the host registers (Engine.sceneBuilders); events hold their listeners and fire them when invoked.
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
		public bool isLoaded { get { return sceneName != null; } }
		public int buildIndex { get { return Array.IndexOf(SceneManager.buildOrder, sceneName); } }
	}

	public static class SceneManager
	{
		/// <summary>The scenes of the build, in build order (set by the host).</summary>
		public static string[] buildOrder = new string[0];
		internal static Scene activeScene;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() { return activeScene; }
		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		public static void LoadScene(int index) { LoadScene(buildOrder[index]); }
		/// <summary>Loads at the end of this frame, as Unity does; an additive load keeps the objects there are.</summary>
		public static void LoadScene(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) { Engine.pendingScene = name; return; }
			Action builder;
			if (Engine.sceneBuilders.TryGetValue(name, out builder)) Engine.Batch(builder);
			else Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered.");
			if (sceneLoaded != null) sceneLoaded(new Scene(name), mode);
		}
		public static AsyncOperation LoadSceneAsync(string name)
		{
			Engine.pendingScene = name;
			return Engine.pendingSceneOperation = new AsyncOperation();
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
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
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
		public Vector2 position, delta, pressPosition;
		public GameObject pointerPress;
	}
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();
		/// <summary>Fires the entries for an event (what the input module does on a touch).</summary>
		public void Raise(EventTriggerType type, BaseEventData data)
		{
			foreach (Entry e in triggers.ToArray()) if (e.eventID == type) e.callback.Invoke(data);
		}
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
		public bool IsPointerOverGameObject() { return false; }
	}
}
