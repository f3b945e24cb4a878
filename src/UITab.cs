/*
 * Switches tabs by index. Every content panel is hidden and the one at buttonId is shown, then
 * every button gets the default colours before the chosen button is recoloured.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class UITab : MonoBehaviour
{
    [Serializable]
    public class TabButton
    {
        public Image background;
        public Text text;
        public Image icon;
    }

    [SerializeField]
    private Color selectedColor;
    [SerializeField]
    private Color unSelecteedColor;

    [SerializeField]
    private List<TabButton> tabButtons = null;

    [SerializeField]
    private List<Transform> tabContents = null;

    public void OnTabButton(int buttonId)
    {
        foreach(Transform go in tabContents)
        {
            go.gameObject.SetActive(false);
        }

        // tabContents and tabButtons share the same index, so both lists must line up and must
        // contain buttonId.
        tabContents[buttonId].gameObject.SetActive(true);

        foreach (TabButton b in tabButtons)
        {
            b.background.color = this.selectedColor;
            b.text.color = Color.white;
            b.icon.color = Color.white;
        }

        // The chosen button swaps roles: its background takes unSelecteedColor, and its text and
        // icon take selectedColor.
        tabButtons[buttonId].background.color = this.unSelecteedColor;
        tabButtons[buttonId].text.color = this.selectedColor;
        tabButtons[buttonId].icon.color = this.selectedColor;
    }
}
