// Stand-in for Unity's UI (uGUI) and IMGUI: the widgets keep their state and fire their events when the host's
// input steps press, type or slide them; nothing is drawn, the screen is printed as text (see ScreenText).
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
		public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector3 anchoredPosition3D { get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); } set { anchoredPosition = value; } }
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		public enum Axis { Horizontal, Vertical }
		public void SetSizeWithCurrentAnchors(Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 world) { return cam == null ? (Vector2)world : (Vector2)cam.WorldToScreenPoint(world); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point)
		{
			Rect r = rect.rect;
			Vector3 p = rect.position;
			return point.x >= p.x + r.x && point.x <= p.x + r.x + r.width && point.y >= p.y + r.y && point.y <= p.y + r.y + r.height;
		}
	}

	public class Font : Object { }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Canvas : Behaviour
	{
		public int sortingOrder;
		public Camera worldCamera;
		public bool overrideSorting;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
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
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

	public class GUIStyleState { public Color textColor; public Texture2D background; }

	public class GUIStyle
	{
		public int fontSize;
		public bool wordWrap, stretchHeight, stretchWidth, richText;
		public float fixedHeight, fixedWidth;
		public TextAnchor alignment;
		public ImagePosition imagePosition;
		public RectOffset margin = new RectOffset(), padding = new RectOffset();
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), hover = new GUIStyleState(), onNormal = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; wordWrap = other.wordWrap; alignment = other.alignment; }
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle(), button = new GUIStyle(), label = new GUIStyle(), box = new GUIStyle();
		public GUIStyle GetStyle(string name) { GUIStyle s; if (!styles.TryGetValue(name, out s)) styles[name] = s = new GUIStyle(); return s; }
	}

	public class GUILayoutOption { }

	/// <summary>Immediate-mode GUI: labels and buttons are written into GUI.drawn each frame; a button whose label the host
	/// names in GUI.press answers true once.</summary>
	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static GUISkin skin = new GUISkin();
		public static Color color = Color.white, backgroundColor = Color.white;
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
		public static bool Button(Rect r, string text) { return Pressed(text); }
		public static void Label(Rect r, string text) { drawn.Append(text + " "); }
		public static Rect Window(int id, Rect r, WindowFunction f, string title) { drawn.AppendLine("== " + title + " =="); f(id); drawn.AppendLine(); return r; }
		public static void DragWindow() { }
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
		public Vector2 uv0;
		public static UIVertex simpleVert { get { return new UIVertex { color = new Color32(255, 255, 255, 255) }; } }
	}

	public class VertexHelper
	{
		internal readonly List<UIVertex> vertices = new List<UIVertex>();
		public void Clear() { vertices.Clear(); }
		public void AddUIVertexQuad(UIVertex[] quad) { vertices.AddRange(quad); }
		public int currentVertCount { get { return vertices.Count; } }
	}

	public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public Material material;
		public bool raycastTarget = true;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		/// <summary>Fades at once: the stand-in has no frames to fade over.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
		public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) { color = target; }
		public virtual void SetAllDirty() { OnPopulateMesh(new VertexHelper()); }
		public virtual void SetVerticesDirty() { SetAllDirty(); }
		public virtual void SetNativeSize() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public abstract class MaskableGraphic : Graphic { public bool maskable = true; }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment;
		public bool supportRichText = true, resizeTextForBestFit;
		public float lineSpacing = 1;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		/// <summary>Measured as lines of fontSize-high characters half as wide.</summary>
		public float preferredWidth { get { return text.Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
		public float preferredHeight { get { return text.Split('\n').Length * fontSize * lineSpacing; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		[SerializeField] Sprite m_Sprite;
		public Sprite overrideSprite;
		public Type type;
		public FillMethod fillMethod;
		public float fillAmount = 1;
		public bool preserveAspect, fillCenter = true;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
	public class RectMask2D : UIBehaviour { }
	public class Shadow : UIBehaviour { public Color effectColor; public Vector2 effectDistance; }
	public class Outline : Shadow { }

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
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
				if (value && m_Group != null) m_Group.NotifyOn(this);
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		internal readonly List<Toggle> toggles = new List<Toggle>();
		internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
		public void RegisterToggle(Toggle t) { Register(t); }
		internal void NotifyOn(Toggle on) { foreach (Toggle t in toggles.ToArray()) if (t != on) t.isOn = false; }
		public void SetAllTogglesOff() { foreach (Toggle t in toggles.ToArray()) t.isOn = false; }
		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue, maxValue = 1;
		public bool wholeNumbers;
		[SerializeField] float m_Value;
		public RectTransform fillRect, handleRect;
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
		public float normalizedValue { get { return maxValue == minValue ? 0 : (value - minValue) / (maxValue - minValue); } set { this.value = minValue + value * (maxValue - minValue); } }
	}

	public class Scrollbar : Selectable { public float value, size; }

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		[SerializeField] string m_Text = "";
		public int characterLimit;
		public ContentType contentType;
		public Text textComponent;
		public Graphic placeholder;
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
		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }
		/// <summary>Typing on the touch keyboard, then closing it.</summary>
		public void Type(string value) { isFocused = true; text = value; isFocused = false; onEndEdit.Invoke(m_Text); }
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public Sprite image;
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
		public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
		public void AddOptions(List<OptionData> data) { options.AddRange(data); }
		public void RefreshShownValue() { if (captionText != null && m_Value < options.Count) captionText.text = options[m_Value].text; }
	}

	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		public RectTransform content, viewport;
		public bool horizontal = true, vertical = true, inertia = true;
		public Vector2 velocity;
		public float scrollSensitivity = 1;
		[SerializeField] Vector2 m_Normalized;
		public Vector2 normalizedPosition { get { return m_Normalized; } set { m_Normalized = value; onValueChanged.Invoke(value); } }
		public float horizontalNormalizedPosition { get { return m_Normalized.x; } set { normalizedPosition = new Vector2(value, m_Normalized.y); } }
		public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
		public void StopMovement() { velocity = Vector2.zero; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void SetLayoutHorizontal() { }
		public RectOffset padding = new RectOffset();
		public TextAnchor childAlignment;
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth, childControlHeight;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize = new Vector2(100, 100), spacing;
		public Constraint constraint;
		public int constraintCount = 2;
	}
	public class ContentSizeFitter : UIBehaviour
	{
		public void SetLayoutHorizontal() { }
		public void SetLayoutVertical() { }
	}
	public class LayoutElement : UIBehaviour { public float preferredWidth = -1, preferredHeight = -1, minWidth = -1, minHeight = -1; public bool ignoreLayout; }
	public class CanvasScaler : UIBehaviour { }
	public class GraphicRaycaster : UIBehaviour { }
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
