/*
 * Shows the mail list popup. OpenMailPopup fetches all mails, subscribes to mail data changes and
 * opens the popup. It sets up the dynamic scroll view once, then updates its item count; Close
 * removes the subscription. One button claims all rewards while any mail is unclaimed and
 * otherwise asks to delete all mails. OpenMailViewer fetches one mail's full content, marks it
 * read and shows it in the viewer, with MailStruct carrying that content.
 */
using LitJson;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupMail : UIPopup
{
    public UIPopupMailViewer mailViewer;

    public DynamicScrollView scrollView;

    [SerializeField]
    private Text btnContent;

    [SerializeField]
    private Text imgEmptyHint;

    public Sprite spMailRead;
    public Sprite spMailUnread;

    public void OpenMailPopup()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.RequestAllMails(delegate
        {
            // The listener is added only after the request succeeds, and Close removes it, so list
            // updates reach the scroll view while the popup is in use.
            ServerNetworkManager.Instance.mailsDataListener += MailsDataListener;

            base.Open();

            int scrollViewItemCount = ServerNetworkManager.Instance.GetMailDataCount();

            // The scroll view is built once with its item views; later opens only pass the new
            // mail count.
            if (!scrollView.isInit)
            {
                scrollView.Init(GenItems(), scrollViewItemCount);
            }
            scrollView.ManualUpdateItems(scrollViewItemCount);

            SetBtnStatus();
            UIManager.Instance.HideCanvas("Loading Canvas");
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        scrollView.scrollRect.verticalNormalizedPosition = 1;
    }

    public override void Close()
    {
        ServerNetworkManager.Instance.mailsDataListener -= MailsDataListener;
        base.Close();
    }

    private List<DynamicScrollViewItem> GenItems()
    {
        List<DynamicScrollViewItem> items = new List<DynamicScrollViewItem>();
        // Creates viewCount item views, not one per mail; the mail count reaches the scroll view
        // separately, through Init and ManualUpdateItems.
        for (int i = 0; i < scrollView.viewCount; i++)
        {
            var item = new ListItemMail(scrollView, "UI/List Item Mail", i);
            items.Add(item);
        }
        return items;
    }

    private void SetBtnStatus()
    {
        // With no mail, the action button's parent is hidden and the empty hint is shown.
        // Otherwise the label reads claim all if any mail is unclaimed, and delete all if none is.
        if (ServerNetworkManager.Instance.GetMailDataCount() == 0)
        {
            btnContent.transform.parent.gameObject.SetActive(false);
            imgEmptyHint.gameObject.SetActive(true);
        }
        else
        {
            btnContent.transform.parent.gameObject.SetActive(true);
            imgEmptyHint.gameObject.SetActive(false);

            if (ServerNetworkManager.Instance.CheckUnclaimedMails())
                btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.OneKeyClaim");
            else
                btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.OneKeyDelete");
        }
    }

    public void OnClickBtn()
    {
        if (ServerNetworkManager.Instance.CheckUnclaimedMails())
        {
            ClaimAllRewards();
        }
        else
        {
            string _alertMsg = string.Empty;
            // The confirmation text differs when unread mails remain, and the cancel callback does
            // nothing.
            if (ServerNetworkManager.Instance.CheckUnreadMails())
            {
                _alertMsg = "UI.Message.delete_mail_check1";
            }
            else
            {
                _alertMsg = "UI.Message.delete_mail_check2";
            }
            UIManager.Instance.ShowAlertLocalized(_alertMsg, DeleteAllMails, delegate
            {

            });
        }
    }

    public void OpenMailViewer(int _index)
    {
        // An index without a mail logs an error and sends no request.
        MailStruct _mail = ServerNetworkManager.Instance.GetSpecificMailByIndex(_index);
        if (_mail == null)
        {
            Debug.LogError("Mail data is null.");
            return;
        }

        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestSpecificMail(_mail.id, delegate (string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                Debug.LogError("Main Content is null.");
            }
            else
            {
                MailStruct _content = JsonUtility.FromJson<MailStruct>(str);
                // JsonUtility fills the plain fields, and attachments is rebuilt from a LitJson
                // parse of the same string, keeping each array element as JsonData. A missing or
                // non-array attachments value leaves the list empty.
                _content.attachments = new List<JsonData>();
                JsonData jsonContent = JsonMapper.ToObject(str)["attachments"];
                if (jsonContent != null && jsonContent.IsArray)
                {
                    foreach (var item in jsonContent)
                    {
                        _content.attachments.Add(item as JsonData);
                    }
                }

                if (_content == null)
                {
                    Debug.LogError("Parse Main Content failed.");
                }
                else
                {
                    ServerNetworkManager.Instance.MarkSpecificMailRead(_mail.id);
                    mailViewer.OpenMailViewer(_content);
                }
            }
            // Loading is hidden after both the empty branch and the parsed branch.
            UIManager.Instance.HideCanvas("Loading Canvas");

        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    private void DeleteAllMails()
    {
        // On success only the button and the empty hint are updated here.
        ServerNetworkManager.Instance.DeleteAllMails(delegate
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            SetBtnStatus();
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    private void ClaimAllRewards()
    {
        ServerNetworkManager.Instance.ClaimAllMailsRewards(delegate (string data)
            {
                SetBtnStatus();

                List<string> _rewardMsg = new List<string>();

                // Coins and boxes add a line only when above zero, and each avatar adds its
                // localized Hero.{name} text.
                IDictionary rewardData = JsonMapper.ToObject(data);
                if (rewardData.Contains("coins"))
                {
                    int _amount = int.Parse(rewardData["coins"].ToString());
                    if (_amount > 0)
                    {
                        string _content = LanguageManager.Instance.GetTextValue("Economy.Coin") + string.Format(" x{0}", _amount);
                        _rewardMsg.Add(_content);
                    }
                }
                if (rewardData.Contains("boxes"))
                {
                    int _amount = int.Parse(rewardData["boxes"].ToString());
                    if (_amount > 0)
                    {
                        string _content = LanguageManager.Instance.GetTextValue("Economy.Box") + string.Format(" x{0}", _amount);
                        _rewardMsg.Add(_content);
                    }
                }

                if (rewardData.Contains("avatars"))
                {
                    JsonData avatarData = JsonMapper.ToObject(data)["avatars"];
                    if (avatarData.Count > 0)
                    {
                        for (int i = 0; i < avatarData.Count; i++)
                        {
                            JsonData avatar = avatarData[i];
                            string _content = LanguageManager.Instance.GetTextValue(string.Format("Hero.{0}", avatar["name"].ToString()));
                            _rewardMsg.Add(_content);
                        }
                    }
                }
                // Lines are joined with full-width commas and end with a full-width exclamation
                // mark. Example: Coin x100 and Box x2 give Coin x100，Box x2！, and with no rewards
                // the text stays empty.
                string _rewardsCombine = string.Empty;
                for (int i = 0; i < _rewardMsg.Count; i++)
                {
                    string separator = i == _rewardMsg.Count - 1 ? "！" : "，";
                    _rewardsCombine = _rewardsCombine + _rewardMsg[i] + separator;
                }
                // The inventory is reloaded before the main view refreshes and the reward alert
                // shows; if the reload fails, only the loading canvas is hidden.
                ServerNetworkManager.Instance.GetInventory(delegate
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    FindObjectOfType<UIViewOutgameMain>().Refresh();
                    UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Mail_Reward"), _rewardsCombine));
                }, delegate
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                });
            }, delegate (string error)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            });
    }

    /// <summary>
    /// Keeps the scroll view's item count and the button state in step whenever
    /// ServerNetworkManager invokes mailsDataListener.
    /// </summary>
    public void MailsDataListener()
    {
        scrollView.ManualUpdateItems(ServerNetworkManager.Instance.GetMailDataCount());
        SetBtnStatus();
    }
}

/// <summary>
/// Mail record parsed by JsonUtility in OpenMailViewer, whose public fields match JSON keys by
/// name; attachments is filled afterwards from LitJson.
/// </summary>
public class MailStruct
{
    public int id;
    public string uuid;
    public string title;
    public string content;
    public List<JsonData> attachments;
    public int status;
    public string gmtCreated;
    public int days;
}
