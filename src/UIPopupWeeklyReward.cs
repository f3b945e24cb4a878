/*
 * Shows the last weekly rating and the number of boxes received, and refreshes the out-game main
 * view before closing.
 */
using UnityEngine;
using UnityEngine.UI;

using SmartLocalization;

public class UIPopupWeeklyReward : UIPopup
{
    [SerializeField]
    private Text eloText = null;
    [SerializeField]
    private Text receivedBoxNumberText = null;
    [SerializeField]
    private Text receivedBoxText = null;

    public void Refresh(int lastElo, int receivedBox)
    {
        this.eloText.text = "Elo: " + lastElo.ToString();
        this.receivedBoxNumberText.text = "x" + receivedBox.ToString();

        // Exactly one box uses the singular text. Any other count, including 0, uses the plural
        // format: 3 gives "x3" and the plural text filled with 3.
        if (receivedBox == 1)
        {
            this.receivedBoxText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Box.Singular"), 1);
        }
        else
        {
            this.receivedBoxText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Box"), receivedBox);
        }
    }

    public override void Close()
    {
        FindObjectOfType<UIViewOutgameMain>().Refresh();
        base.Close();
    }
}
