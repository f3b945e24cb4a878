/*
 * Shows one mail in a popup, adds up its attachments into coin, box and hero rewards, and lays
 * those rewards out. A single button then either claims the rewards or deletes the mail through
 * the server network manager. OpenMailViewer stores the mail in a field that SetBtnStatus,
 * DeleteMail and ClaimRewards all read later, so it must run before OnClickBtn. SetBtnStatus sets
 * the toDelete flag that OnClickBtn branches on. OnClickBtn shows the loading canvas, and every
 * callback of the two server calls hides it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using SmartLocalization;
using System;

public class UIPopupMailViewer : UIPopup
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text content;
    [SerializeField]
    private Text textCoin;
    [SerializeField]
    private Text textBox;
    [SerializeField]
    private Text btnContent;
    [SerializeField]
    private Image imgCoin;
    [SerializeField]
    private Image imgBox;
    [SerializeField]
    private Text titleReward;

    [SerializeField]
    private RectTransform rewardCoinsAndBoxes;
    [SerializeField]
    private RectTransform rewardHeroes;
    [SerializeField]
    private RectTransform heroIconParent;
    [SerializeField]
    private ScrollRect contentScrollRect;

    /// <summary>
    /// The mail on show; it is replaced on each open, and after a successful claim its status is
    /// set to 2 here without asking the server.
    /// </summary>
    MailStruct mail;
    /// <summary>
    /// Five hero widgets under heroIconParent, built on the first open and reused after that; a
    /// mail with more than five hero attachments shows only the first five.
    /// </summary>
    private UIPropWIdget[] propWidgets;
    /// <summary>
    /// True when the button deletes rather than claims; only SetBtnStatus writes it.
    /// </summary>
    private bool toDelete;

    protected override void OnOpen()
    {
        contentScrollRect.verticalNormalizedPosition = 1;
    }

    public void OpenMailViewer(MailStruct _mail)
    {
        mail = _mail;
        Open();
        if(propWidgets == null)
        {
            propWidgets = new UIPropWIdget[5];
            for (int i = 0; i < 5; i++)
            {
                propWidgets[i] = new UIPropWIdget(heroIconParent);
            }
        }

        // A null list and an empty list both count as no rewards, and the loop below then runs
        // zero times.
        bool hasRewards = mail.attachments != null && mail.attachments.Count > 0;

        SetBtnStatus();

        title.text = _mail.title;
        // Turns the two-character text \n from the mail body into real line breaks.
        content.text = _mail.content.Replace("\\n", "\n");

        // Both reward rows start hidden and are shown again below only if their totals are above
        // zero, so rows from a previous mail don't linger.
        rewardCoinsAndBoxes.gameObject.SetActive(false);
        rewardHeroes.gameObject.SetActive(false);
         
        RectTransform rectTransform = GetComponent<RectTransform>();
        int totalCoins = 0,
            totalBoxes = 0;
        List<string> avatarList = new List<string>();
        for (int i = 0; hasRewards && i < mail.attachments.Count; i++)
        {
            IDictionary attachment = mail.attachments[i];
            // An attachment missing either key is logged and skipped, and the loop goes on with
            // the next one.
            if(!attachment.Contains("type") || !attachment.Contains("content"))
            {
                Debug.LogError("Specific mail config error.");
                continue;
            }

            // Both values are parsed from their string form; int.Parse throws on non-numeric text,
            // which stops the rest of the method.
            int type = int.Parse(attachment["type"].ToString());
            string _content = attachment["content"].ToString();
            // Type 0 adds coins, 1 adds boxes and 2 adds a hero name; other types are ignored. For
            // example, attachments {0,"100"}, {0,"50"} and {2,"X"} give 150 coins, 0 boxes and one
            // hero.
            switch(type)
            {
                case 0:
                    totalCoins += int.Parse(_content);
                    break;
                case 1:
                    totalBoxes += int.Parse(_content);
                    break;
                case 2:
                    avatarList.Add(_content);
                    break;
            }
        }

        // 配置礼包内容
        if (totalCoins > 0 || totalBoxes > 0)
        {
            rewardCoinsAndBoxes.gameObject.SetActive(true);
            imgCoin.gameObject.SetActive(false);
            imgBox.gameObject.SetActive(false);

            rewardCoinsAndBoxes.gameObject.SetActive(true);

            // With both kinds, the coin icon sits at x 250 and the box icon follows the coin text:
            // a preferred text width of 80 puts the box at 250 + 80 + 150 = 480, and the box keeps
            // its own y.
            if (totalCoins > 0 && totalBoxes > 0)
            {
                imgCoin.gameObject.SetActive(true);
                imgBox.gameObject.SetActive(true);

                imgCoin.rectTransform.anchoredPosition = new Vector2(250, 0);
                textCoin.text = "x" + totalCoins;

                float posX = imgCoin.rectTransform.anchoredPosition.x + textCoin.preferredWidth + 150;
                imgBox.rectTransform.anchoredPosition = new Vector2(posX, imgBox.rectTransform.anchoredPosition.y);
                textBox.text = "x" + totalBoxes;
            }
            else if (totalCoins > 0)
            {
                // With only one kind, that icon alone takes the x 250 slot.
                imgCoin.gameObject.SetActive(true);
                imgCoin.rectTransform.anchoredPosition = new Vector2(250, 0);
                textCoin.text = "x" + totalCoins;
            }
            else if (totalBoxes > 0)
            {
                imgBox.gameObject.SetActive(true);
                imgBox.rectTransform.anchoredPosition = new Vector2(250, 0);
                textBox.text = "x" + totalBoxes;
            }
        }

        // 配置礼包中的角色
        if (avatarList.Count > 0)
        {
            rewardHeroes.gameObject.SetActive(true);

            // Widgets past the hero count are hidden; two heroes show widgets 0 and 1 and hide
            // widgets 2 to 4.
            for (int i = 0; i < propWidgets.Length; i++)
            {
                if (i >= avatarList.Count)
                {
                    propWidgets[i].SetStatus(false);
                    continue;
                }

                propWidgets[i].SetStatus(true);
                propWidgets[i].UpdateProp(avatarList[i]);
            }

            // 根据礼包中是否有金币及箱子设置礼包条目的排版
            if (!rewardCoinsAndBoxes.gameObject.activeSelf)
                rewardHeroes.anchoredPosition = new Vector2(rewardHeroes.anchoredPosition.x, -500);
            else
                rewardHeroes.anchoredPosition = new Vector2(rewardHeroes.anchoredPosition.x, -580);
        }

    }

    /// <summary>
    /// The button says Claim only when there are attachments and the status isn't 2. A mail that is
    /// already claimed, or that has nothing attached, gets Delete instead.
    /// </summary>
    void SetBtnStatus()
    {
        bool hasRewards = mail.attachments != null && mail.attachments.Count > 0;
        titleReward.gameObject.SetActive(hasRewards);

        toDelete = false;
        if (hasRewards && mail.status != 2)
        {
            btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.Claim");
        }
        else
        {
            toDelete = true;
            btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.Delete");
        }
    }

    /// <summary>
    /// The loading canvas goes up before either server call; the callbacks in DeleteMail and
    /// ClaimRewards take it down.
    /// </summary>
    public void OnClickBtn()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");

        if (toDelete)
        {
            DeleteMail();
        }
        else
        {
            ClaimRewards();
        }
    }

    void DeleteMail()
    {
        // On success the popup closes; on failure it stays open and the error is shown.
        ServerNetworkManager.Instance.DeleteSpecificMailByID(
            mail.id, 
            delegate()
            {
                Close();
                UIManager.Instance.HideCanvas("Loading Canvas");
            }, delegate (string error)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            }           
            );
    }

    void ClaimRewards()
    {
        ServerNetworkManager.Instance.ClaimSpecificMailRewards(mail.id, delegate (string data)
        {
            // Re-running SetBtnStatus after marking the mail claimed flips the button to Delete
            // without reopening the popup.
            mail.status = 2;
            SetBtnStatus();

            List<string> rewardsList = new List<string>();

            // The reply may hold coins, boxes and avatars keys; only positive counts and each
            // avatar's localized name go into the list.
            IDictionary jsonData = JsonMapper.ToObject(data);

            if (jsonData.Contains("coins"))
            {
                int rewardCoins = int.Parse(jsonData["coins"].ToString());
                if (rewardCoins > 0)
                {
                    string coins = LanguageManager.Instance.GetTextValue("Economy.Coin") + string.Format(" x{0}", rewardCoins);
                    rewardsList.Add(coins);
                }
            }

            if(jsonData.Contains("boxes"))
            {
                int rewardBoxes = int.Parse(jsonData["boxes"].ToString());
                if (rewardBoxes > 0)
                {
                    string boxes = LanguageManager.Instance.GetTextValue("Economy.Box") + string.Format(" x{0}", rewardBoxes);
                    rewardsList.Add(boxes);
                }
            }

            if (jsonData.Contains("avatars"))
            {
                JsonData jDataAvatar = JsonMapper.ToObject(data)["avatars"];
                if (jDataAvatar.Count > 0)
                {
                    for (int i = 0; i < jDataAvatar.Count; i++)
                    {
                        JsonData avatar = jDataAvatar[i];
                        // The localization key is "Hero." followed by the avatar's name.
                        string heroName = LanguageManager.Instance.GetTextValue("Hero." + avatar["name"].ToString());
                        rewardsList.Add(heroName);
                    }
                }
            }

            string _rewardsCombine = string.Empty;
            for (int i = 0;i < rewardsList.Count;i++)
            {
                // Items are joined with a full-width comma, and the last one ends with a
                // full-width exclamation mark, so [A, B] becomes "A，B！"; an empty list gives an
                // empty string.
                string separator = i == rewardsList.Count - 1 ? "！" : "，";

                _rewardsCombine += rewardsList[i] + separator;
            }

            // The reward alert waits for the inventory to reload. If that reload fails, only the
            // loading canvas is hidden and no reward message appears.
            ServerNetworkManager.Instance.GetInventory(
                delegate ()
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    FindObjectOfType<UIViewOutgameMain>().Refresh();
                    UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Mail_Reward"), _rewardsCombine));
                }, delegate ()
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                });
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        }
        );
    }
}
