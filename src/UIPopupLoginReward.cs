/*
 * Shows the login reward calendar. Awake wraps each reward GameObject in a RewardItem that finds
 * its child icon, texts, mask and guide mark. OpenWithValues fills these items from
 * ServerNetworkManager's LoginRewardBundleList and writes the date range and login count. Clicking
 * a claimable reward redeems it through WebRequestManager, then marks it claimed, refreshes the
 * items and reloads the inventory.
 */
using LitJson;
using SmartLocalization;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupLoginReward : UIPopup
{
    [SerializeField]
    private GameObject[] rewardItems;
    private RewardItem[] rewardItemWidgets;

    public Sprite coinSprite;
    public Sprite boxSprite;

    public Text textDesc;
    public int firstRewardIndex = 0;

    private DateTime date;
    private DateTime endDate;

    private void Awake()
    {
        rewardItemWidgets = new RewardItem[rewardItems.Length];
        for (int i = 0; i < rewardItems.Length; i++)
        {
            rewardItemWidgets[i] = new RewardItem(this, rewardItems[i]);
        }
    }

    public void OpenWithValues()
    {
        base.Open();
        RefreshAllWidgets();
        // The login count is the index of the first status -1 entry, or 8 when there is none.
        // Example: statuses 1, 1, 0, -1 give 3.
        int _loginCount = ServerNetworkManager.Instance.LoginRewardBundleList.FindIndex(r => r.status == -1);
        if (_loginCount < 0)
            _loginCount = 8;
        // The range starts at the first entry's timestamp and ends seven days later.
        date = ConvertDatetime(ServerNetworkManager.Instance.LoginRewardBundleList[0].timestamp);
        endDate = date.AddDays(7);
        textDesc.text = string.Format(LanguageManager.Instance.GetTextValue("UI.8days.date"), date.ToString("yyyy.MM.dd"), endDate.ToString("yyyy.MM.dd"), _loginCount);
    }

    private void RefreshAllWidgets()
    {
        // firstRewardIndex is the index of the first status 0 entry, and that entry gets the guide
        // mark; with none it is -1, which matches no Day. Each entry goes to the item at Day - 1,
        // so Day must run from 1 to the number of reward items.
        firstRewardIndex = ServerNetworkManager.Instance.LoginRewardBundleList.FindIndex(r => r.status == 0);
        ServerNetworkManager.Instance.LoginRewardBundleList.ForEach(_data => rewardItemWidgets[_data.Day - 1].Refresh(_data));
    }

    protected override void OnOpen()
    {
        base.OnOpen();
    }

    public override void Close()
    {
        base.Close();
        // Only the first close sets the flag and starts the hero-skin tutorial check.
        int tutorialTag = PlayerPrefs.GetInt("TutorialLoginReward", 0);
        if (tutorialTag == 0)
        {
            PlayerPrefs.SetInt("TutorialLoginReward", 1);
            FindObjectOfType<OutgameController>().CheckTutorialForHeroSkin();
        }
    }

    public void OnClickReward(int _index)
    {
        LoginRewardModel _model = rewardItemWidgets[_index].model;
        // Status 1 means already claimed and is ignored, and status -1 only shows a not-enough
        // alert. Any other status is sent for redemption, with the item index as the request
        // argument.
        if (_model.status == 1)
            return;
        if (_model.status == -1)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.8days_not_enough");
            return;
        }

        //request
        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestLoginRewardRedeem(_index, delegate
        {
            _model.status = 1;
            RefreshAllWidgets();
            HideLoading();
            // The alert reuses the item's displayed name, and the inventory reload then refreshes
            // the main view.
            UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Mail_Reward"), rewardItemWidgets[_index].textName.text));
            ServerNetworkManager.Instance.GetInventory(FindObjectOfType<UIViewOutgameMain>().Refresh, null);
        }, delegate (string error)
        {
            HideLoading();
            UIManager.Instance.ShowAlert(error);
        });
    }

    private void HideLoading()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
    }

    private DateTime ConvertDatetime(long _mills)
    {
        DateTime dt = DateTime.Now;
        System.DateTime orgDt = new System.DateTime(1970, 1, 1);
        long epochTicks = orgDt.Ticks;
        // Multiplies milliseconds since 1970 by 10,000 ticks per millisecond. The result has
        // unspecified kind, which ToLocalTime treats as UTC. Example: 86,400,000 ms is
        // 864,000,000,000 ticks, 1970-01-02 00:00 UTC.
        long utcTicks = epochTicks + _mills * 10000;
        dt = new System.DateTime(utcTicks);
        return dt.ToLocalTime();
    }

    private class RewardItem
    {
        private Image icon;
        public Text textName;
        private Text textDay;

        private Image mask;
        private Image guideMark;

        private UIPopupLoginReward popupLoginReward;
        public LoginRewardModel model;

        public RewardItem(UIPopupLoginReward _popup, GameObject _go)
        {
            popupLoginReward = _popup;

            icon = _go.transform.Find("Icon").GetComponent<Image>();
            textName = _go.transform.Find("Text Name").GetComponent<Text>();
            textDay = _go.transform.Find("Text Day").GetComponent<Text>();
            mask = _go.transform.Find("Mask").GetComponent<Image>();
            mask.gameObject.SetActive(false);
            guideMark = _go.transform.Find("Guide Mark").GetComponent<Image>();
            guideMark.gameObject.SetActive(false);
        }

        public void Refresh(LoginRewardModel _model)
        {
            model = _model;

            mask.gameObject.SetActive(_model.status == 1);
            guideMark.gameObject.SetActive(_model.Day == popupLoginReward.firstRewardIndex + 1);
            textDay.text = string.Format(LanguageManager.Instance.GetTextValue("UI.8days.num"), _model.Day);
            // Only the gold, box and hero keys set the name and icon; any other key leaves the
            // previous text and sprite.
            if (_model.RewardKey == "gold")
            {
                textName.text = LanguageManager.Instance.GetTextValue("Economy.Coin") + string.Format(" x{0}", _model.RewardValue);
                icon.sprite = popupLoginReward.coinSprite;
            }
            else if (_model.RewardKey == "box")
            {
                textName.text = LanguageManager.Instance.GetTextValue("Economy.Box") + string.Format(" x{0}", _model.RewardValue);
                icon.sprite = popupLoginReward.boxSprite;
            }
            else if (_model.RewardKey == "hero")
            {
                textName.text = LanguageManager.Instance.GetTextValue(string.Format("Hero.{0}", _model.RewardValue));
                HeroModel heroModel = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == _model.RewardValue);
                // A hero missing from HeroList gets no icon. Otherwise skinID is zero-padded to
                // three digits, so 7 becomes thumb_007_01.
                icon.sprite = heroModel == null ? null : AssetBundleManager.Instance.GetPortraitIcon("thumb_" + heroModel.skinID.ToString("D3") + "_01");
            }
        }
    }
}
