/*
 * Sets up the persistent managers once and chooses the display language. It then starts OneSDK
 * and, on iOS, the Yodo1 analytics and video ad SDKs. Awake treats a GameObject named Managers as
 * a marker, so later loads of a scene carrying this component do nothing. The language is chosen
 * before OneSDK is initialised.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class ManagerLoader : MonoBehaviour 
{
	[SerializeField] private Transform managersPrefabe;
    [SerializeField] private GameObject yodo1SDK;

	private void Awake()
	{
		// The lookup is by name only, so any object called Managers, even an unrelated one, skips
		// the whole setup.
		GameObject objectGroup = GameObject.Find("Managers");
		if(objectGroup == null)
		{
			Transform managers = GameObject.Instantiate<Transform>(managersPrefabe);
			managers.name = "Managers";
			LanguageManager languageManager = LanguageManager.Instance;
			// Reparents the language manager under the new Managers object.
			FindObjectOfType<LanguageManager>().transform.parent = managers;
			SelectLanguageManagerLanguage();

            FindObjectOfType<OutgameController>().InitOneSDK();

            //初始化YodoSDK
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameObject.Instantiate(yodo1SDK);
                Debug.Log("dev-->yodo1 is init....");
                Yodo1U3dAnalytics.AnalyticsWithConfig();
                Yodo1U3dAdVideo.InitAdVideoSDK();
            }

            
		}
	}

	/// <summary>
	/// Selects the language manager language.
	/// </summary>
	private void SelectLanguageManagerLanguage()
	{
		if(OptionManager.Instance.IsLanguageSelected)
		{
			string _lang = OptionManager.Instance.Language.ToString();
			// The saved choices zh_cht and zh_chs are rewritten to the hyphenated codes; every
			// other saved value is passed as its enum name.
			if(_lang == "zh_cht")
				LanguageManager.Instance.ChangeLanguage("zh-CHT");
			else if(_lang == "zh_chs")
				LanguageManager.Instance.ChangeLanguage("zh-CHS");
			else
				LanguageManager.Instance.ChangeLanguage(_lang);	
		}
		else
		{
			SmartCultureInfo _smartInfo = LanguageManager.Instance.GetDeviceCultureIfSupported();
			// Any Chinese system language, traditional included, is forced to simplified,
			// replacing the device culture result.
			if(Application.systemLanguage == SystemLanguage.ChineseSimplified || 
			   Application.systemLanguage == SystemLanguage.ChineseTraditional ||
			   Application.systemLanguage == SystemLanguage.Chinese)
			{
				_smartInfo = new SmartCultureInfo("zh-CHS", "Chinese Simplified", "Chinese", false);
			}
			
			if(_smartInfo != null)
			{
				LanguageManager.Instance.ChangeLanguage(_smartInfo.languageCode);
				string _lcode = _smartInfo.languageCode;
				Debug.Log("ManagerLoader.SelectLanguageManagerLanguage: " + _lcode);	
				if(_lcode == "zh-CHS" || _lcode == "zh-Hans")
					OptionManager.Instance.Language = OptionManager.LanguageModeType.zh_chs;
				else
					OptionManager.Instance.Language = (OptionManager.LanguageModeType)System.Enum.Parse(typeof(OptionManager.LanguageModeType), _lcode, true);
			}
			else
				LanguageManager.Instance.ChangeLanguage(OptionManager.LanguageModeType.en.ToString());
		}
	}
}
