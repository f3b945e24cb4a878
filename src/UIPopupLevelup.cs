/*
 * Shows the level-up popup: OpenWithValues opens it, writes the new level and fills the localized
 * reward text with the box count, while plain Open only logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupLevelup : UIPopup
{
    [SerializeField]
    private Text newLevelText;
    [SerializeField]
    private Text rewardDescText;

    public override void Open()
    {
        Debug.LogWarning("UIPopupLevelup shouldn't be open without parameters");
    }

    public void OpenWithValues(int level, int rewardBoxCount)
    {
        base.Open();

        newLevelText.text = "LEVEL "+level;
        rewardDescText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Levelup.Reward"), rewardBoxCount);
    }
}
