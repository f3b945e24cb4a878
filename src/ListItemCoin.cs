/*
 * Fills one shop row for a coin pack from the values passed into UpdateEntity, including its
 * thumbnail, ad-removal text and a real-money price string. A purchase click sends the stored id
 * to the first UIPopupShop found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemCoin : MonoBehaviour {

	[SerializeField] 
    private Text itemNameText;
	[SerializeField] 
    private Text descImageText;

	[SerializeField] 
    private Text descText;

	[SerializeField] 
    private Text priceText;

	[SerializeField] 
    private Image thumbnailImage;

    string coinId;
    
    
    public void UpdateEntity(int index, string id, int givingAmount, string priceInRealMoney, bool isRemovingAds, Sprite _sprite)
    {
        coinId = id;
        itemNameText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Coinpack") + " #" + index;
        thumbnailImage.overrideSprite = _sprite;
        // The thumbnail takes the sprite texture's pixel size, so _sprite must not be null.
        thumbnailImage.rectTransform.sizeDelta = new Vector2(_sprite.texture.width, _sprite.texture.height);

		// The no-ads text appears only if ads are still on and this pack removes them.
		if (!ServerNetworkManager.Instance.IsAdsRemoved &&  isRemovingAds) {
			descText.text = string.Format (SmartLocalization.LanguageManager.Instance.GetTextValue ("UI.Shop.Coin.NoAds"), string.Format("{0:#,###0.#}", givingAmount));
		} else {
			descText.text = string.Format (SmartLocalization.LanguageManager.Instance.GetTextValue ("UI.Shop.Coin"), string.Format("{0:#,###0.#}", givingAmount));
		}


        // On iPhone the string is shown as given. Elsewhere, a value that parses as a float gets ￥
        // and "N" formatting, such as "1200" giving "￥1,200.00". An unparseable value is shown
        // unchanged.
        if (Application.platform == RuntimePlatform.IPhonePlayer){
			priceText.text = priceInRealMoney;
		}
		else{
			float val = 0;
            if (float.TryParse(priceInRealMoney, out val))
			{
                priceText.text = "￥" + string.Format("{0:N}", val);
            }
			else	
			{
				priceText.text = priceInRealMoney;
			}
		}
    }

    public void OnPurchaseButton()
    {
        FindObjectOfType<UIPopupShop>().OnPurchaseCoin(coinId);
    }
}
