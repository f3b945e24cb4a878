/*
 * Shows the first-purchase prize hero and drives one button whose meaning depends on
 * ServerNetworkManager.purchaseRewardStatus. A status of 1 sends the player to the shop, 2 claims
 * the reward through a web request, and any other value hides the button. OpenWithValues fills the
 * hero texts and OnOpen sets the button label. A successful claim marks the hero as owned,
 * refreshes the main view's reward state and shows the obtain-hero popup.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupPurchaseReward : UIPopup
{
    [SerializeField]
    private Text heroNameText;
    [SerializeField]
    private Text heroRankText;
    [SerializeField]
    private Text heroDescText;
    [SerializeField]
    private Text btnText;
    [SerializeField]
    private GameObject btn;

    private HeroModel _heroModel;

    private void Awake()
    {        
    }

    public void OpenWithValues()
    {
        base.Open();

        // The prize hero is found by matching heroID against fisrt_recharge_prize_hero_id from the
        // game config. If nothing matches, the popup keeps whatever texts it showed before.
        _heroModel = ServerNetworkManager.Instance.HeroList.Find(s => s.heroID == ServerNetworkManager.Instance.gameConstantConfig.fisrt_recharge_prize_hero_id);
        if (_heroModel == null)
        {
            OutLog.LogError("Hero model missing.");
            return;
        }

        heroNameText.text = LanguageManager.Instance.GetTextValue("Hero." + _heroModel.heroID);
        string descText = string.Empty;
        foreach (var kvp in _heroModel.bonusList)
        {
            // Each bonus becomes one bullet line: the "Bonus.<key>" text is a format string whose
            // {0} receives the bonus value.
            descText += "◎ " + string.Format(LanguageManager.Instance.GetTextValue("Bonus." + kvp.Key), kvp.Value) + "\n";
        }
        heroDescText.text = descText;
        // A rank not listed here leaves heroRankText unchanged.
        switch (_heroModel.rank)
        {
            case "hero_normal":
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_normal");
                break;
            case "hero_rare":
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_rare");
                break;
            case "hero_heroic":
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_heroic");
                break;
            case "hero_legendary":
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_legendary");
                break;
        }
    }
    protected override void OnOpen()
    {
        base.OnOpen();

        RefreshBtnStatus();
    }
    public void OnClick()
    {
        if (ServerNetworkManager.Instance.purchaseRewardStatus == 1)
        {
            SkipToPurchase();
        }
        else if (ServerNetworkManager.Instance.purchaseRewardStatus == 2)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");

            WebRequestManager.Instance.RequestPurchaseReward(
            () =>
            {
                // The loading canvas is hidden in both callbacks, so either outcome of the request
                // clears it.
                this.HideLoading();
                Close();

                _heroModel.isPossessed = true;
                FindObjectOfType<UIViewOutgameMain>().RefreshPurchaseRewardStatus();
                FindObjectOfType<OutgameController>().ShowObtainHeroPopup(_heroModel);
            },
            (error) =>
            {
                // On failure the popup stays open and the error text is shown in an alert without
                // a cancel button.
                this.HideLoading();
                UIManager.Instance.ShowAlertWithoutCancel(error);
            });
        }
    }
    private void SkipToPurchase()
    {
        Close();
        FindObjectOfType<OutgameController>().SkipToPopupShop(0);
    }
    private void HideLoading()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
    }
    private void RefreshBtnStatus()
    {
        // The button is shown again first, so a hide from an earlier refresh does not persist once
        // the status becomes 1 or 2.
        if(btn.activeSelf == false)
        {
            btn.SetActive(true);
        }

        if (ServerNetworkManager.Instance.purchaseRewardStatus == 1)
        {
            btnText.text = LanguageManager.Instance.GetTextValue("UI.Button.FistRecharge");
            return;
        }
        if (ServerNetworkManager.Instance.purchaseRewardStatus == 2)
        {
            btnText.text = LanguageManager.Instance.GetTextValue("UI.Button.Claim");
            return;
        }

        btn.SetActive(false);
    }
}
