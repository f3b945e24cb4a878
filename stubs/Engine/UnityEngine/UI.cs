// Stand-in for Unity's UI (uGUI) and IMGUI: the widgets keep their state and fire their events when the host's
// input steps press, type or slide them; nothing is drawn, the host prints the screen as text. Only the members the
// game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 world) { return cam == null ? (Vector2)world : (Vector2)cam.WorldToScreenPoint(world); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point, Camera cam)
		{
			Rect r = rect.rect;
			// Rotation and scale are ignored: the rect is only shifted to the transform's screen
			// point, while Unity maps the point into the rect's rotated, scaled plane.
			Vector2 p = WorldToScreenPoint(cam, rect.position);
			return point.x >= p.x + r.x && point.x <= p.x + r.x + r.width && point.y >= p.y + r.y && point.y <= p.y + r.y + r.height;
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true;
	}

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIContent
	{
		public string text;
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public enum ImagePosition { ImageAbove }

	public class GUIStyleState { public Color textColor; }

	public class GUIStyle
	{
		public int fontSize;
		public bool stretchHeight;
		public float fixedHeight, fixedWidth;
		public ImagePosition imagePosition;
		public RectOffset margin = new RectOffset();
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyle() { }
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle();
		public GUIStyle GetStyle(string name) { GUIStyle s; if (!styles.TryGetValue(name, out s)) styles[name] = s = new GUIStyle(); return s; }
	}

	public class GUILayoutOption { }

	/// <summary>Immediate-mode GUI: labels and buttons are written into GUI.drawn each frame; a button whose label the host
	/// names in GUI.press answers true once.</summary>
	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static GUISkin skin = new GUISkin();
		public static readonly StringBuilder drawn = new StringBuilder();
		/// <summary>The label of the IMGUI button the host presses during the next OnGUI.</summary>
		public static string press;
		/// <summary>A text field showing Key gets Value typed into it during the next OnGUI.</summary>
		public static KeyValuePair<string, string> typed;
		internal static bool Pressed(string label)
		{
			drawn.Append("[" + label + "] ");
			if (press == null || press != label) return false;
			press = null;
			return true;
		}
		/// <summary>
		/// The rect is ignored; the result depends only on the label the host names in press.
		/// </summary>
		public static bool Button(Rect r, string text) { return Pressed(text); }
		public static Rect Window(int id, Rect r, WindowFunction f, string title) { drawn.AppendLine("== " + title + " =="); f(id); drawn.AppendLine(); return r; }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] o) { }
		public static void EndHorizontal() { GUI.drawn.AppendLine(); }
		public static void BeginVertical(params GUILayoutOption[] o) { }
		public static void EndVertical() { GUI.drawn.AppendLine(); }
		public static Vector2 BeginScrollView(Vector2 pos, bool alwaysH, bool alwaysV, params GUILayoutOption[] o) { return pos; }
		public static void EndScrollView() { }
		public static void Label(string text, params GUILayoutOption[] o) { GUI.drawn.Append(text + " "); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.drawn.AppendLine(text); }
		public static bool Button(string text, params GUILayoutOption[] o) { return GUI.Pressed(text); }
		public static string TextField(string text, params GUILayoutOption[] o)
		{
			if (GUI.typed.Key != null && GUI.typed.Key == text) { text = GUI.typed.Value; GUI.typed = default(KeyValuePair<string, string>); }
			GUI.drawn.Append("<" + text + "> ");
			return text;
		}
		/// <summary>
		/// The value is returned unchanged, so the host cannot move an IMGUI slider; Unity returns
		/// the dragged value.
		/// </summary>
		public static float HorizontalSlider(float value, float min, float max, params GUILayoutOption[] o) { return value; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] o) { return Select(selected, texts); }
		public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] o) { return Select(selected, contents.Select(c => c.text).ToArray()); }
		static int Select(int selected, string[] texts)
		{
			for (int i = 0; i < texts.Length; i++)
				if (GUI.Pressed((i == selected ? "*" : "") + texts[i]) || i != selected && GUI.press == "*" + texts[i]) selected = i;
			return selected;
		}
	}
}

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public static UIVertex simpleVert { get { return new UIVertex { color = new Color32(255, 255, 255, 255) }; } }
	}

	public class VertexHelper
	{
		internal readonly List<UIVertex> vertices = new List<UIVertex>();
		public void Clear() { vertices.Clear(); }
		public void AddUIVertexQuad(UIVertex[] quad) { vertices.AddRange(quad); }
	}

	public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		/// <summary>Fades at once: the stand-in has no frames to fade over.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
		public virtual void SetAllDirty() { OnPopulateMesh(new VertexHelper()); }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public int fontSize = 14;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		/// <summary>Measured as lines of fontSize-high characters half as wide.</summary>
		public float preferredWidth { get { return text.Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Filled }
		[SerializeField] Sprite m_Sprite;
		public Sprite overrideSprite;
		public Type type;
		public float fillAmount = 1;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		/// <summary>Whether a touch reaches it: active, enabled, interactable and in no group that blocks it.</summary>
		public bool IsInteractable()
		{
			if (!interactable || !isActiveAndEnabled) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && (!g.interactable || !g.blocksRaycasts)) return false;
			}
			return true;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>A touch on the button.</summary>
		public void Press() { if (IsInteractable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		public Graphic graphic;
		[SerializeField] ToggleGroup m_Group;
		public ToggleGroup group
		{
			get { return m_Group; }
			set { if (m_Group != null) m_Group.toggles.Remove(this); m_Group = value; if (value != null) value.Register(this); }
		}
		void Awake() { if (m_Group != null) m_Group.Register(this); }
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				// Turning the only lit toggle off is allowed here; Unity's group, unless
				// allowSwitchOff is set, keeps one toggle on.
				if (value && m_Group != null) m_Group.NotifyOn(this);
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
		internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
		public void RegisterToggle(Toggle t) { Register(t); }
		internal void NotifyOn(Toggle on) { foreach (Toggle t in toggles.ToArray()) if (t != on) t.isOn = false; }
		public void SetAllTogglesOff() { foreach (Toggle t in toggles.ToArray()) t.isOn = false; }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue, maxValue = 1;
		public bool wholeNumbers;
		[SerializeField] float m_Value;
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		[SerializeField] string m_Text = "";
		public int characterLimit;
		public Text textComponent;
		public bool isFocused { get; private set; }
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
		/// <summary>Typing on the touch keyboard, then closing it.</summary>
		public void Type(string value) { isFocused = true; text = value; isFocused = false; onEndEdit.Invoke(m_Text); }
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		public Text captionText;
		[SerializeField] int m_Value;
		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
				if (v == m_Value) return;
				m_Value = v;
				RefreshShownValue();
				onValueChanged.Invoke(v);
			}
		}
		public void ClearOptions() { options.Clear(); m_Value = 0; }
		/// <summary>
		/// The caption is not refreshed here, unlike Unity's AddOptions; RefreshShownValue shows
		/// the current option.
		/// </summary>
		public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
		public void RefreshShownValue() { if (captionText != null && m_Value < options.Count) captionText.text = options[m_Value].text; }
	}

	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		public RectTransform content;
		public bool horizontal = true, vertical = true;
		[SerializeField] Vector2 m_Normalized;
		public Vector2 normalizedPosition { get { return m_Normalized; } set { m_Normalized = value; onValueChanged.Invoke(value); } }
		public float horizontalNormalizedPosition { get { return m_Normalized.x; } set { normalizedPosition = new Vector2(value, m_Normalized.y); } }
		public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		/// <summary>
		/// No layout is ever computed in these classes: sizes and positions stay as set, while
		/// Unity arranges the children.
		/// </summary>
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void SetLayoutHorizontal() { }
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup
	{
	}
	public class ContentSizeFitter : UIBehaviour
	{
		public void SetLayoutHorizontal() { }
		public void SetLayoutVertical() { }
	}
	public class LayoutElement : UIBehaviour { public float preferredHeight = -1; }
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
