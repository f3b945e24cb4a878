/*
 * Shows the result of opening several boxes at once: one hero widget per opened box, each marked
 * as either new or turned into coins, plus a line with the total coins. OpenWithValue fills the
 * widgets and the coin text. OnOpen rebuilds the layouts and sizes the popup to fit the content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupMultiBoxesRewards : UIPopup
{
    [SerializeField]
    private RectTransform textCoinParent;
    [SerializeField]
    private Text textCoin;
    [SerializeField]
    private RectTransform verticalNode;
    [SerializeField]
    private RectTransform rewardHeroes;
    [SerializeField]
    private RectTransform heroIconParent;

    private List<OpenBoxModel> models;
    /// <summary>
    /// Ten widgets, built on the first open and reused after that; models past the tenth are not
    /// shown, and their coins are not counted.
    /// </summary>
    private UIPropWIdget[] propWidgets;

    protected override void OnOpen()
    {
        if(textCoinParent.gameObject.activeSelf)
        {
            textCoinParent.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();            
            LayoutRebuilder.ForceRebuildLayoutImmediate(textCoinParent);
        }
        
        verticalNode.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        LayoutRebuilder.ForceRebuildLayoutImmediate(verticalNode);

        Vector2 popSizeDelta = GetComponent<RectTransform>().sizeDelta;
        // The popup height is the content height plus 180, so content 600 tall gives a popup 780
        // tall; the width is kept.
        popSizeDelta.y = verticalNode.sizeDelta.y + 180;
        GetComponent<RectTransform>().sizeDelta = popSizeDelta;
    }

    public void OpenWithValue(List<OpenBoxModel> _models)
    {
        this.models = _models;
        Open();
        if (propWidgets == null)
        {
            propWidgets = new UIPropWIdget[10];
            for (int i = 0; i < 10; i++)
            {
                propWidgets[i] = new UIPropWIdget(heroIconParent);
            }
        }

        int totalCoins = 0;

        // An empty list leaves the widgets and the coin text as they were.
        if (models.Count > 0)
        {
            for (int i = 0; i < propWidgets.Length; i++)
            {
                if (i >= models.Count)
                {
                    propWidgets[i].SetStatus(false);
                    continue;
                }

                propWidgets[i].SetStatus(true);
                propWidgets[i].UpdateProp(models[i].avatar.name);

                totalCoins += models[i].coins;

                // A box with non-zero coins gets the coin mark and any other box gets the new
                // mark, so each shown widget carries exactly one of the two.
                propWidgets[i].SetMarkCoinStatus(models[i].coins != 0);
                propWidgets[i].SetMarkNewStatus(models[i].coins == 0);
            }

            textCoinParent.gameObject.SetActive(totalCoins > 0);
            textCoin.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.character_possessed2"), totalCoins);
        }
    }          

    public void OnClickBtn()
    {
        
    }
}
