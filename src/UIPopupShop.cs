/*
 * Shows the shop with a box tab and a coin tab, rebuilding both item lists from the server bundle
 * lists on each Refresh. OpenWithValues switches to the requested tab; if the popup is already
 * active, it calls OnOpen itself instead of opening again. Horizontal scrolling is switched off
 * while the tab and lists are rebuilt, then OnOpen turns it back on and resets the scroll position
 * to the start. Coin purchases are limited to one per second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using SmartLocalization;
using UnityEngine.Purchasing;

public class UIPopupShop : UIPopup
{
    [SerializeField]
    private UITab uiTab = null;

    [SerializeField]
    private RectTransform boxListParentTransform = null;
    [SerializeField]
    private Transform listItemBoxPrefab = null;

    [SerializeField]
    private RectTransform coinListParentTransform = null;
    [SerializeField]
    private Transform listItemCoinPrefab = null;

    [SerializeField]
    private ScrollRect coinRect = null;
    [SerializeField]
    private ScrollRect boxRect = null;
    [SerializeField]
    private Text noItemText = null;

    [SerializeField]
    private BasicButton restoreBtn = null;

    [SerializeField]
    private Sprite[] icons = null;

    /// <summary>
    /// Set when the popup is created, so a coin click within the first second after creation is
    /// also ignored.
    /// </summary>
    private DateTime lastTimeClickBtnCoin = DateTime.Now;

    public override void Open()
    {
        Debug.LogWarning("UIPopupAlert shouldn't be open without parameters");
    }
    public void OpenWithValues(int tabID)
    {
        // The restore-purchases button is shown only on iPhone.
        restoreBtn.gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);

        // When the popup is already open, base.Open is skipped and OnOpen is called directly to
        // reset the scroll views after the rebuild.
        if (this.gameObject.activeSelf)
        {
            OpenAction(tabID);

            OnOpen();
        }
        else
        {
            base.Open();
            OpenAction(tabID);
        }
    }

    private void OpenAction(int tabID)
    {
        coinRect.horizontal = false;
        boxRect.horizontal = false;

        uiTab.OnTabButton(tabID);
        Refresh();
    }

    protected override void OnOpen()
    {
        coinRect.horizontalNormalizedPosition = 0f;
        boxRect.horizontalNormalizedPosition = 0f;

        coinRect.horizontal = true;
        boxRect.horizontal = true;
    }

    public override void Close()
    {
        base.Close();

        coinRect.horizontalNormalizedPosition = 0f;
        boxRect.horizontalNormalizedPosition = 0f;

        FindObjectOfType<UIViewOutgameMain>().Refresh();
    }

    public override void Refresh()
    {
        foreach (ListItemBox item in this.boxListParentTransform.GetComponentsInChildren<ListItemBox>())
        {
            // Destroy takes effect at the end of the frame, so the old rows vanish then while the
            // new rows are added right away.
            Destroy(item.gameObject);
        }

        int index = 1;
        foreach (var model in ServerNetworkManager.Instance.BoxBundleList)
        {
            Transform item = Instantiate(listItemBoxPrefab);
            item.GetComponent<ListItemBox>().UpdateEntity(index++, model.id, model.givingAmount, model.bonusAmount, model.price);
            item.SetParent(boxListParentTransform, false);
        }

        foreach (ListItemCoin item in this.coinListParentTransform.GetComponentsInChildren<ListItemCoin>())
        {
            Destroy(item.gameObject);
        }

        bool isIINListReady = false;

        // On iPhone the coin list waits for PurchaseManager to finish initialising; every other
        // platform treats the list as ready.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            isIINListReady = PurchaseManager.Instance.IsInited;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            isIINListReady = true;
        }
        else
        {
            isIINListReady = true;
        }

        if (isIINListReady)
        {
            index = 1;
            {
                foreach (var model in ServerNetworkManager.Instance.CoinBundleList)
                {
                    // Hero bundles are skipped without using up an index, so the numbering and
                    // icons follow only the coin rows that are shown.
                    if (model.isHero) continue;

                    Transform item = Instantiate(listItemCoinPrefab);
                    // Rows take icons in order and reuse the last icon once the array runs out.
                    // With 3 icons, the 5th row gets icons[2].
                    var sprite = icons[index <= icons.Length ? index - 1 : icons.Length - 1];
                    item.GetComponent<ListItemCoin>().UpdateEntity(index++, model.id, model.givingAmount, model.priceInRealMoney, model.isRemovingAds, sprite);
                    item.SetParent(coinListParentTransform, false);
                }
            }
            noItemText.gameObject.SetActive(false);
        }
        else
        {
            noItemText.gameObject.SetActive(true);
            noItemText.text = LanguageManager.Instance.GetTextValue("UI.Message.no_item_avail");

            // When IsBeta is set, only the no-item text is shown, without the alert.
            if (!ServerNetworkManager.Instance.IsBeta)
            {
                UIManager.Instance.ShowAlert("Error. No item is available for this platform.");
            }
        }
    }

    public void OnPurchaseBox(string id)
    {
        FindObjectOfType<OutgameController>().PurchaseItem(id, true);
    }
    public void OnPurchaseCoin(string id)
    {
        // Duration makes the gap absolute, so the check still works if the clock moves backwards.
        // Clicks less than 1000 ms apart, such as 400 ms, are dropped without updating the
        // timestamp.
        TimeSpan span = DateTime.Now.Subtract(lastTimeClickBtnCoin).Duration();
        if (span.TotalMilliseconds > 1000)
        {
            lastTimeClickBtnCoin = DateTime.Now;
            FindObjectOfType<OutgameController>().PurchaseItem(id, false);
        }
    }

    public void OnClickRestore()
    {
        PurchaseManager.Instance.OnRestore();
    }
}
