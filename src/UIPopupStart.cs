/*
 * Sets the two localized mode descriptions on open. OnOpen starts the battle-select tutorial check
 * when the stored tutorial step is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupStart : UIPopup
{
    [SerializeField]
    private Text rankDescText = null;
    [SerializeField]
    private Text friendDescText = null;

    public override void Open()
    {
        base.Open();
        rankDescText.text = LanguageManager.Instance.GetTextValue("UI.Start.Ranked");
        friendDescText.text = LanguageManager.Instance.GetTextValue("UI.Start.Friends");
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        // The key is written as 0 on first use, so a fresh install always reaches the check below.
        if (!PlayerPrefs.HasKey("BattleSelectTutorialStep"))
        {
            PlayerPrefs.SetInt("BattleSelectTutorialStep", 0);
        }
        int step = PlayerPrefs.GetInt("BattleSelectTutorialStep", 0);

        if (step == 0)
            FindObjectOfType<OutgameController>().CheckBattleSelectTutorial(step);
    }
}
