// Stand-in for the SmartLocalization package: a LanguageManager singleton GameObject reading the language files
// src/Resources/Languages/<code>.json (flat key/text objects) for the languages there are; only the members the
// game calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public SmartCultureInfo(string languageCode, string englishName, string nativeName, bool isRightToLeft) { this.languageCode = languageCode; }
	}

	public delegate void ChangeLanguageEventHandler(LanguageManager languageManager);

	public class LanguageManager : MonoBehaviour
	{
		static LanguageManager instance;
		Dictionary<string, string> texts = new Dictionary<string, string>();
		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }
		public event ChangeLanguageEventHandler OnChangeLanguage;

		/// <summary>Found in the scene, or made on first use, as the package does.</summary>
		public static LanguageManager Instance
		{
			get
			{
				if (instance == null) instance = FindObjectOfType<LanguageManager>() ?? new GameObject("LanguageManager").AddComponent<LanguageManager>();
				return instance;
			}
		}

		static string Folder { get { return Path.Combine(Resources.folder, "Languages"); } }
		public bool IsLanguageSupported(string code) { return File.Exists(Path.Combine(Folder, code + ".json")); }

		/// <summary>The device's language when there is a file for it (the stand-in device speaks Application.systemLanguage).</summary>
		public SmartCultureInfo GetDeviceCultureIfSupported()
		{
			string code = Application.systemLanguage == SystemLanguage.Korean ? "ko"
				: Application.systemLanguage == SystemLanguage.ChineseSimplified ? "zh-CHS"
				: Application.systemLanguage == SystemLanguage.English ? "en" : null;
			return code != null && IsLanguageSupported(code) ? new SmartCultureInfo(code, Application.systemLanguage.ToString(), code, false) : null;
		}

		public void ChangeLanguage(string code)
		{
			if (!IsLanguageSupported(code)) { Debug.LogError("LanguageManager: language not supported: " + code); return; }
			JsonData json = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Folder, code + ".json")));
			texts = json.Keys.ToDictionary(k => k, k => (string)json[k]);
			CurrentlyLoadedCulture = new SmartCultureInfo(code, code, code, false);
			if (OnChangeLanguage != null) OnChangeLanguage(this);
		}

		public string GetTextValue(string key) { string v; return texts.TryGetValue(key, out v) ? v : null; }
	}
}
