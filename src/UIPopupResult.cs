/*
 * Builds the end-of-match screen from the values passed to OpenWithValues: per-player score rows,
 * a title chosen by mode and team outcome, the rating and ordinal rank, level progress and
 * rewards. Plain Open only logs a warning, so the popup must be opened through OpenWithValues. The
 * play mode and coin reward are kept in fields for the play-again and reward handlers. Closing
 * refreshes the out-game main view and runs the login-reward tutorial check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupResult : UIPopup
{
    [SerializeField]
    private List<ListItemScore> kdaList = null;
    [SerializeField]
    private UIPopupLevelup levelupPopup = null;
    [SerializeField]
    private Text titleText = null;
    [SerializeField]
    private Text currentLevelText = null;
    [SerializeField]
    private Text nextLevelText = null;
    [SerializeField]
    private Text leftEXPText = null;
    [SerializeField]
    private Slider expSlider = null;
    [SerializeField]
    private Text rewardXPDesc = null;
    [SerializeField]
    private Text rewardXPText = null;
    [SerializeField]
    private Text rewardCoinDesc = null;
    [SerializeField]
    private Text rewardCoinText = null;
    [SerializeField]
    private Text ThumbnailDescText = null;
    [SerializeField]
    private Text ThumbnailRatingText = null;
    [SerializeField]
    private Text ThumbnailRankText = null;

    /// <summary>
    /// Set from the entry flagged isMine while the rows are filled; the team-mode title reads its
    /// winner and loser flags.
    /// </summary>
    private BattleResult myBattleResult;
    private GameplayModeType playMode;
    private int recentCoin;

    public override void Open()
    {
        Debug.LogWarning("UIPopupResult shouldn't be open without parameters");
    }

    public void OpenWithValues(
      GameplayModeType _playMode, List<BattleResult> battleResult,
      int previousLevel, int currentLevel, int nextLevel, bool isMaxLevel, int requiredEXP, int currentEXP,
      int rewardCoin, int rewardXP, int currentElo, int currentRank)
    {
        base.Open();

        int listItemIndex = 0;
        foreach (var eachResult in battleResult)
        {
            // Results fill the kdaList rows in order. Once every row is used the loop stops, so
            // extra results are not shown.
            if (listItemIndex == kdaList.Count) break;
            if (eachResult.isMine)
            {
                myBattleResult = eachResult;
            }
            // The last argument marks the rows of players who are not allies.
            kdaList[listItemIndex].UpdateEntity(eachResult.playerName, eachResult.score, eachResult.isMine, !eachResult.isAlly);
            ++listItemIndex;
        }

        this.playMode = _playMode;
        
        // Only the two team modes show win, lose or draw. A result with neither the winner flag
        // nor the loser flag set falls through to draw.
        if(playMode == GameplayModeType.TEAM_ARENA || playMode == GameplayModeType.TEAM_DEATHMATCH)
        {
            if (myBattleResult.belongsToWinnerTeam)
            {
                titleText.text = LanguageManager.Instance.GetTextValue("UI.BattleResult.Win");
            }
            else if (myBattleResult.belongsToLoserTeam)
            {
                titleText.text = LanguageManager.Instance.GetTextValue("UI.BattleResult.Lose");
            }
            else
            {
                titleText.text = LanguageManager.Instance.GetTextValue("UI.Title.Draw");
            }
        }
        else
        {
            titleText.text = LanguageManager.Instance.GetTextValue("UI.Title.BattleResult");
        }
        
        ThumbnailDescText.text = LanguageManager.Instance.GetTextValue("UI.Result.Rating");
        ThumbnailRatingText.text = currentElo.ToString();
        // The rank gets thousands grouping from the format string plus an ordinal suffix before it
        // goes into the localized rank text. For example, 1234 becomes "1,234th", using the
        // current culture's separator.
        ThumbnailRankText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Result.Rank"), ((string.Format("{0:#,###0.#}", currentRank) + GetOrdinalSuffix(currentRank))));

        currentLevelText.text = currentLevel.ToString();
        nextLevelText.text = nextLevel.ToString();
        // Progress is clamped to 0..1. For example, 30 of 120 EXP gives 0.25, and the XP-left text
        // below shows 90.
        expSlider.value = Mathf.Clamp01((float)currentEXP / (float)requiredEXP);
        if (!isMaxLevel)
        {
            leftEXPText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Result.XpLeft"), requiredEXP - currentEXP);
        }
        else
        {
            leftEXPText.text = LanguageManager.Instance.GetTextValue("UI.Result.MaxLevel");
        }

        rewardXPDesc.text = LanguageManager.Instance.GetTextValue("UI.Result.Xp");
        // A zero or negative reward shows the "full" message instead of a number; the coin line
        // below follows the same rule.
        rewardXPText.text = rewardXP > 0 ? rewardXP.ToString() + "xp" : LanguageManager.Instance.GetTextValue("UI.Message.full_exps");
        rewardCoinDesc.text = LanguageManager.Instance.GetTextValue("UI.Result.Coins");
        rewardCoinText.text = rewardCoin > 0 ? rewardCoin.ToString() + LanguageManager.Instance.GetTextValue("Economy.Coin") : LanguageManager.Instance.GetTextValue("UI.Message.full_coins");

        recentCoin = rewardCoin;

        // A level change opens the level-up popup on top, set to the new level.
        if (previousLevel != currentLevel)
        {
            levelupPopup.OpenWithValues(currentLevel, 1);
        }
    }

    public override void Close()
    {
        base.Close();
        FindObjectOfType<UIViewOutgameMain>().Refresh();
        FindObjectOfType<OutgameController>().CheckTutorialForLoginReward();
    }

    #region Reward Popup Page

    public void OnRewardVideoButton()
    {

    }

    private void OnSuccessfullyAdded()
    {
        // Shows double the last coin reward, so 50 becomes "100 coins". The unit here is a literal
        // string, not the localized coin text.
        rewardCoinText.text = (recentCoin * 2).ToString() + " coins";
    }

    /// <summary>
    /// The teen endings are checked before single digits, so 11, 12, 13, 111 and 212 get "th",
    /// while 21 gets "st", 22 gets "nd" and 23 gets "rd".
    /// </summary>
    string GetOrdinalSuffix(int num)
    {
        if (num.ToString().EndsWith("11")) return "th";
        if (num.ToString().EndsWith("12")) return "th";
        if (num.ToString().EndsWith("13")) return "th";
        if (num.ToString().EndsWith("1")) return "st";
        if (num.ToString().EndsWith("2")) return "nd";
        if (num.ToString().EndsWith("3")) return "rd";
        return "th";
    }

    #endregion
  
    public void OnClickBtnPlayAgain()
    {
        // UNSET means no match mode was stored, so nothing happens.
        if (playMode == GameplayModeType.UNSET) return;
        string buttonID = String.Empty;
        // Each of the three modes maps to its own statistics id; any other mode posts the action
        // with an empty id.
        if (playMode == GameplayModeType.F4A_DEATHMATCH)
            buttonID = RenvevoStatisticsDataType.JoinRumbleBattle.ToString();
        else if (playMode == GameplayModeType.TEAM_ARENA)
            buttonID = RenvevoStatisticsDataType.JoinArenaBattle.ToString();
        else if (playMode == GameplayModeType.TEAM_DEATHMATCH)
            buttonID = RenvevoStatisticsDataType.JoinTeamBattle.ToString();
        RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, buttonID);
        FindObjectOfType<OutgameController>().StartIngame(null, true, playMode);
    }
}
