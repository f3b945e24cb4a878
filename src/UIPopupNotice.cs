/*
 * Lists notices in a dynamic scroll view and shows one at a time. OpenNoticePopup first asks the
 * server network manager for all notices, while OpenNoticePopupWithoutRequest uses what it already
 * holds. Both go through OpenAction, which fills the list and opens the first notice. OpenNotice
 * fetches one notice's full content by id and shows it either as text or as a picture loaded by a
 * coroutine, with an optional link button. selectIndex is set before scrollView.SelectItem is
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupNotice : UIPopup
{
    [SerializeField]
    private Text textContent;
    [SerializeField]
    private Text textContentTitle;
    [SerializeField]
    private ScrollRect contentScrollRect;
    [SerializeField]
    private RawImage img;
    [SerializeField]
    private Texture2D loadingImg;
    [SerializeField]
    private Button btnUrl;
    [SerializeField]
    private Text btnUrlText;
    public DynamicScrollView scrollView;

    /// <summary>
    /// Index of the notice last shown; set only after that notice's content has loaded and parsed.
    /// </summary>
    [HideInInspector]
    public int selectIndex;

    /// <summary>
    /// Handle of the running picture download, kept so that a newer download can stop it.
    /// </summary>
    private Coroutine loadImgCoroutine;

    protected override void OnOpen()
    {
        scrollView.scrollRect.verticalNormalizedPosition = 1;
        contentScrollRect.verticalNormalizedPosition = 1;
    }

    public void OpenNoticePopup()
    {
        // The old notice text is cleared before the request so it isn't shown while the new list
        // loads.
        textContent.text = string.Empty;
        textContentTitle.text = string.Empty;
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.RequestAllNotices(delegate ()
        {
            OpenAction();
            UIManager.Instance.HideCanvas("Loading Canvas");
            
        }, delegate (string error)
        {            
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });        
    }

    public void OpenNoticePopupWithoutRequest()
    {
        OpenAction();
    }

    void OpenAction()
    {
        Open();
        int count = ServerNetworkManager.Instance.GetNoticeDataCount();
        // The scroll view is set up only once; later openings just update the count.
        if (!scrollView.isInit)
        {
            scrollView.Init(GenItems(), count);
        }
        scrollView.ManualUpdateItems(count);
        // With no notices, the title shows a no-notice message and the link button is hidden;
        // otherwise notice 0 is opened, which sends one more request.
        if (count == 0)
        {
            textContentTitle.text = LanguageManager.Instance.GetTextValue("UI.Message.no_notice");
            textContent.text = string.Empty;
            btnUrl.gameObject.SetActive(false);
        }
        else
        {
            OpenNotice(0);
        }
    }

    List<DynamicScrollViewItem> GenItems()
    {
        List<DynamicScrollViewItem> items = new List<DynamicScrollViewItem>();
        // Builds one item per visible slot, viewCount in all, each from the notice list item
        // resource.
        for (int i = 0; i < scrollView.viewCount; i++)
        {
            ListItemNotice item = new ListItemNotice(scrollView, "UI/List Item Notice", i);
            items.Add(item);
        }
        return items;
    }

    public void OpenNotice(int _index)
    {
        NoticeStruct notice = ServerNetworkManager.Instance.GetNoticeByIndex(_index);
        // A null notice is logged and nothing is requested, so the loading canvas is never shown
        // on this path.
        if (notice == null)
        {
            Debug.LogError("Notice data is null.");
            return;
        }
        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestSpecificNotice(notice.id, delegate (string str)
        {
            // An empty reply is logged and the canvas hidden. A reply that fails to parse is
            // logged and leaves the view as it was.
            if (string.IsNullOrEmpty(str))
            {
                Debug.LogError("Notice Content is null.");
                UIManager.Instance.HideCanvas("Loading Canvas");
                return;
            }
            NoticeStruct _noticeContent = JsonUtility.FromJson<NoticeStruct>(str);
            if (_noticeContent == null)
            {
                Debug.LogError("Parse Notice Content failed.");
            }
            else
            {
                // Text notices hide the picture. Any other type treats content as a picture URL:
                // it shows loadingImg at height 600 until the picture arrives and hides the text.
                if (_noticeContent.type == (int)NoticeType.TEXT)
                {
                    img.gameObject.SetActive(false);
                    textContent.gameObject.SetActive(true);
                    textContentTitle.gameObject.SetActive(true);
                    textContent.text = _noticeContent.content.Replace("\\n", "\n");
                    textContentTitle.text = _noticeContent.title;
                }
                else
                {
                    // Assets that nothing references any more are unloaded before a new picture
                    // starts loading.
                    Resources.UnloadUnusedAssets();
                    img.texture = loadingImg;
                    img.GetComponent<LayoutElement>().preferredHeight = 600;
                    img.gameObject.SetActive(true);
                    textContent.gameObject.SetActive(false);
                    textContentTitle.gameObject.SetActive(false);
                    LoadImg(_noticeContent.content);
                }

                // The content area is 750 tall without a link and 620 tall with one; the width is
                // kept.
                float contentHeight = 0;
                if (string.IsNullOrEmpty(_noticeContent.url))
                {
                    btnUrl.gameObject.SetActive(false);
                    contentHeight = 750;
                }
                else
                {
                    btnUrl.gameObject.SetActive(true);
                    contentHeight = 620;
                    // Listeners are cleared first so a click opens only this notice's URL, not
                    // ones added for earlier notices.
                    btnUrl.onClick.RemoveAllListeners();
                    btnUrl.onClick.AddListener(delegate ()
                    {
                        Application.OpenURL(_noticeContent.url);
                    });
                }
                contentScrollRect.GetComponent<RectTransform>().sizeDelta = new Vector2(contentScrollRect.GetComponent<RectTransform>().sizeDelta.x, contentHeight);

                selectIndex = _index;
                scrollView.SelectItem();
            }
            
            UIManager.Instance.HideCanvas("Loading Canvas");
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    void LoadImg(string url)
    {
        // Only the picture of the notice shown last may land: an earlier download still running stops.
        if (loadImgCoroutine != null)
        {
            StopCoroutine(loadImgCoroutine);
        }
        loadImgCoroutine = StartCoroutine(LoadImgAction(url));
    }

    IEnumerator LoadImgAction(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        // On a download error the loading picture stays in place; the WWW is disposed either way.
        if (string.IsNullOrEmpty(www.error))
        {
            // Each read of www.texture makes a new texture, so it is read once.
            Texture2D texture = www.texture;
            img.texture = texture;
            RectTransform rt = img.GetComponent<RectTransform>();
            // The height follows the picture's aspect at the image's current width: a 1000x500
            // picture in an 800-wide image gets a preferred height of 800 * 0.5 = 400.
            float aspectRatio = (float)texture.height / (float)texture.width;
            float setHeight = rt.sizeDelta.x * aspectRatio;
            img.GetComponent<LayoutElement>().preferredHeight = setHeight;
        }
        www.Dispose();
    }
}

/// <summary>
/// Notice data as read from a reply by JsonUtility. type is compared with NoticeType.TEXT, and url
/// decides whether the link button shows; url starts empty, so a reply without it gets no link.
/// </summary>
public class NoticeStruct
{
    public int id;
    public int type;
    public string title;
    public int status;
    public string gmtCreated;
    public int days;
    public string content;
    public string url = string.Empty;
}
