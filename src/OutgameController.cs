/*
 * Runs the lobby scene of a multiplayer game. It takes the player from SDK start and resource
 * download through login, account key, nickname and tutorial checks into the main lobby, then
 * handles battle-result reporting, ads, review prompts, box opening and purchases. Control moves
 * mostly through callbacks: each step shows the shared "Loading Canvas", calls a server or SDK
 * manager, and hides the canvas in its success or failure delegate before starting the next step.
 * Persistent state lives in PlayerPrefs (saved key, selected hero, play count, tutorial and news
 * flags) and in singleton managers. A non-null lastBattleResult on PlayerInfoManager tells
 * EnterGame that a battle needs reporting, and OnReportGameResultComplete clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Holds references to the lobby popups and routes the login, battle-result, shop and tutorial
/// flows through them. Most flows end by hiding the shared loading canvas through HideLoading.
/// </summary>
public class OutgameController : MonoBehaviour
{
    [SerializeField]
    private UIPopupResult uiPopupResult;

    [SerializeField]
    private UIPopupSelectAuthMethod uiAuthMethodSelect;

    [SerializeField]
    private UIPopupInventory uiPopupInventory;

    [SerializeField]
    private UIPopupBoxOpen uiPopupBoxOpen;

    [SerializeField]
    private UIPopupShop uiPopupShop;

    [SerializeField]
    private UIPopupNickname uiPopupNickname;

    [SerializeField]
    private UIPopupNews uiPopupNews;

    [SerializeField]
    private UIPopupLoginReward uiPopupLoginReward;

    [SerializeField]
    private UIPopupWeeklyReward uiPopupWeeklyReward;

    [SerializeField]
    private UIPopupPurchaseReward uiPopupPurchaseReward;

    [SerializeField]
    private UIPopupNotice uiPopupNotice;

    [SerializeField]
    private UIPopupTutorial uiPopupTutorial;

    /// <summary>
    /// Overlay that is hidden once EnterGame runs, which is after the login, nickname and tutorial
    /// checks have finished.
    /// </summary>
    [SerializeField]
    private Image loginMask;

    /// <summary>
    /// Battle interval used by CheckBattleAds. With a value of 1, every count n gives n % 1 == 0,
    /// so each report made after login takes the ad path.
    /// </summary>
    private const int battleAmountForAds = 1;
    /// <summary>
    /// Set by a successful login. EnterGame uses it to choose between CheckBattleAds and reporting
    /// the result directly.
    /// </summary>
    private bool adsTrigger = false;
    private bool isRewardAd = false;
    private bool isClosing = false;
    private bool isAdShown = false;

    /// <summary>
    /// Optional follow-up that runs once when a double reward succeeds. It is then cleared so it
    /// cannot fire for a later reward.
    /// </summary>
    private Action recentActionForSuccessfulAdd;

    /// <summary>
    /// If a session or the SDK is already up, login starts at once. Otherwise it waits for
    /// InitOneSDK, which passes ReadyToLogin to the SDK as its ready callback.
    /// </summary>
    void Start()
    {
        OutLog.LogNormal("====>>OutgameController Start:" + ServerNetworkManager.Instance.IsLoggedIn);

        // Stops the device from dimming or sleeping while this scene runs, including during
        // downloads and login waits.
        UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

        if (ServerNetworkManager.Instance.IsLoggedIn || OneSDKManager.instance.isInit)
        {
            ReadyToLogin();
        }
    }

    public void InitOneSDK()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        // ReadyToLogin continues the flow once init calls it back. The purchase-end handler and
        // OneSDKAlert let the SDK report results and messages through this scene.
        FindObjectOfType<OneSDKManager>().Init(ReadyToLogin, QuitAction, OneSDKDataUtils.getInstance().PurchaseEnd, OneSDKAlert);
    }

    public void ReadyToLogin()
    {
        // On platforms that support the genuine check, an altered build stops here without any
        // message, and the loading canvas stays as it is.
        if (Application.genuineCheckAvailable && !Application.genuine)
        {
            return;
        }
        Debug.Log("====>>ReadyToLogin");
        SoundManager.Instance.PlayBGMforMain();
        FindObjectOfType<UIViewOutgameMain>().SetTiebaButtonStatus();

        // Mobile builds download asset bundles first and log in from LoadResourcesCallback. Other
        // platforms log in directly.
        if (Application.isMobilePlatform)
        { // mobile
            LoadResources();
        }
        else
        { // editor
            LogIn();
        }
    }

    private void LoadResources()
    {
        AssetBundleManager.Instance.BeginDownloadResources(LoadResourcesCallback);
    }

    /// <summary>
    /// On failure, the fade is lifted and the loading canvas hidden so the alert can be seen. Both
    /// alert buttons call LoadResources again, so the only choice is to retry, and login waits
    /// until a download completes.
    /// </summary>
    private void LoadResourcesCallback(bool _complete)
    {
        if (_complete)
        {
            LogIn();
        }
        else
        {
            FindObjectOfType<UIViewFadeHUD>().FadeIn();
            if (UIManager.Instance.IsCanvasShowing("Loading Canvas"))
            {
                HideLoading();
            }

            UIManager.Instance.ShowAlertWithoutCancel(LanguageManager.Instance.GetTextValue("UI.Message.load_resouces_failed"), LoadResources, LoadResources);
        }
    }

    private void Update()
    {

    }

    /// <summary>
    /// Asks to quit only when the lobby is idle: no loading canvas, no fade canvas and no UIPopup
    /// in the scene. Declining runs an empty delegate and just closes the alert.
    /// </summary>
    public void QuitAction()
    {
        if (isClosing)
        {
            return;
        }

        if (!UIManager.Instance.IsCanvasShowing("Loading Canvas")
            && !UIManager.Instance.IsCanvasShowing("Fade Canvas")
            && FindObjectsOfType<UIPopup>().Count() == 0)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.quit_check", OnQuit, delegate
            {
            });
        }
    }

    /// <summary>
    /// Stores the room, join mode and gameplay mode on the realtime manager, fades out, and loads
    /// the in-game scene 0.75 seconds later. CurrentRoomName is read again by ReportGameResult:
    /// null gives relay number 1, any other value gives -1.
    /// </summary>
    public void StartIngame(string roomName = null, bool isJoinMode = true, GameplayModeType gameplayMode = GameplayModeType.UNSET)
    {
        RealtimeNetworkManager.Instance.CurrentRoomName = roomName;
        RealtimeNetworkManager.Instance.JoinMode = isJoinMode;
        RealtimeNetworkManager.Instance.GameplayMode = gameplayMode;

        FindObjectOfType<UIViewFadeHUD>().FadeOut();

        StartCoroutine(StartIngameAfter());
    }

    private IEnumerator StartIngameAfter()
    {
        // The delay gives the fade-out started in StartIngame time to run before the scene load
        // begins.
        yield return new WaitForSeconds(0.75f);

        SceneChangeManager.Instance.LoadInGame();
    }

    private void OnQuit()
    {
        Debug.Log("City Watch: Goodbye!");

        Application.Quit();
    }


    /// <summary>
    /// On resume, refetches title data, inventory and leaderboard only when logged in and the lobby
    /// is idle (the same idle test as QuitAction). This way a refresh does not start over loading,
    /// a fade or an open popup.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {

        // Basic preperations for resuming from pause.
        if (!pauseStatus
            && ServerNetworkManager.Instance.IsLoggedIn
            && !UIManager.Instance.IsCanvasShowing("Loading Canvas")
            && !UIManager.Instance.IsCanvasShowing("Fade Canvas")
            && FindObjectsOfType<UIPopup>().Count() == 0)
        {
            RefreshForApplicationRefocused();
        }

        // The logout statistic is posted on pause for iPhone and on quit for Android, in
        // OnApplicationQuit.
        if (pauseStatus && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_logout, string.Empty);
        }
    }

    void OnApplicationQuit()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_logout, string.Empty);
        }
    }

    /// <summary>
    /// Picks the hero in priority order: the ID that SelectHero saved in PlayerPrefs, else the
    /// first avatar in the profile, else the hero with ID hero_001_soldier. It then selects that
    /// hero and refreshes the main view once the selection is done.
    /// </summary>
    private void LoadSelectedHero()
    {
        HeroModel selectedHero = null;

        if (PlayerPrefs.HasKey("hero_selected_hero"))
        {
            string valueToUse = PlayerPrefs.GetString("hero_selected_hero");
            // First throws InvalidOperationException when no hero in HeroList has the saved ID.
            selectedHero = ServerNetworkManager.Instance.HeroList.First(n => n.heroID == valueToUse);
        }
        else
        {
            if (ServerNetworkManager.Instance.PlayerProfileInfo == null
                || ServerNetworkManager.Instance.PlayerProfileInfo.avatars == null
                || ServerNetworkManager.Instance.PlayerProfileInfo.avatars.Count <= 0)
            {
                selectedHero = ServerNetworkManager.Instance.HeroList.First(n => n.heroID == "hero_001_soldier");
            }
            else
            {
                selectedHero = ServerNetworkManager.Instance.PlayerProfileInfo.avatars[0];
            }
        }

        SelectHero(selectedHero, delegate
        {
            FindObjectOfType<UIViewOutgameMain>().Refresh();
        });
    }

    /// <summary>
    /// Compares by reference: if the chosen model is the same object as the current selection, no
    /// request is sent and onSuccess runs at once. Otherwise the server is asked first, and the
    /// local selection and saved ID change only on success, so a failed request keeps the old hero.
    /// </summary>
    public void SelectHero(HeroModel selectedHero, Action onSuccess = null)
    {
        Debug.Log("OutgameController.SelectHero: " + selectedHero.heroID + "/" + ServerNetworkManager.Instance.SelectedHero.heroID);

        if (ServerNetworkManager.Instance.SelectedHero == selectedHero)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
            return;
        }

        UIManager.Instance.ShowCanvas("Loading Canvas");

        WebRequestManager.Instance.RequestSelectHero(
            selectedHero.heroID,
            delegate
            {
                HideLoading();

                ServerNetworkManager.Instance.SelectedHero = selectedHero;
                PlayerPrefs.SetString("hero_selected_hero", selectedHero.heroID);

                if (onSuccess != null)
                {
                    onSuccess();
                }
            },
            delegate (string error)
            {
                HideLoading();

                UIManager.Instance.ShowAlert("Selected Hero Failed", null, null);
            }
        );
    }

    /// <summary>
    /// Asks for confirmation, then plays a rewarded video if one is loaded. The result comes back
    /// in OnShowFreeCoinAds, which is registered as the reward delegate just before the ad is
    /// shown. Background music is stopped for the ad and restored in the callback.
    /// </summary>
    public void ShowFreeCoinAds()
    {
        UIManager.Instance.ShowAlertLocalized("UI.Message.ad_confirm_free_coin",
                                              delegate
        {
            if (Yodo1U3dAdVideo.HasAdVideo())
            {
                isAdShown = true;
                Yodo1U3dSDK.setRewardVideoDelegate(OnShowFreeCoinAds);
                UIManager.Instance.ShowCanvas("Loading Canvas");
                SoundManager.Instance.StopBGM();
                Yodo1U3dAdVideo.ShowAdVideo();
            }
            else
            {
                UIManager.Instance.ShowAlertLocalized("UI.Message.no_ad_avail");
            }
        },
                                              delegate
        {
        });
    }

    /// <summary>
    /// Coins are granted only when the ad reports that it finished. In every case, the loading
    /// canvas shown in ShowFreeCoinAds is hidden and audio is recovered first.
    /// </summary>
    private void OnShowFreeCoinAds(bool finished, string error)
    {
        HideLoading();
        SoundManager.Instance.RecoverFromPause();
        if (finished)
        {
            ReceiveFreeCoin();
        }
        else
        {
            UIManager.Instance.ShowAlert("Error. Did you skip the ad? How was that possible?");
        }
    }

    /// <summary>
    /// Reads the saved play count plus one without storing it. CheckReviews, which ends every
    /// branch, does the same increment and saves it, so both use the same number. Every branch also
    /// calls ReportGameResult; on iPhone with an ad loaded, the call waits for the ad delegate.
    /// </summary>
    public void CheckBattleAds()
    {
        int playCount = 0;
        if (PlayerPrefs.HasKey("stat_play_count"))
        {
            playCount = PlayerPrefs.GetInt("stat_play_count");
        }
        playCount++;

        if (playCount % battleAmountForAds == 0)
        { //开始或者结束是否显示广告
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {

                if (Yodo1U3dAdVideo.HasAdVideo())
                {
                    // Reporting waits for this delegate whatever the finished flag says, so a
                    // skipped ad still reports the result and checks reviews.
                    Yodo1U3dSDK.setRewardVideoDelegate(delegate (bool finished, string error)
                    {
                        HideLoading();
                        SoundManager.Instance.RecoverFromPause();
                        ReportGameResult();
                        CheckReviews();
                    });
                    UIManager.Instance.ShowCanvas("Loading Canvas");
                    Debug.Log("====>>View Reward Ads");
                    SoundManager.Instance.StopBGM();
                    Yodo1U3dAdVideo.ShowAdVideo();
                }
                else
                {
                    Debug.Log("视频广告还没缓存好！");
                    ReportGameResult();
                    CheckReviews();
                }
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                string channel = OneSDKDataUtils.getInstance().GetAppChannel();
                // Android requests an interstitial, then reports the result and checks reviews
                // right after the request.
                OneSDKManager.instance.ShowInterstitialAdDirect();
                ReportGameResult();
                CheckReviews();
            }
            else
            {
                ReportGameResult();
                CheckReviews();
            }
        }
        else
        {
            ReportGameResult();
            CheckReviews();
        }
    }

    /// <summary>
    /// Increments and saves stat_play_count, then asks for a store review at counts 3, 7 and 15.
    /// For example, a saved 6 becomes 7 and prompts; a saved 7 becomes 8 and does not.
    /// is_reviewed_market is set only when the player accepts, so declining at 3 prompts again at 7
    /// and 15.
    /// </summary>
    public void CheckReviews()
    {
        int playCount = 0;
        if (PlayerPrefs.HasKey("stat_play_count"))
        {
            playCount = PlayerPrefs.GetInt("stat_play_count");
        }
        playCount += 1;
        PlayerPrefs.SetInt("stat_play_count", playCount);
        Debug.Log("OutgameController.Playcount: " + playCount);

        if ((playCount == 3 || playCount == 7 || playCount == 15) && !PlayerPrefs.HasKey("is_reviewed_market"))
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.review_market",
                                              delegate
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    FindObjectOfType<PageOpen>().OpenAndroid();
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    FindObjectOfType<PageOpen>().OpeniOSReview();
                }
                PlayerPrefs.SetInt("is_reviewed_market", 1);
            },
                                              delegate
            {
            });
        }
    }

    /// <summary>
    /// Sets the platform-default login mode just before testing it, so the check sends control to
    /// OnRetrieveAuthkey.
    /// </summary>
    public void RetrieveAuthKey()
    {
        OptionManager.Instance.LoginMode = OptionManager.LoginModeType.PLATFORM_DEFAULT;
        if (OptionManager.Instance.LoginMode == OptionManager.LoginModeType.PLATFORM_DEFAULT)
        {
            OnRetrieveAuthkey();
        }
        else
        {
            uiAuthMethodSelect.Open();
        }
    }
    /// <summary>
    /// Uses the key saved under uuid when present and logs in as an existing player. When none is
    /// saved, it takes the device UUID as the new key and registers a new player. The key is
    /// written to PlayerPrefs only later, in CheckNickName after a server success, so a failed
    /// registration saves nothing.
    /// </summary>
    private void OnRetrieveAuthkey()
    {
        string savedAuthKey = PlayerPrefs.GetString("uuid", string.Empty);
        
        bool isNewGuest = string.IsNullOrEmpty(savedAuthKey);
        if (!isNewGuest)
        {
            ServerNetworkManager.Instance.AuthKey = savedAuthKey;
        }

        Debug.Log("OutgameController.OnRetrieveAuthkey");

        if (isNewGuest)
        {
            PlayerDeviceInfo deviceInfo = DeviceInfoManager.GetDeviceInfo();
            ServerNetworkManager.Instance.AuthKey = deviceInfo.uuid;
            WebRequestManager.Instance.RequestAsNewPlayer(deviceInfo, OnRequestAsNewPlayer, OnRequestPlayerInfoFailure);
        }
        else
        {
            WebRequestManager.Instance.RequestAsCommonPlayer(OnRequestAsCommonPlayer, OnRequestPlayerInfoFailure);
        }
    }

    /// <summary>
    /// Both success handlers ignore the returned profile and go on to the nickname check.
    /// </summary>
    private void OnRequestAsNewPlayer(PlayerProfileInfo _info)
    {
        CheckNickName();
    }

    private void OnRequestAsCommonPlayer(PlayerProfileInfo _info)
    {
        CheckNickName();
    }

    /// <summary>
    /// Saves the key confirmed by the server first. Without a nickname, the loading and fade are
    /// removed so the nickname popup can be used, and CheckTutorial runs from its callback.
    /// Otherwise CheckTutorial runs immediately.
    /// </summary>
    private void CheckNickName()
    {
        PlayerPrefs.SetString("uuid", ServerNetworkManager.Instance.AuthKey);
        if (string.IsNullOrEmpty(ServerNetworkManager.Instance.NickNameWithoutTail))
        {
            FindObjectOfType<UIViewFadeHUD>().FadeIn();
            HideLoading();
            uiPopupNickname.OpenWithCallback(CheckTutorial);
        }
        else
        {
            CheckTutorial();
        }
    }

    /// <summary>
    /// A server step of -1 goes straight to the lobby. Otherwise the higher of the server and local
    /// steps wins: a local step ahead of the server is reported back and used, else the server step
    /// is saved locally. Steps below 3 start the tutorial battle. For example, server 2 with local
    /// 4 reports 4 and enters the lobby; server 1 with local 0 saves 1 and starts the battle.
    /// </summary>
    private void CheckTutorial()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.RequestTutorialStep(
            delegate (int step)
            {
                if (step == -1)
                {
                    EnterGame();
                }
                else
                {
                    int activeStep = step;
                    if (ServerNetworkManager.Instance.LocalTutorialStep > step)
                    {
                        WebRequestManager.Instance.ReportTutorialStep(ServerNetworkManager.Instance.LocalTutorialStep, null, null);
                        activeStep = ServerNetworkManager.Instance.LocalTutorialStep;
                    }
                    else
                    {
                        ServerNetworkManager.Instance.SaveLocalTutorialStep(activeStep);
                    }

                    if (activeStep < 3)
                    {
                        EnterTutorialBattle();
                    }
                    else
                    {
                        EnterGame();
                    }
                }
                // Posted after routing, on every successful step answer while inTutorial is set.
                if (ServerNetworkManager.Instance.inTutorial)
                {
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_tutorial, string.Empty);
                }
            },
            delegate (string error)
            {
                // On error, both alert buttons retry the whole step request.
                HideLoading();
                UIManager.Instance.ShowAlertWithoutCancel(error, CheckTutorial, CheckTutorial);
            }
            );
    }

    /// <summary>
    /// Starts a team deathmatch on map 0 with join mode off, using the player's nickname as the
    /// room name.
    /// </summary>
    private void EnterTutorialBattle()
    {
        RealtimeNetworkManager.selectMap = 0;
        StartIngame(ServerNetworkManager.Instance.NickName, false, GameplayModeType.TEAM_DEATHMATCH);
    }

    

    /// <summary>
    /// Lobby entry after login or after a battle. A non-null lastBattleResult means a battle just
    /// ended, so it is reported (after the ad check once login has set adsTrigger) and then cleared
    /// by OnReportGameResultComplete. Afterwards the selected hero is restored and mails are
    /// fetched. Then either the tutorial continues or CheckOthers runs the normal lobby checks.
    /// </summary>
    private void EnterGame()
    {
        loginMask.gameObject.SetActive(false);
        HideLoading();

        FindObjectOfType<UIViewFadeHUD>().FadeIn();
        if (PlayerInfoManager.Instance.lastBattleResult != null)
        {
            if (adsTrigger)
            {
                CheckBattleAds();
            }
            else
            {
                ReportGameResult();
                CheckReviews();
            }
        }

        // A disconnect reason left from the battle is shown once, then emptied so it does not
        // appear again on the next entry.
        if (RealtimeNetworkManager.Instance.RecentDisconnectReason != null && RealtimeNetworkManager.Instance.RecentDisconnectReason != string.Empty)
        {
            UIManager.Instance.ShowAlert(RealtimeNetworkManager.Instance.RecentDisconnectReason);
            RealtimeNetworkManager.Instance.RecentDisconnectReason = string.Empty;
        }

        LoadSelectedHero();
        ServerNetworkManager.Instance.RequestAllMails(FindObjectOfType<UIViewOutgameMain>().RefreshBottombar, null);

        // Tutorial lobby steps: 3 shows the item message and advances to 4; 4 and 5 reopen the
        // dialog; 6 opens inventory tab 1 and shows the hero reward popup for hero_304_cop
        // locally, with no server call. Any other step during the tutorial does nothing here.
        if (ServerNetworkManager.Instance.inTutorial)
        {
            if (ServerNetworkManager.Instance.LocalTutorialStep == 3)
            {
                // Both buttons run the same code, so the step advances however the alert is
                // closed.
                UIManager.Instance.ShowAlertWithoutCancel(LanguageManager.Instance.GetTextValue("UI.Message.Rookie_8_getitem"),
                    delegate
                {
                    ServerNetworkManager.Instance.SaveLocalTutorialStep(4);
                    uiPopupTutorial.OpenTutorialDialog();
                },
                    delegate
                {
                    ServerNetworkManager.Instance.SaveLocalTutorialStep(4);
                    uiPopupTutorial.OpenTutorialDialog();
                }
                );
                
            }
            else if (ServerNetworkManager.Instance.LocalTutorialStep == 4 || ServerNetworkManager.Instance.LocalTutorialStep == 5)
            {
                uiPopupTutorial.OpenTutorialDialog();
            }
            else if (ServerNetworkManager.Instance.LocalTutorialStep == 6)
            {
                FindObjectOfType<UIViewOutgameMain>().OpenInventoryWithTabID(1);
                uiPopupTutorial.OpenTutorialDialog();
                HeroModel heroModel = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == "hero_304_cop");
                OnNormalBoxOpen(heroModel, true, 0);
            }
        }
        else
        {
            CheckOthers();
        }
    }

    /// <summary>
    /// Runs the normal lobby checks in order. Notices and the login statistic run only while
    /// IsFirstTimeLogin is set, which is then cleared. The news popup shows once per news version.
    /// Last come the main-view badges and HandleLostOrder for pending orders.
    /// </summary>
    public void CheckOthers()
    {
        RealtimeNetworkManager.selectMap = 6;
        if (ServerNetworkManager.Instance.IsFirstTimeLogin)
        {

            ServerNetworkManager.Instance.RequestAllNotices(delegate
           {
               if (ServerNetworkManager.Instance.GetNoticeDataCount() > 0)
               {
                   uiPopupNotice.OpenNoticePopupWithoutRequest();
               }
           }, null);

            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_login, string.Empty);
            ServerNetworkManager.Instance.IsFirstTimeLogin = false;
        }
        // A NewsVersion of -1 skips the news. Otherwise a key built from the version, for example
        // is_shown_news_version_5, is set after opening, so each version is shown at most once on
        // this device.
        if (ServerNetworkManager.Instance.NewsVersion != -1 && !PlayerPrefs.HasKey("is_shown_news_version_" + ServerNetworkManager.Instance.NewsVersion))
        {
            uiPopupNews.Open();
            PlayerPrefs.SetInt("is_shown_news_version_" + ServerNetworkManager.Instance.NewsVersion, 1);
        }

        FindObjectOfType<UIViewOutgameMain>().RefreshBattleGuideSymbol();
        FindObjectOfType<UIViewOutgameMain>().RefreshLoginReward();
        FindObjectOfType<UIViewOutgameMain>().RefreshPurchaseRewardStatus();

        // check new order
        ServerNetworkManager.Instance.HandleLostOrder();
    }

    /// <summary>
    /// Only players at level 1 or below see these hints. Steps other than 0 and 1 show nothing.
    /// </summary>
    public void CheckBattleSelectTutorial(int _step)
    {
        if (ServerNetworkManager.Instance.Level > 1)
        {
            return;
        }
        if (_step == 0)
        {
            uiPopupTutorial.OpenWithValue(100);
        }
        else if (_step == 1)
        {
            uiPopupTutorial.OpenWithValue(101);
        }
    }

    /// <summary>
    /// Replaces the server message with a connection hint when the device has no network. Both
    /// buttons retry the whole key flow with the loading canvas shown again.
    /// </summary>
    private void OnRequestPlayerInfoFailure(string reason)
    {
        HideLoading();

        Debug.Log("OutgameController.OnVerifyPlayerInfoFailure:" + reason);

        string measage = reason;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            measage = LanguageManager.Instance.GetTextValue("UI.Message.CheckConnection");
        }
        UIManager.Instance.ShowAlertWithoutCancel(measage, delegate
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            OnRetrieveAuthkey();
        }, delegate
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            OnRetrieveAuthkey();
        }, true);
    }

    private void OnFailedRetrieveAuthkey()
    {
        Debug.Log("OutgameController.OnFailedRetrieveAuthkey");
        StartCoroutine(RetryRetriveAuthKey());
    }

    private IEnumerator RetryRetriveAuthKey()
    {
        const float RETRY_LIMIT_IN_SEC = 10f;

        bool shouldReset = true;

        float passed = 0f;
        while (passed < RETRY_LIMIT_IN_SEC)
        {
            yield return null;

            passed += Time.deltaTime;

            if (Social.localUser.authenticated)
            {
                OnRetrieveAuthkey();
                shouldReset = false;
                break;
            }
        }

        if (shouldReset)
        {
            OptionManager.Instance.LoginMode = OptionManager.LoginModeType.UNSET;
            SceneChangeManager.Instance.LoadOutGame(true);
        }
    }

    /// <summary>
    /// Signs in to the social service, then links its user ID to the current key. On success, the
    /// login mode is set to platform default and the lobby scene reloads.
    /// </summary>
    public void BindAuthToExistingGuestAccount()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        SocialPlatformManager.Instance.LoginSocialService(OnBindAuthToExistingGuestAccount, OnFailedBindAuthToExistingGuestAccount);
    }

    private void OnBindAuthToExistingGuestAccount()
    {
        if (Social.localUser.authenticated)
        {
            LinkAccountWithCurrentAuthKey();
        }
    }

    /// <summary>
    /// Hides loading and tells the player that the social login failed, leaving the guest account
    /// unchanged.
    /// </summary>
    private void OnFailedBindAuthToExistingGuestAccount()
    {
        Debug.Log("OutgameController.OnFailedBindAuthToExistingGuestAccount");
        HideLoading();
        UIManager.Instance.ShowAlert("Binding Failed! You are not logged in.");
    }

    /// <summary>
    /// First server step of every login attempt. OnLogInFailure retries by calling it again.
    /// </summary>
    private void LogIn()//登录
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.Login(OnLogInComplete, OnLogInFailure);
    }

    /// <summary>
    /// Enables the battle ad check for this controller and records whether the app channel name
    /// contains a particular substring. It then moves on to the account key.
    /// </summary>
    private void OnLogInComplete()
    {
        string channel = OneSDKDataUtils.getInstance().GetAppChannel();
        OutLog.LogError("===>>LogInComplete:" + channel);
        this.adsTrigger = true;
        if (channel.Contains("baidu"))
        {
            this.isRewardAd = true;
        }
        else
        {
            this.isRewardAd = false;
        }
        RetrieveAuthKey();
    }

    /// <summary>
    /// The below_min_version reason shows the localized UI.Message.below_min_version text with a
    /// button to the store page and no retry. Any other reason, including "network" from
    /// RefreshForApplicationRefocused, shows a retry alert that calls LogIn from either button;
    /// with no network, a connection hint replaces the reason.
    /// </summary>
    private void OnLogInFailure(string reason)
    {
        Debug.Log("OutgameController.OnLogInFailure");

        HideLoading();

        if (reason == "below_min_version")
        {
            UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message." + reason), delegate
           {
               FindObjectOfType<PageOpen>().OpenMarketPage();
           }, null, true);
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                reason = LanguageManager.Instance.GetTextValue("UI.Message.CheckConnection");
            }
            UIManager.Instance.ShowAlertWithoutCancel(reason, delegate
            {
                LogIn();
            }, delegate
            {
                LogIn();
            }, true);
        }
    }

    private void LinkAccountWithCurrentAuthKey()
    {
        ServerNetworkManager.Instance.LinkAccountWithCustomAuthkey(Social.localUser.id,
                                                                   OnLinkAccountWithCurrentAuthKey,
                                                                   OnLinkAccountWithCurrentAuthKeyFailed);
    }

    private void OnLinkAccountWithCurrentAuthKey()
    {
        HideLoading();
        OptionManager.Instance.LoginMode = OptionManager.LoginModeType.PLATFORM_DEFAULT;
        SceneChangeManager.Instance.LoadOutGame(true);
    }

    /// <summary>
    /// Hides loading and shows the localized binding failure alert. The login mode and scene stay
    /// as they are.
    /// </summary>
    private void OnLinkAccountWithCurrentAuthKeyFailed()
    {
        HideLoading();
        Debug.Log("OutgameController.OnLinkAccountWithCurrentAuthKeyFailed");
        UIManager.Instance.ShowAlertLocalized("UI.Message.binding_failure");
    }

    /// <summary>
    /// Builds a JSON record for the local player (mode, player count, kills, deaths, assists, rank,
    /// win flag), averages the opponents' Elo, and sends both with the rank and participant count.
    /// It needs lastBattleResult to be non-null, which EnterGame checks before any call path here.
    /// </summary>
    private void ReportGameResult()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");

        int myRank = 1;
        int previousEloOfEnemyTeam = 0;
        int numberOfParticipants = PlayerInfoManager.Instance.lastBattleResult.Count;

        JsonData advancedRecord = new JsonData();
        advancedRecord["mode"] = (int)PlayerInfoManager.Instance.lastBattleGameplayMode;
        advancedRecord["players"] = RealtimeNetworkManager.NumberOfPlayers;
        BattleResult gameResult = null;
        // Free-for-all: the list order is taken as the standings, so rank is the index plus one,
        // and every other player is an opponent. For example, a local entry at index 2 gives rank
        // 3, and opponents at 1400, 1600 and 1500 average to 1500 by integer division.
        if (PlayerInfoManager.Instance.lastBattleGameplayMode == GameplayModeType.F4A_DEATHMATCH)
        {
            int targetCount = 0;
            for (int i = 0; i < PlayerInfoManager.Instance.lastBattleResult.Count; i++)
            {
                if (PlayerInfoManager.Instance.lastBattleResult[i].isMine)
                {
                    myRank = i + 1;
                    advancedRecord["kill"] = PlayerInfoManager.Instance.lastBattleResult[i].kills;
                    advancedRecord["death"] = PlayerInfoManager.Instance.lastBattleResult[i].deaths;
                    advancedRecord["assist"] = PlayerInfoManager.Instance.lastBattleResult[i].assists;
                    advancedRecord["rank"] = myRank;
                    advancedRecord["isWin"] = PlayerInfoManager.Instance.lastBattleResult[i].belongsToWinnerTeam;
                    RenvevoStatisticsUtil.Instance.PostBattleResult(PlayerInfoManager.Instance.lastBattleGameplayMode,
                                                                  PlayerInfoManager.Instance.lastBattleResult[i].kills,
                                                                  PlayerInfoManager.Instance.lastBattleResult[i].deaths,
                                                                  PlayerInfoManager.Instance.lastBattleResult[i].assists,
                                                                  PlayerInfoManager.Instance.lastBattleResult[i].equippedSkills);
                }
                else
                {
                    previousEloOfEnemyTeam += PlayerInfoManager.Instance.lastBattleResult[i].elo;
                    targetCount++;
                }
            }

            if (targetCount > 0)
            {
                previousEloOfEnemyTeam /= targetCount;
            }
        }
        else
        {
            // Team modes: the winner is rank 1, the loser is last, and anything else is the
            // middle. With 8 participants, a result on neither side gives 8 / 2 = 4; with one
            // participant it gives Mathf.Max(1, 0) = 1. Only players outside the local team count
            // toward the Elo average.
            int targetCount = 0;
            foreach (BattleResult each in PlayerInfoManager.Instance.lastBattleResult)
            {
                if (each.isMine)
                {
                    if (each.belongsToWinnerTeam)
                    {
                        myRank = 1;
                    }
                    else if (each.belongsToLoserTeam)
                    {
                        myRank = numberOfParticipants;
                    }
                    else
                    {
                        myRank = Mathf.Max(1, numberOfParticipants / 2);
                    }
                    advancedRecord["kill"] = each.kills;
                    advancedRecord["death"] = each.deaths;
                    advancedRecord["assist"] = each.assists;
                    advancedRecord["rank"] = myRank;
                    advancedRecord["isWin"] = each.belongsToWinnerTeam;
                    RenvevoStatisticsUtil.Instance.PostBattleResult(PlayerInfoManager.Instance.lastBattleGameplayMode,
                                                                  each.kills,
                                                                  each.deaths,
                                                                  each.assists,
                                                                  each.equippedSkills);
                }
                else if (!each.belongsToLocalPlayerCharacterTeam)
                {
                    previousEloOfEnemyTeam += each.elo;
                    targetCount++;
                }
            }

            if (targetCount > 0)
            {
                previousEloOfEnemyTeam /= targetCount;
            }
        }

        // An opponent average of 0 (no opponents, or Elo values summing to zero) falls back to
        // 1500.
        if (previousEloOfEnemyTeam == 0)
        {
            previousEloOfEnemyTeam = 1500;
        }

        int relayNumber = 1;
        if (RealtimeNetworkManager.Instance.CurrentRoomName != null)
        {
            relayNumber = -1;
        }
        // HideLoading is the failure handler, so a failed report hides the overlay and leaves
        // lastBattleResult set.
        ServerNetworkManager.Instance.ReportGameComplete(advancedRecord.ToJson(), myRank, numberOfParticipants, previousEloOfEnemyTeam, relayNumber, PlayerInfoManager.Instance.lastBattleGameplayMode,
            OnReportGameResultComplete,
            HideLoading);
    }

    /// <summary>
    /// Shows the result popup with the server values, with the next level shown as the current
    /// level plus one. It awards an achievement for list position 1, 2 or 3, then clears
    /// lastBattleResult so the next EnterGame does not report the same battle.
    /// </summary>
    private void OnReportGameResultComplete(GameCompleteResultData data, GameplayModeType playMode)
    {
        HideLoading();

        uiPopupResult.OpenWithValues(playMode, PlayerInfoManager.Instance.lastBattleResult,
                                 data.previousLevel, data.currentLevel, data.currentLevel + 1,
                                 data.reachedMaxLevel,
                                 data.requiredEXP, data.currentEXP,
                                 data.rewardCoin, data.rewardExp,
                                 data.currentElo, data.rankByElo);

        int i = 0;
        int myRank = -1;
        // Rank here is the list position in every mode, unlike the team rank sent to the server.
        // For example, a team winner listed fourth earns no achievement.
        foreach (BattleResult each in PlayerInfoManager.Instance.lastBattleResult)
        {
            if (each.isMine)
            {
                myRank = i + 1;
            }
            i++;
        }

        if (myRank == 1)
        {
            SocialPlatformManager.Instance.CompleteAchievement(SocialPlatformManager.AchievemenType.RESULT_1);
        }
        else if (myRank == 2)
        {
            SocialPlatformManager.Instance.CompleteAchievement(SocialPlatformManager.AchievemenType.RESULT_2);
        }
        else if (myRank == 3)
        {
            SocialPlatformManager.Instance.CompleteAchievement(SocialPlatformManager.AchievemenType.RESULT_3);
        }

        PlayerInfoManager.Instance.lastBattleResult = null;
    }

    /// <summary>
    /// At tutorial step 5, the step moves to 6 and the scripted hero reward is shown without
    /// spending a box. Otherwise, zero boxes closes the inventory and opens shop tab 1, and one or
    /// more opens a box on the server; a negative count does neither.
    /// </summary>
    public void NormalBoxOpen()
    {
        if (ServerNetworkManager.Instance.inTutorial && ServerNetworkManager.Instance.LocalTutorialStep == 5)
        {
            ServerNetworkManager.Instance.SaveLocalTutorialStep(6);
            uiPopupTutorial.OpenTutorialDialog();
            HeroModel heroModel = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == "hero_304_cop");
            OnNormalBoxOpen(heroModel, true, 0);
            return;
        }
        if (ServerNetworkManager.Instance.Box == 0)
        {
            uiPopupInventory.Close();
            FindObjectOfType<OutgameController>().SkipToPopupShop(1);
        }
        if (ServerNetworkManager.Instance.Box >= 1)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            ServerNetworkManager.Instance.BoxOpenNormal(OnNormalBoxOpen, HideLoading);
        }
    }

    /// <summary>
    /// Shared by real box openings and the tutorial. It refreshes the main view and inventory
    /// before showing the reward popup.
    /// </summary>
    private void OnNormalBoxOpen(HeroModel heroModel, bool isNew, int compensationAmount)
    {
        HideLoading();

        FindObjectOfType<UIViewOutgameMain>().Refresh();
        uiPopupInventory.Refresh();
        uiPopupBoxOpen.OpenWithValues(heroModel, isNew, compensationAmount);
    }

    /// <summary>
    /// Virtual-currency items are box bundles paid in coins: the price is checked locally first,
    /// the count picks the text (1 uses UI.Shop.Box.Singular, 3 uses UI.Shop.Box), and the purchase
    /// runs only after confirmation. Other items are real-money coin bundles. An ad-removing bundle
    /// needs an extra confirmation unless ads are already removed.
    /// </summary>
    public void PurchaseItem(string id, bool isForVirtualCurrency, string nameOfItem = "")
    {

        Debug.Log("OutgameController.PurchaseItem: " + id);

        if (isForVirtualCurrency)
        {
            int _orignalPrice = ServerNetworkManager.Instance.BoxBundleList.First(n => n.id == id).price;
            int _givingCount = ServerNetworkManager.Instance.BoxBundleList.First(n => n.id == id).givingAmount;
            if(ServerNetworkManager.Instance.Coin < _orignalPrice)
            {
                NoticeShortOfCoin();
                return;
            }

            string tmpBoxStr = string.Empty;
            if(_givingCount == 1)
            {
                tmpBoxStr = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Box.Singular"), _givingCount);
            }else{
                tmpBoxStr = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Box"), _givingCount);
            }

            string msg_confirm = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.confirm_purchase"), tmpBoxStr);
            UIManager.Instance.ShowAlert(msg_confirm,
                                         delegate
            {
                UIManager.Instance.ShowCanvas("Loading Canvas");
                ServerNetworkManager.Instance.PurchaseItem(id, delegate (int _amount)
                {
                    HideLoading();
                    // Passing false makes OnPurchseItem treat the amount as a box count for its
                    // message.
                    OnPurchseItem(false, _amount.ToString());
                }
                , delegate (string error)
                {
                    HideLoading();
                    UIManager.Instance.ShowAlertLocalized("UI.Message.purchase_failed");
                });
            },
                                         delegate
            {
            });
        }
        else
        {
            if (!ServerNetworkManager.Instance.IsAdsRemoved && ServerNetworkManager.Instance.CoinBundleList.First(n => n.id == id).isRemovingAds)
            {
                UIManager.Instance.ShowAlertLocalized("UI.Message.confirm_purchase_no_ads", delegate
                {
                    RealPurchase(id);
                }, delegate
                {
                });
            }
            else
            {
                RealPurchase(id);
            }
        }
    }

    /// <summary>
    /// Reloads the inventory, refreshes the main view, then shows _msg. For coins, the message is
    /// shown as is and CheckFirstPurchase runs when it closes. For boxes, _msg is a count placed
    /// into the buy_boxes_successed text, and confirming closes the shop and opens inventory tab 1.
    /// </summary>
    public void OnPurchseItem(bool isCoin, string _msg)
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.GetInventory(delegate
       {
           HideLoading();
           FindObjectOfType<UIViewOutgameMain>().Refresh();
           if (isCoin)
           {
               UIManager.Instance.ShowAlert(_msg, CheckFirstPurchase);
           }
           else
           {
               _msg = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.buy_boxes_successed"), _msg);
               UIManager.Instance.ShowAlert(_msg, delegate
              {
                  uiPopupShop.Close();
                  uiPopupInventory.OpenWithValues(1);
              }, delegate
              {
              });
           }
       }, HideLoading);
    }

    private void RealPurchase(string id)
    {
        // iPhone purchases go through PurchaseManager; every other platform goes through the SDK
        // utility.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PurchaseManager.Instance.Purchase(id);
            return;
        }
        OneSDKDataUtils.getInstance().Purchase(id);
    }

    private void FakePurchase(string id)
    {
        CoinBundleModel _model = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.id == id);
        WebRequestManager.Instance.RequestBuyCoin(_model.givingAmount, delegate
        {
            ServerNetworkManager.Instance.ChangePlayerCoins(_model.givingAmount);
            UIManager.Instance.HideCanvas("Loading Canvas");
            FindObjectOfType<OutgameController>().OnPurchseItem(true, _model.givingAmount.ToString());
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert("Error. Your purchase information is invalid.");
        });
    }

    /// <summary>
    /// A purchaseRewardStatus of 1 flags that the first-purchase reward should be checked. For coin
    /// bundles, the flag is acted on after the thank-you alert, through OnPurchseItem and
    /// CheckFirstPurchase. A hero bundle marks the hero owned locally, shows it and points the
    /// inventory at it; a hero ID missing from HeroList shows nothing.
    /// </summary>
    public void OnPurchaseIAP(CoinBundleModel _model)
    {
        if (ServerNetworkManager.Instance.purchaseRewardStatus == 1)
        {
            OneSDKDataUtils.getInstance().checkFirstPurchase = true;
        }
        string tmpMsg = string.Empty;
        if (_model.isHero)
        {
            HeroModel tmpModel = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == _model.heroID);
            if (tmpModel != null)
            {
                tmpModel.isPossessed = true;
                ShowObtainHeroPopup(tmpModel);
                uiPopupInventory.PointHero(tmpModel, string.Empty);
            }
        }
        else
        {
            tmpMsg = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.thank_you_with_rewards"), _model.givingAmount);
            OnPurchseItem(true, tmpMsg);
        }
    }

    public void ShowObtainHeroPopup(HeroModel _heroModel)
    {
        uiPopupBoxOpen.OpenWithValues(_heroModel, true, 0);
    }

    /// <summary>
    /// The flag is cleared only when the status request succeeds, so after a failure the next call
    /// asks again.
    /// </summary>
    public void CheckFirstPurchase()
    {
        if (OneSDKDataUtils.getInstance().checkFirstPurchase)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestPurchaseRewardStatus(
                delegate
            {
                HideLoading();
                OneSDKDataUtils.getInstance().checkFirstPurchase = false;
                uiPopupPurchaseReward.OpenWithValues();
            },
                delegate (string error)
            {
                HideLoading();
            }
                );
        }
    }
    /// <summary>
    /// Fetches title data, inventory and the Elo leaderboard one after another, each starting only
    /// after the previous one succeeds. Any failure goes to OnLogInFailure, which offers a full
    /// LogIn retry.
    /// </summary>
    public void RefreshForApplicationRefocused()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.GetTitleData(
            delegate
            {
                HideLoading();
                ServerNetworkManager.Instance.GetInventory(delegate
                {
                    HideLoading();
                    ServerNetworkManager.Instance.GetLeaderboardElo(delegate
                    {
                        HideLoading();
                        FindObjectOfType<UIViewOutgameMain>().Refresh();
                    }, delegate
                    {
                        OnLogInFailure("network");
                    });
                }, delegate
                {
                    OnLogInFailure("network");
                });
            },
            OnLogInFailure);
    }

    /// <summary>
    /// The server grants the double reward; on failure, only the loading canvas is hidden.
    /// </summary>
    public void ReceiveDoubleReward()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.ReceiveDoubleReward(OnReceiveDoubleReward, HideLoading);
    }

    private void OnReceiveDoubleReward(int receivedAmount)
    {
        HideLoading();

        if (recentActionForSuccessfulAdd != null)
        {
            recentActionForSuccessfulAdd();
        }
        recentActionForSuccessfulAdd = null;

        UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.thank_you_with_rewards"), receivedAmount), null);
    }

    public void ReceiveFreeCoin()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.ReceiveFreeCoin(OnReceiveFreeCoin, HideLoading);
    }
    /// <summary>
    /// Saves the local time under ViewAdsTimestamp as a string in the current culture's default
    /// format, then calls RefreshViewAdsTimestamp. After the thank-you alert, it refetches the
    /// inventory and refreshes the main view.
    /// </summary>
    private void OnReceiveFreeCoin(int _coins)
    {
        HideLoading();
        PlayerPrefs.SetString("ViewAdsTimestamp", System.DateTime.Now.ToString());
        FindObjectOfType<UIViewOutgameMain>().RefreshViewAdsTimestamp();
        UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.thank_you_with_rewards"), _coins),
        delegate
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            ServerNetworkManager.Instance.GetInventory(delegate
            {
                HideLoading();
                FindObjectOfType<UIViewOutgameMain>().Refresh();
            }, HideLoading);
        });
    }

    void OneSDKAlert(string _msg)
    {
        UIManager.Instance.ShowAlert(_msg);
    }

    /// <summary>
    /// Confirming opens shop tab 0; cancelling does nothing.
    /// </summary>
    public void NoticeShortOfCoin()
    {
        UIManager.Instance.ShowAlertLocalized("UI.Message.No_Enough_Gold", delegate
            {
                SkipToPopupShop(0);
            },
            delegate
            {
            });
    }

    public void SkipToPopupShop(int tab)
    {
        uiPopupShop.OpenWithValues(tab);
    }

    /// <summary>
    /// Opens the login reward popup while the TutorialLoginReward pref is 0; a missing key reads as
    /// 0.
    /// </summary>
    public void CheckTutorialForLoginReward()
    {
        int tutorialLoginReward = PlayerPrefs.GetInt("TutorialLoginReward", 0);
        if (tutorialLoginReward == 0)
        {
            uiPopupLoginReward.OpenWithValues();
        }
    }

    public void CheckTutorialForHeroSkin()
    {
        // A missing TutorialHeroSkin key reads as 0, so the hero skin hint opens until some other
        // code stores a different value.
        int tutorialHeroSkin = PlayerPrefs.GetInt("TutorialHeroSkin", 0);
        if (tutorialHeroSkin == 0)
        {
            uiPopupTutorial.OpenWithValue(4);
        }
    }
    public void OpenTutorialDialongWithStep(int _step)
    {
        uiPopupTutorial.OpenWithValue(_step);
    }
    public void CloseTutorialDialong()
    {
        uiPopupTutorial.Close();
    }

    #region Convenience Methods

    /// <summary>
    /// Used directly as the failure delegate for many requests, so any outcome removes the overlay
    /// shown before the request.
    /// </summary>
    private void HideLoading()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
    }

    #endregion

    /***** Nested Classes below *****/

    public class GameCompleteResultData
    {
        /// <summary>
        /// Server results read by OnReportGameResultComplete. The next level is derived there as
        /// currentLevel + 1 rather than stored here.
        /// </summary>
        public int previousLevel = 0;
        public bool reachedMaxLevel = false;

        public int currentLevel = 1;
        public int requiredEXP = 100;
        public int currentEXP = 50;
        public int rewardCoin = 1;
        public int rewardExp = 1;
        public int currentElo = 1500;
        public int rankByElo = 1;
    }
}
