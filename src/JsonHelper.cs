/*
 * Wraps arrays in a serializable object with an Items field, because JsonUtility handles objects
 * rather than top-level arrays, so the JSON has the form {"Items":[...]}.
 */
using UnityEngine;

public static class JsonHelper
{
	public static T[] FromJson<T>(string json)
	{
        Debug.LogError(json);
		Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
		return wrapper.Items;
	}

	public static string ToJson<T>(T[] array)
	{
		Wrapper<T> wrapper = new Wrapper<T>();
		wrapper.Items = array;
		return JsonUtility.ToJson(wrapper);
	}

	public static string ToJson<T>(T[] array, bool prettyPrint)
	{
		Wrapper<T> wrapper = new Wrapper<T>();
		wrapper.Items = array;
		return JsonUtility.ToJson(wrapper, prettyPrint);
	}

	[System.Serializable]
	private class Wrapper<T>
	{
		public T[] Items;
	}
}
