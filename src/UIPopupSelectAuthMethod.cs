/*
 * Offers the login choices: at start only the guest button is shown and both social buttons are
 * hidden. Either handler stores the chosen LoginMode in OptionManager and then reloads the
 * out-game scene.
 */
using UnityEngine;

using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class UIPopupSelectAuthMethod : UIPopup
{
    [SerializeField]
    private RectTransform socialLoginButtonGoogle = null;
    [SerializeField]
    private RectTransform socialLoginButtoniOS = null;
    [SerializeField]
    private RectTransform guestLoginButton = null;

    void Start()
    {
        this.socialLoginButtonGoogle.gameObject.SetActive(false);
        this.socialLoginButtoniOS.gameObject.SetActive(false);
        this.guestLoginButton.gameObject.SetActive(true);
    }
    
    public override void Open()
    {
        base.Open();
    }

    public void OnPlatformDefaultSocialButton()
    {
        // The mode is stored before the reload so that it is already set when the new scene loads.
        OptionManager.Instance.LoginMode = OptionManager.LoginModeType.PLATFORM_DEFAULT;
        SceneChangeManager.Instance.LoadOutGame(true);
    }
    public void OnGuestButton()
    {
        OptionManager.Instance.LoginMode = OptionManager.LoginModeType.GUEST;
        SceneChangeManager.Instance.LoadOutGame(true);
    }
}
