/*
 * Sets the sibling Text component to the localized value of key once, at Start; an empty key or a
 * missing Text leaves it unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalization : MonoBehaviour {

	public string key;
	private Text text;

	void Start () {
		text = GetComponent<Text>();
		if (string.IsNullOrEmpty(key) || text == null)
			return;
		text.text = SmartLocalization.LanguageManager.Instance.GetTextValue(key);
	}
}
