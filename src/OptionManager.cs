/*
 * Keeps the player's options (login mode, music, sound and vibration switches, language and server
 * choice) in fields, reads them from PlayerPrefs and writes each one back when its property is
 * set. Every getter calls LoadData first if nothing has been loaded yet, so values are correct
 * even when read before Awake; Awake then loads again in any case. Each setter goes through a Save
 * method that updates the field and its PlayerPrefs key together. The Language setter also
 * switches the LanguageManager's active language. LoadData also reads the cloud build manifest
 * resource into ManifestData.
 */
using SmartLocalization;

using System;
using UnityEngine;

public class OptionManager : MonoBehaviour
{
	// 유니티 클라우드 빌드에서 생성되는 파일로 커밋해시값이나 프로젝트 값, 패키지 값 등을 확인할 수 있다
	public class UnityCloudBuildManifestData
	{
		// 유니티 클라우드 빌드에서 생성됨
		public string scmCommitId;	// 빌드 시작 시의 리비전 아이디 값
		public string scmBranch;	// trunk
		public string buildNumber;	// 빌드 번호
		public string buildStartTime;

		public string projectId;	// 클라우드 프로젝트 아이디
		public string bundleId;		// 앱 번들 아이디

		public string unityVersion;	// 5.6.1p1 등..	5.6.1에서 패치된 버전
		public string xcodeVersion;	// 8.2 등..
		public string cloudBuildTargetName;	// Android, iOS 등
	}

	public enum LoginModeType
	{
		UNSET,
		GUEST,
		PLATFORM_DEFAULT,
	}
	public enum LanguageModeType
	{
		en,
		ko,
		zh_chs,//简体
	}

	 public enum ServerModeType
	{
		AUTO,
		EU,
		AMERICA,
		ASIA,
        KOREA,
	}

