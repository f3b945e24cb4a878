// Helpers for the scene builders (Scenes.cs): objects made as a scene holds them, [SerializeField] references set by
// reflection, serialized fields given the empty values Unity's serializer gives them, and a button's persistent listener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class SceneBuild
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Assembly game = typeof(OutgameController).Assembly;

	/// <summary>Sets a field declared on the target's type or a base type. A GameObject given for a component field
	/// stands for its component of that type, and a component given for a GameObject field for its object.</summary>
	public static void Set(object target, string fieldName, object value)
	{
		FieldInfo field = null;
		for (Type t = target.GetType(); t != null && field == null; t = t.BaseType) field = t.GetField(fieldName, Fields);
		if (field == null) throw new ArgumentException(target.GetType().Name + " has no field " + fieldName);
		if (value == null) throw new ArgumentException(target.GetType().Name + "." + fieldName + ": null");
		if (value is GameObject && typeof(Component).IsAssignableFrom(field.FieldType))
			value = ((GameObject)value).GetComponent(field.FieldType) ?? throw new ArgumentException(fieldName + ": no " + field.FieldType.Name);
		else if (value is Component && field.FieldType == typeof(GameObject)) value = ((Component)value).gameObject;
		field.SetValue(target, value);
	}

	/// <summary>Adds a component with its serialized fields as Unity's serializer leaves them (see Fill).</summary>
	public static T Add<T>(GameObject go) where T : Component
	{
		T c = go.AddComponent<T>();
		Fill(c, 0);
		return c;
	}

	/// <summary>A plain object under the parent (null: a scene root).</summary>
	public static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>A UI object (RectTransform) under the parent.</summary>
	public static GameObject UI(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static T UI<T>(Transform parent, string name) where T : Component { return Add<T>(UI(parent, name)); }

	public static Text Txt(Transform parent, string name) { return UI<Text>(parent, name); }

	public static GameObject NewCanvas(Transform parent, string name, bool enabled, int order)
	{
		GameObject go = UI(parent, name);
		Canvas canvas = go.AddComponent<Canvas>();
		canvas.enabled = enabled;
		canvas.sortingOrder = order;
		return go;
	}

	/// <summary>A scene button whose onClick calls the handler.</summary>
	public static Button Btn(Transform parent, string name, UnityAction onClick)
	{
		Button button = Btn(parent, name);
		button.onClick.AddListener(onClick);
		return button;
	}

	static Button Btn(Transform parent, string name)
	{
		GameObject go = UI(parent, name);
		Button button = go.AddComponent<Button>();
		button.targetGraphic = go.AddComponent<Image>();
		return button;
	}

	/// <summary>A button in a prefab: its persistent listener calls the method on the target (see PersistentCall).</summary>
	public static Button PrefabBtn(Transform parent, string name, Component target = null, string method = null, string argument = null)
	{
		Button button = Btn(parent, name);
		PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
		call.target = target;
		call.method = method;
		call.argument = argument;
		return button;
	}

	public static InputField Field(Transform parent, string name)
	{
		InputField field = UI<InputField>(parent, name);
		field.textComponent = Txt(field.transform, "Text");
		return field;
	}

	public static Toggle Tgl(Transform parent, string name)
	{
		Toggle toggle = UI<Toggle>(parent, name);
		toggle.graphic = UI<Image>(toggle.transform, "Checkmark");
		return toggle;
	}

	public static ScrollRect Scroll(Transform parent, string name)
	{
		ScrollRect scroll = UI<ScrollRect>(parent, name);
		scroll.content = UI(scroll.transform, "Content").GetComponent<RectTransform>();
		return scroll;
	}

	public static Sprite Blank(string name)
	{
		Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		sprite.name = name;
		return sprite;
	}

	/// <summary>Gives null serialized fields of the game's types the values Unity's serializer gives them: an empty
	/// string, an empty list or array of a serializable element type, a new [Serializable] object. Fields Unity does
	/// not serialize (dictionaries, delegates, lists of plain classes) stay null.</summary>
	static void Fill(object o, int depth)
	{
		for (Type t = o.GetType(); t != null && t.Assembly == game && t.Namespace == null; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Fields))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && f.GetValue(o) == null)
				{
					Type type = f.FieldType;
					object empty = null;
					if (type == typeof(string)) empty = "";
					else if (type.IsArray && Serializable(type.GetElementType())) empty = Array.CreateInstance(type.GetElementType(), 0);
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]))
						empty = Activator.CreateInstance(type);
					else if (SerializableClass(type) && depth < 5)
					{
						empty = Activator.CreateInstance(type, true);
						Fill(empty, depth + 1);
					}
					if (empty != null) f.SetValue(o, empty);
				}
	}

	static bool Serializable(Type t)
	{
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)
			|| t.IsValueType && !t.IsGenericType || SerializableClass(t);
	}

	static bool SerializableClass(Type t)
	{
		return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
			&& !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
	}
}

/// <summary>A button's persistent listener as a scene or prefab stores it: the method named on the target component,
/// with an optional argument. A copy of a prefab calls its own copy of the target (Instantiate remaps the reference).</summary>
public class PersistentCall : MonoBehaviour
{
	public Component target;
	public string method, argument;

	void Awake()
	{
		if (target != null) GetComponent<Button>().onClick.AddListener(Call);
	}

	void Call()
	{
		MethodInfo m = target.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length == (argument == null ? 0 : 1));
		m.Invoke(target, argument == null ? null : new[] { Convert.ChangeType(argument, m.GetParameters()[0].ParameterType) });
	}
}
