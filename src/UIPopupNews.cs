/*
 * Each time it opens, shows the news picture held by the server network manager, and its button
 * opens the news link in the system browser.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupNews : UIPopup
{
    [SerializeField]
    private RawImage newsImage;

    public override void Open()
    {
        base.Open();

        newsImage.texture = ServerNetworkManager.Instance.NewsTexture;
    }

    public void OnLinkButton()
    {
        Application.OpenURL(ServerNetworkManager.Instance.NewsLink);
    }
}