	// Instance
	static OptionManager instance = null;
	/// <summary>
	/// Finds the first OptionManager in the loaded scenes and caches it; while none exists it stays
	/// null and the search runs again on each call.
	/// </summary>
	public static OptionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<OptionManager>();
			}
			return instance;
		}
	}

	// Properties
	[SerializeField]
	UnityCloudBuildManifestData manifestData;
	public UnityCloudBuildManifestData ManifestData
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return manifestData;
		}
	}

	[SerializeField]
	LoginModeType loginMode = LoginModeType.UNSET;
	public LoginModeType LoginMode
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return loginMode;
		}
		set { SaveLoginMode(value); }
	}

	[SerializeField]
	bool isBGMOn = true;
	public bool IsBGMOn
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return isBGMOn;
		}
		set { SaveBGM(value); }
	}

	[SerializeField]
	bool isSoundOn = true;
	public bool IsSoundOn
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return isSoundOn;
		}
		set { SaveSound(value); }
	}

	[SerializeField]
	bool isVibrationOn = true;
	public bool IsVibrationOn
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return isVibrationOn;
		}
		set { SaveVibration(value); }
	}

	// Language
	[SerializeField]
	LanguageModeType language;
	public LanguageModeType Language
	{
		get
		{
			 if (!isValueLoaded) LoadData();
			return language;
		}
		set
		{ 
			SaveLanguage(value);

			// 언어 변경에 맞춰 로컬라이즈 언어도 교체한다..
			string mode = OptionManager.Instance.Language.ToString();

			if( mode == "zh_cht" )
				LanguageManager.Instance.ChangeLanguage("zh-CHT");
			else if( mode == "zh_chs" )
				LanguageManager.Instance.ChangeLanguage("zh-CHS");
			else
    			LanguageManager.Instance.ChangeLanguage(mode);
		}
	}
	public bool IsLanguageSelected
	{
		get
		{
			// Tests only for the key, without loading, so it becomes true once any language has
			// been saved through the setter.
			return PlayerPrefs.HasKey("option_language_type");
		}
	}

	[SerializeField]
	ServerModeType server = ServerModeType.AUTO;
	public ServerModeType Server
	{
		get
		{
			if (!isValueLoaded) LoadData();
			return server;
		}
		set { SaveServer(value); }
	}


	void Awake()
	{
		LoadData();
	}

	bool isValueLoaded = false;
	void LoadData()
	{
		// Set before reading, so getters called during or after the load never start another one;
		// only Awake loads again.
		isValueLoaded = true;

		if (PlayerPrefs.HasKey("option_login_mode"))
		{
			int mode = PlayerPrefs.GetInt("option_login_mode");
			// The stored int is cast without a range check, so a stored 5 becomes an unnamed
			// LoginModeType value.
			loginMode = (LoginModeType)mode;
		}
		if (PlayerPrefs.HasKey("option_is_bgm_on"))
		{
			int isOn = PlayerPrefs.GetInt("option_is_bgm_on");
			// Stored as 1 or 0; any other stored int reads as false.
			if (isOn == 1) isBGMOn = true;
			else isBGMOn = false;
		}
		if (PlayerPrefs.HasKey("option_is_sound_on"))
		{
			int isOn = PlayerPrefs.GetInt("option_is_sound_on");
			if (isOn == 1) isSoundOn = true;
			else isSoundOn = false;
		}
		if (PlayerPrefs.HasKey("option_is_vibration_on"))
		{
			int isOn = PlayerPrefs.GetInt("option_is_vibration_on");
			if (isOn == 1) isVibrationOn = true;
			else isVibrationOn = false;
		}
		if (PlayerPrefs.HasKey("option_language_type"))
		{
			string lang = PlayerPrefs.GetString("option_language_type");
			// The stored string must be an enum member name such as zh_chs. Any other name makes
			// Enum.Parse throw, which also skips the server reset and the manifest load below.
			language = (LanguageModeType)System.Enum.Parse(typeof(LanguageModeType), lang);
		}

		// No support for server mode
		server = ServerModeType.AUTO;

		// Load Cloud Build Manifest
		TextAsset manifestFile = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
		if (manifestFile != null)
		{
			// Replaces manifestData as a whole; when the resource is missing, the value serialized
			// in the Inspector stays.
			manifestData = JsonUtility.FromJson<UnityCloudBuildManifestData>(manifestFile.text);
		}
		else {
			Debug.Log("OptionManager.LoadData: No cloud manifest");
		}
	}

	// Save Data
	void SaveLoginMode(LoginModeType mode)
	{
		loginMode = mode;
		Debug.Log("OptionManager.SaveLoginMode: " + (int)mode);
		PlayerPrefs.SetInt("option_login_mode", (int)mode);
	}
	void SaveBGM(bool isOn)
	{
		isBGMOn = isOn;
		Debug.Log("OptionManager.SaveBGM: " + isOn);
		if (isOn)
		{
			PlayerPrefs.SetInt("option_is_bgm_on", 1);
		}
		else
		{
			PlayerPrefs.SetInt("option_is_bgm_on", 0);
		}
	}
	void SaveSound(bool isOn)
	{
		isSoundOn = isOn;
		Debug.Log("OptionManager.SaveSound: " + isOn);
		if (isOn)
		{
			PlayerPrefs.SetInt("option_is_sound_on", 1);
		}
		else
		{
			PlayerPrefs.SetInt("option_is_sound_on", 0);
		}
	}
	void SaveVibration(bool isOn)
	{
		isVibrationOn = isOn;
		Debug.Log("OptionManager.SaveVibration: " + isOn);
		if (isOn)
		{
			PlayerPrefs.SetInt("option_is_vibration_on", 1);
		}
		else
		{
			PlayerPrefs.SetInt("option_is_vibration_on", 0);
		}
	}
	void SaveLanguage(LanguageModeType mode)
	{
		language = mode;
		Debug.Log("OptionManager.SaveLanguage: " + mode);
		// Stored as the enum name so that LoadData can parse it back with Enum.Parse.
		PlayerPrefs.SetString("option_language_type", mode.ToString());
	}
	void SaveServer(ServerModeType mode)
	{
		server = mode;
		Debug.Log("OptionManager.SaveServer: " + (int)mode);
		// LoadData never reads this key and sets server to AUTO on every load, so a saved choice
		// lasts only until the next load.
		PlayerPrefs.SetInt("option_server_mode", (int)mode);
	}
}
