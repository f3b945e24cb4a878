/*
 * Fills the options popup from the network, option and realtime singletons each time it opens, and
 * writes toggle and dropdown changes straight back into OptionManager. Open calls Refresh after
 * the base open, so every opening rebuilds the language list and reads the sound, music and
 * vibration settings again. A language change takes effect only after the player confirms an
 * alert: the stored language is then set and the out-game scene reloads. Cancelling puts the
 * dropdown back on the stored language.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

using System.Globalization;

public class UIPopupOption : UIPopup
{
    [SerializeField]
    private RectTransform guestWarning = null;
    [SerializeField]
    private RectTransform socialStatus = null;
    [SerializeField]
    private Text socialAuthInfoText = null;
    [SerializeField]
    private Text socialUnauthedWarningText = null;

    [SerializeField]
    private RectTransform socialLoginButtonGoogle = null;
    [SerializeField]
    private RectTransform socialLoginButtoniOS = null;

    [SerializeField]
    private Text nickName = null;
    [SerializeField]
    private Text versionInfoText = null;
    [SerializeField]
    private InputField userID = null;
    [SerializeField]
    private Toggle soundToggle = null;
    [SerializeField]
    private Toggle bgmToggle = null;
    [SerializeField]
    private Toggle vibrationToggle = null;
    [SerializeField]
    private Dropdown langugateDropDown = null;
    [SerializeField]
    private Dropdown serverDropDown = null;
    
    /// <summary>
    /// Found once by type in Awake, and BindAccount calls through it; if the scene has no
    /// OutgameController it stays null.
    /// </summary>
    private OutgameController outgameController;

    private void Awake()
    {
        outgameController = FindObjectOfType<OutgameController>();
    }
    
    private void Start()
    {
    }
   
    public void BindAccount()
    {
        this.outgameController.BindAuthToExistingGuestAccount();
    }
   
    public override void Open()
    {
        base.Open();
        Refresh();
    }

    public override void Refresh()
    {
        // Both status panels are hidden on every refresh, and nothing in this class turns them
        // back on.
        this.guestWarning.gameObject.SetActive(false);
        this.socialStatus.gameObject.SetActive(false);

        nickName.text = ServerNetworkManager.Instance.NickNameWithoutTail;
        // The build part comes from RetrieveBuildName, which shows "Unknown" when OptionManager
        // has no manifest data.
        versionInfoText.text = "Version: " + Application.version + " (Build " + this.RetrieveBuildName() + ")\nNetwork Compatibility Version: " + RealtimeNetworkManager.Instance.Version;
        // The auth key field is cleared on each refresh and is filled again only by OnClickBtnID.
        userID.text = string.Empty;
        soundToggle.isOn = OptionManager.Instance.IsSoundOn;
        bgmToggle.isOn = OptionManager.Instance.IsBGMOn;
        vibrationToggle.isOn = OptionManager.Instance.IsVibrationOn;

        // The options are cleared first so that repeated opens do not append the languages twice.
        langugateDropDown.ClearOptions();
        // Entries are added in enum declaration order. The cast on the value line below picks the
        // right entry only while the enum's integer values match those positions: 0, 1, 2 and so
        // on.
        foreach (var eachMode in Enum.GetValues(typeof(OptionManager.LanguageModeType)))
        {
            var strEachMode = eachMode.ToString();

            if (strEachMode == "zh_cht")
            {
                langugateDropDown.options.Add(new Dropdown.OptionData("繁體中文"));
            }
            else if (strEachMode == "zh_chs")
            {
                langugateDropDown.options.Add(new Dropdown.OptionData("简体中文"));
            }
            else
            {
                // Every other enum name must be a culture name that CultureInfo accepts, or the
                // constructor throws. NativeName shows the language in its own script.
                var langData = new Dropdown.OptionData(new CultureInfo(strEachMode).NativeName);
                langugateDropDown.options.Add(langData);
            }
        }

        langugateDropDown.value = (int)OptionManager.Instance.Language;
        langugateDropDown.RefreshShownValue();
    }

    private string RetrieveBuildName()
    {
        var manifest = OptionManager.Instance.ManifestData;
        if (manifest != null) return manifest.buildNumber;
        return "Unknown";
    }

    public void OnSoundToggle()
    {
        OptionManager.Instance.IsSoundOn = soundToggle.isOn;
    }

    public void OnBGMToggle()
    {
        OptionManager.Instance.IsBGMOn = bgmToggle.isOn;
    }

    public void OnVibrationToggle()
    {
        OptionManager.Instance.IsVibrationOn = vibrationToggle.isOn;
    }

    public void OnLangguageDropDown(int id)
    {
        // Returns early when the selection already matches the stored language. This also covers
        // the cancel path below, which resets the dropdown to that language.
        if (langugateDropDown.value == (int)OptionManager.Instance.Language) return;

        UIManager.Instance.ShowAlertLocalized("UI.Message.language_change", 
        () =>
        {
            // The id is cast straight to the enum, relying on the same position-to-value match
            // that Refresh uses.
            OptionManager.Instance.Language = (OptionManager.LanguageModeType)id;
            SceneChangeManager.Instance.LoadOutGame(true);
        }, () =>
        {
            langugateDropDown.value = (int)OptionManager.Instance.Language;
        });
    }

    public void OnServerDropDown(int id)
    {
        OptionManager.Instance.Server = (OptionManager.ServerModeType)id;
    }

    public void OnClickBtnID()
    {
        userID.text = ServerNetworkManager.Instance.AuthKey;
    }

    public void OutLogSwitch()
    {
        OutLog.OnClickSwitch();
    }
}
