/*
 * Drives the out-of-game main screen: the top bar with nickname, level, experience and currency,
 * the selected hero's preview and bonus panel, the alert badges, and the side buttons for ads,
 * rewards, news and a community link. Nearly all data is read from ServerNetworkManager.Instance.
 * Start subscribes Refresh and MailsDataListener to its events, and OnDestroy removes them.
 * Refresh redraws the top bar, hero info and bottom bar in that order. The login and purchase
 * reward buttons change only after their web requests answer. Update redraws the free-coin
 * cooldown mask every frame while an ad ticket exists.
 */
using DG.Tweening;
using LitJson;
using SmartLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIViewOutgameMain : MonoBehaviour
{
    [SerializeField] private Image socialImage;
    /* top bar */
    [SerializeField] private Text coinText;
    [SerializeField] private Text boxText;
    [SerializeField] private Text nickNameText;
    [SerializeField] private Text levelText;
    [SerializeField] private Slider expSlider;
    [SerializeField] private Text expText;

    [SerializeField] private Transform freeCoinButton;
    [SerializeField] private Image freeCoinButtonMask;

    [SerializeField] private Transform couponButton;

    [SerializeField] private Transform tiebaButton;

    [SerializeField] private Transform loginRewardButton;
    [SerializeField] private Transform purchaseRewardButton;


    [SerializeField] private Transform newsButton;
    [SerializeField] private RawImage newsImage;
        
    /* middle */
    [SerializeField] private SkinApplier skinApplier;

    /* bottom bar */
    [SerializeField] private Text characterNameText;
    [SerializeField] private Text characterDescText;
    [SerializeField] private Text characterRankText;
    [SerializeField] private Image infoPlate;

    [SerializeField] private List<Sprite> backPlateSprites;

    [SerializeField] private Transform alertForInventory;
    [SerializeField] private Transform alertMails;
    [SerializeField] private Transform alertLoginReward;

    [SerializeField] private UIPopupStart uiPopupStart;
    [SerializeField] private UIPopupInventory uiPopupInventory;

    [SerializeField] private Transform battleGuideSymbol;

    /// <summary>
    /// Ad cooldown length in seconds; GetViewAdsRatio divides the elapsed seconds by it.
    /// </summary>
    private const int viewAdsInterval = 300;
    /// <summary>
    /// Last ad view time as text, read from the PlayerPrefs key ViewAdsTimestamp. Empty means no
    /// cooldown is running.
    /// </summary>
    private string viewAdsTimestamp = string.Empty;


    void Start()
    {
        // 로그인 보상 버튼 블링크
        loginRewardButton.Find("BlinkNode").GetComponent<CanvasGroup>().DOFade(0.2f, 0.7f)
            .SetLoops(-1, LoopType.Yoyo);

        // Stays hidden until RefreshLoginReward's request reports the reward as enabled. The blink
        // tween started above keeps looping meanwhile (-1 loops, yoyo between full alpha and 0.2
        // over 0.7 seconds).
        loginRewardButton.gameObject.SetActive(false);

        // These subscriptions must be undone in OnDestroy, or the manager keeps calling into a
        // destroyed view.
        ServerNetworkManager.Instance.refreshPlayerInfo += Refresh;
        ServerNetworkManager.Instance.mailsDataListener += MailsDataListener;

        RefreshViewAdsTimestamp();
    }

    void Update()
    {
        // Without an ad ticket the mask keeps its last fill. RefreshCharacterInfo also hides the
        // free-coin button in that case.
        if(ServerNetworkManager.Instance.AdTicket != 0)
        {
            freeCoinButtonMask.fillAmount = GetViewAdsRatio();
        }
    }

    void OnDestroy()
    {
        // Instance may already be gone during teardown, and unsubscribing would then dereference
        // null.
        if(ServerNetworkManager.Instance != null)
        {
            ServerNetworkManager.Instance.refreshPlayerInfo -= Refresh;
            ServerNetworkManager.Instance.mailsDataListener -= MailsDataListener;
        }
    }

    public void Refresh()
    {
        RefreshTopbar();
        RefreshCharacterInfo();
        RefreshBottombar();
    }

    private void RefreshTopbar()
    {
        nickNameText.text = ServerNetworkManager.Instance.NickNameWithoutTail;
        levelText.text = ServerNetworkManager.Instance.Level.ToString();
        int maxExp = ServerNetworkManager.Instance.MaxExp;
        int exp = ServerNetworkManager.Instance.Exp;
        // Clamped to 0..1, so an exp above maxExp still draws a full bar; for example, 150 of 100
        // gives 1.
        expSlider.value = Mathf.Clamp01((float)exp / (float)maxExp);

        // At MaxLevel the numbers are replaced by the literal Max, while the slider still uses the
        // ratio.
        if (ServerNetworkManager.Instance.Level < ServerNetworkManager.Instance.MaxLevel)
        {
            expText.text = string.Format("({0}/{1})", exp, maxExp);
        }
        else
        {
            expText.text = "Max";
        }

		// The #,###0.# format groups thousands and shows at most one decimal: 1234567 becomes
		// 1,234,567, and 0 stays 0.
		boxText.text = String.Format("{0:#,###0.#}", ServerNetworkManager.Instance.Box);
		coinText.text = String.Format("{0:#,###0.#}", ServerNetworkManager.Instance.Coin);
    }
    
    public void RefreshCharacterInfo()
    {
        string skinId = string.Empty;
        // skinID 0 means no skin, so the applier is not called and the preview keeps whatever skin
        // it showed before. Otherwise skinID 7, for example, gives skin_007_01.
        if (ServerNetworkManager.Instance.SelectedHero.skinID != 0)
        {
            skinId = "skin_" + ServerNetworkManager.Instance.SelectedHero.skinID.ToString("D3");
            skinId += "_01";
        }

        if (skinId != string.Empty)
        {
            skinApplier.ApplySkin(skinId);
        }

        characterNameText.text = LanguageManager.Instance.GetTextValue(
                string.Format("Hero.{0}", ServerNetworkManager.Instance.SelectedHero.heroID));

        string bonusDescList = string.Empty;
        // Each localized Bonus.<key> text is itself used as the format string, so its {0}
        // placeholder receives the bonus value. Each line gets a leading marker and a trailing
        // newline.
        foreach (KeyValuePair<string, int> pair in ServerNetworkManager.Instance.SelectedHero.bonusList)
        {
            bonusDescList += string.Format(
                    "◎ " + LanguageManager.Instance.GetTextValue(
                        string.Format("Bonus.{0}", pair.Key)) + "\n", pair.Value);
        }

        characterDescText.text = bonusDescList;
        // The plate grows 40 units per bonus line on a base of 240, so three bonuses give a height
        // of 360. Its width is kept.
        infoPlate.rectTransform.sizeDelta = new Vector2(infoPlate.rectTransform.sizeDelta.x, 240 + 40 * ServerNetworkManager.Instance.SelectedHero.bonusList.Count);

        // backPlateSprites must hold at least four sprites in rank order. An unknown rank matches
        // no case and leaves the previous sprite and rank text in place.
        switch (ServerNetworkManager.Instance.SelectedHero.rank)
        {
            case "hero_normal":
                infoPlate.sprite = backPlateSprites[0];
                characterRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_normal");
                break;
            case "hero_rare":
                infoPlate.sprite = backPlateSprites[1];
                characterRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_rare");
                break;
            case "hero_heroic" :
                infoPlate.sprite = backPlateSprites[2];
                characterRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_heroic");
                break;
            case "hero_legendary" :
                infoPlate.sprite = backPlateSprites[3];
                characterRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_legendary");
                break;
        }

        // On iPhone builds the coupon button is hidden whenever it is found active.
        if (Application.platform == RuntimePlatform.IPhonePlayer && couponButton.gameObject.activeSelf)
        {
            couponButton.gameObject.SetActive(false);
        }

        // 광고 보상 및 뉴스 이미지/링크 설정
        if (ServerNetworkManager.Instance.AdTicket != 0 && Application.platform == RuntimePlatform.IPhonePlayer) 
        {
            freeCoinButton.gameObject.SetActive(true);
        }
        else
        {
            freeCoinButton.gameObject.SetActive(false);
        }

        // The news banner is used only when news exists (version not -1), the scene-change count
        // is a multiple of 10 (0, 10, 20, ...), and the link for this version has not been
        // clicked.
        if (ServerNetworkManager.Instance.NewsVersion != -1 && SceneChangeManager.Instance.NumberOfSceneChanges % 10 == 0 &&
            !PlayerPrefs.HasKey("is_news_link_clicked_" + ServerNetworkManager.Instance.NewsVersion))
        {
            newsImage.texture = ServerNetworkManager.Instance.NewsTexture;
        }
        else
        {
            newsButton.gameObject.SetActive(false);
        }
    }

    public void RefreshBottombar()
    {
        // The inventory badge lights up when any unopened box exists or any hero is flagged new.
        bool alert = false;

        if(ServerNetworkManager.Instance.Box > 0)
        {
            alert = true;
        }

        foreach (HeroModel hero in ServerNetworkManager.Instance.HeroList)
        {
            if (hero.isNew)
            {
                alert = true;
            }
        }

        alertForInventory.gameObject.SetActive(alert);

        // MailsDataListener, which is subscribed to the manager's mail event, applies the same
        // rule, so the two must stay in step.
        alertMails.gameObject.SetActive(ServerNetworkManager.Instance.CheckUnclaimedMails() ||  ServerNetworkManager.Instance.CheckUnreadMails());
    }

    public void RefreshViewAdsTimestamp()
    {
        viewAdsTimestamp = PlayerPrefs.GetString("ViewAdsTimestamp", string.Empty);
        Debug.Log("last timestamp view ads:" + viewAdsTimestamp);
    }

    public void RefreshBattleGuideSymbol()
    {
        // Shown only while the player is at level 1 or below.
        battleGuideSymbol.gameObject.SetActive((ServerNetworkManager.Instance.Level <= 1));
    }

    public void RefreshLoginReward()
    {
        // The success callback gets the response and an enable flag, and the button follows the
        // flag. The error callback hides the button.
        WebRequestManager.Instance.RequestLoginReward((JsonData result, bool enable) =>
        {
            loginRewardButton.gameObject.SetActive(enable);

            // 튜토리얼 관련 코드 남김
            if (!enable)
            {
                // When no login reward is available, both tutorial keys are stored as 1.
                PlayerPrefs.SetInt("TutorialLoginReward", 1);
                PlayerPrefs.SetInt("TutorialHeroSkin", 1);
            }
            else
            {
                if (result != null && result.IsArray)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        JsonData resultdata = result[i];
                        // Each entry carries index, status and timestamp as text, and the index
                        // picks which bundle to update. A non-numeric field makes Parse throw
                        // inside this callback.
                        LoginRewardModel loginReward = ServerNetworkManager.Instance.LoginRewardBundleList[Int32.Parse(resultdata["index"].ToString())];

                        if (loginReward != null)
                        {
                            loginReward.status = Int32.Parse(resultdata["status"].ToString());
                            loginReward.timestamp = long.Parse(resultdata["timestamp"].ToString());
                        }
                    }
                }
            }
        },
        (string error) =>
        {
            loginRewardButton.gameObject.SetActive(false);
        });
    }

    public void RefreshPurchaseRewardStatus()
    {
        WebRequestManager.Instance.RequestPurchaseRewardStatus(() =>
        {
            // Visible only for status 1 or 2. Any other status, or a failed request, hides it.
            purchaseRewardButton.gameObject.SetActive(ServerNetworkManager.Instance.purchaseRewardStatus == 1 ||
                ServerNetworkManager.Instance.purchaseRewardStatus == 2);
        },
        (String error) =>
        {
            purchaseRewardButton.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Returns the remaining fraction of the ad cooldown and toggles the button's blink Animator:
    /// the blink runs when no timestamp is stored and stops while a cooldown remains. For example,
    /// 60 seconds after the stored time gives 1 - 60/300 = 0.8. At 300 seconds or later the ratio
    /// is clamped to 0 and the Animator is left as it was.
    /// </summary>
    private float GetViewAdsRatio()
    {
        if (string.IsNullOrEmpty(viewAdsTimestamp))
        {
            // 광고 깜박임 시작
            if (!freeCoinButton.GetComponent<Animator>().isActiveAndEnabled)
            {
                freeCoinButton.GetComponent<Animator>().enabled = true;
            }

            return 0f;
        }

        // The stored string is parsed with the current culture and compared against local time, so
        // it must be in a form Convert.ToDateTime accepts.
        TimeSpan dt = DateTime.Now - Convert.ToDateTime(viewAdsTimestamp);
        float ratio = 1f - (float)(dt.TotalSeconds / viewAdsInterval);

        if (ratio > 0f)
        {
            // 광고 깜박임 종료
            if (freeCoinButton.GetComponent<Animator>().isActiveAndEnabled)
            {
                freeCoinButton.GetComponent<Animator>().enabled = false;
            }
        }
        else
        {
            ratio = 0f;
        }

        return ratio;
    }

    public void MailsDataListener()
    {
        alertMails.gameObject.SetActive(ServerNetworkManager.Instance.CheckUnclaimedMails() || ServerNetworkManager.Instance.CheckUnreadMails());
    }

    public void OnFreeCoinButton()
    {
        // 광고가 준비중이면 실행
        if (GetViewAdsRatio() > 0f)
        {
            // Any remaining cooldown blocks the ad and shows the localized no-ad message instead.
            UIManager.Instance.ShowAlertLocalized("UI.Message.no_ad_avail", null, null);
            return;
        }

        FindObjectOfType<OutgameController>().ShowFreeCoinAds();
    }

    public void OnBattleButton()
    {
        // 리뷰중에는 바로 게임 시작

		if (ServerNetworkManager.Instance.IsInReview)
        {
            FindObjectOfType<OutgameController>().StartIngame(null, true, GameplayModeType.UNSET);
        }
        else
        {
            uiPopupStart.Open();
        }
    }

    public void OnNewsLinkButton()
    {
        // The click is recorded under a key that includes NewsVersion. Later RefreshCharacterInfo
        // calls then skip this version's banner, while a new version qualifies again.
        Application.OpenURL(ServerNetworkManager.Instance.NewsLink);
        newsButton.gameObject.SetActive(false);
        PlayerPrefs.SetInt("is_news_link_clicked_" + ServerNetworkManager.Instance.NewsVersion, 1);
    }

    public void OnClickInventoryButton()
    {
        // At tutorial step 4 the button only advances the tutorial to step 5 and moves its arrow,
        // without opening the inventory.
        if (ServerNetworkManager.Instance.inTutorial == true && ServerNetworkManager.Instance.LocalTutorialStep == 4)
        {
            ServerNetworkManager.Instance.SaveLocalTutorialStep(5);
            FindObjectOfType<UIPopupTutorial>().SetArrow(ServerNetworkManager.Instance.LocalTutorialStep);
            return;
        }

        OpenInventoryWithTabID(0);
    }

    public void OpenInventoryWithTabID(int _tabID)
    {
        uiPopupInventory.OpenWithValues(_tabID);
    }

    public void SetTiebaButtonStatus()
    {
        // The side button appears only when the app channel name contains a specific substring,
        // compared case-insensitively. A null or empty channel hides it.
        string channel = OneSDKDataUtils.getInstance().GetAppChannel();

        if(!string.IsNullOrEmpty(channel) && channel.ToLower().Contains("taptap"))
        {
            tiebaButton.gameObject.SetActive(true);
        }
        else
        {
            tiebaButton.gameObject.SetActive(false);
        }
    }

    public void SkipToTieba()
    {
        Application.OpenURL(@"https://tieba.baidu.com/f?kw=%E5%9F%8E%E5%B8%82%E5%A4%A7%E4%B9%B1%E6%96%97");
    }

    void HideLoading()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
    }
}
