/*
 * A feed entry that shows one line of given text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemNormalFeed : ListItemFeed {

    [SerializeField]
    private Text normalText;

    public void SetFeed(string textToUse) {
        normalText.text = textToUse;
    }
}
