/*
 * Shows a hero just obtained from a box, either as a new hero the player can select or as a
 * duplicate that pays coin compensation. OpenWithValues starts the open animation and fills in the
 * texts, and once fully open, OnOpen moves the tutorial arrow at tutorial step 6. In the tutorial
 * the button ends the tutorial and selects the hero; outside it, the button selects only a new
 * hero. Every Close also asks the outgame controller to check the first purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupBoxOpen : UIPopup
{
    [SerializeField]
    private UIWidgetForHero heroItem;

    [SerializeField]
    private Text infoText;

    [SerializeField]
    private RectTransform compensationBackground;
    [SerializeField]
    private Text compensationAmountText;
    [SerializeField]
    private Text btnText;

    private HeroModel heroModel;
    private bool isNewHero;

    public override void Open()
    {
        Debug.LogWarning("UIPopupBoxOpen shouldn't be open without parameters");
    }

    protected override void OnOpen()
    {
        // Only tutorial step 6 needs the arrow, so every other case returns early.
        if (ServerNetworkManager.Instance.inTutorial == false || ServerNetworkManager.Instance.LocalTutorialStep != 6)
        {
            return;
        }

        UIPopupTutorial popupTutorial = FindObjectOfType<UIPopupTutorial>();
        popupTutorial.SetArrow(ServerNetworkManager.Instance.LocalTutorialStep);
    }

    public void OpenWithValues(HeroModel newHeroModel, bool isNew, int compensationAmount)
    {
        base.Open();

        heroModel = newHeroModel;
        heroItem.UpdateEntity(newHeroModel);
        isNewHero = isNew;

        if (isNew)
        {
            btnText.text = LanguageManager.Instance.GetTextValue("UI.Select");
            infoText.text = LanguageManager.Instance.GetTextValue("UI.Message.character_new");
            compensationBackground.gameObject.SetActive(false);
        }
        else
        {
            btnText.text = LanguageManager.Instance.GetTextValue("UI.Button.OK");
            infoText.text = LanguageManager.Instance.GetTextValue("UI.Message.character_possessed");
            // The amount fills the first placeholder of the localized compensation template.
            compensationAmountText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.coin_compensation"), compensationAmount);
            compensationBackground.gameObject.SetActive(true);
        }
    }

    public void OnClickBtnOK()
    {
        // In the tutorial the hero is selected whether it is new or not. First the step is saved
        // as the last one and reported, and the tutorial, this pop-up and the inventory are
        // closed.
        if (ServerNetworkManager.Instance.inTutorial)
        {
            ServerNetworkManager.Instance.SaveLocalTutorialStep(ServerNetworkManager.maxTutorialStep);
            RealtimeNetworkManager.selectMap = 6;
            WebRequestManager.Instance.ReportTutorialStep(ServerNetworkManager.Instance.LocalTutorialStep, null, null);
            FindObjectOfType<UIPopupTutorial>().Close();
            Close();
            FindObjectOfType<UIPopupInventory>().Close();
            FindObjectOfType<OutgameController>().SelectHero(heroModel, delegate()
            {
                // The main view refreshes only after selection finishes, inside its callback.
                FindObjectOfType<UIViewOutgameMain>().Refresh();
            });
            FindObjectOfType<OutgameController>().CheckOthers();

            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_tutorial, string.Empty);
        }
        else
        {
            if (isNewHero)
            {
                FindObjectOfType<OutgameController>().SelectHero(heroModel, delegate()
                {
                    FindObjectOfType<UIViewOutgameMain>().Refresh();
                });
            }

            Close();
        }
    }

    public override void Close()
    {
        base.Close();
        // This runs even when base.Close ignores the call during an animation.
        FindObjectOfType<OutgameController>().CheckFirstPurchase();
    }
}
