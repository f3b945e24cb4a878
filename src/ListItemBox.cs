/*
 * Fills one shop row for a box pack from the values passed into UpdateEntity, and forwards
 * purchase clicks with the stored id to the first UIPopupShop found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemBox : MonoBehaviour {

	[SerializeField] 
    private Text descImageText;
	
	[SerializeField] 
    private Text itemNameText;

	[SerializeField] 
    private Text descText;

	[SerializeField] 
    private Text priceText;

	[SerializeField] 
    private Image thumbnailImage;

    private string boxId;
    public void UpdateEntity(int index, string id, int givingAmount, int bonusAmount, int price)
    {
        boxId = id;
        itemNameText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Boxpack") + " #" + index;
        
        descImageText.text = "x " + givingAmount.ToString();

        // The bonus count picks the text: 1 uses the singular form, other nonzero counts the
        // plural, and 0 the plain form. For example, 11 given with bonus 1 passes 10 and 1.
        if (bonusAmount == 1)
        {
            descText.text =  string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Box.Bonus.Singular"), givingAmount - bonusAmount, bonusAmount);
        }
        else if (bonusAmount != 0)
        {
            descText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Box.Bonus"), givingAmount - bonusAmount, bonusAmount);
        }
        else
        {
            descText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Box"), givingAmount);
        }
        // The price is formatted with digit grouping by the current culture, such as 12500 shown
        // as "12,500".
        priceText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Coin"), string.Format("{0:#,###0.#}", price));
    }

    public void OnPurchaseButton()
    {
        // boxId is set only by UpdateEntity, so that must run before a purchase.
        FindObjectOfType<UIPopupShop>().OnPurchaseBox(boxId);
    }
}
