/*
 * Lets the player pick one of three battle modes, either for public matchmaking or for a private
 * room, depending on the flag passed to OpenWithValues. All three button handlers follow one
 * shape. In private mode the handler shows the loading canvas, asks the web request manager for a
 * random room name, and starts the game in that room from the callback. In public mode it starts
 * matchmaking at once with no room name. Each path posts a combat statistic naming the mode and
 * whether a room was created or a battle joined.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupModeSelect : UIPopup
{
    [SerializeField]
    private Text teamDeathmatchText;
    [SerializeField]
    private Text f4aDeathmatchText;
    [SerializeField]
    private Text arenaDeathmatchText;

    /// <summary>
    /// Chooses, in every mode handler, between creating a private room and joining public
    /// matchmaking.
    /// </summary>
    private bool isPrivate;

    public void OpenWithValues(bool isPrivate)
    {
        Open();

        teamDeathmatchText.text = LanguageManager.Instance.GetTextValue("UI.Mode.Team");
        f4aDeathmatchText.text = LanguageManager.Instance.GetTextValue("UI.Mode.F4A");
        arenaDeathmatchText.text = LanguageManager.Instance.GetTextValue("UI.Mode.Arena");

        this.isPrivate = isPrivate;
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        // The tutorial moves on only for public play, and only when the stored step exists and is
        // 0. The step then becomes 1 and the outgame controller is told about it; with no stored
        // key, nothing happens.
        if (!isPrivate)
        {
            if (PlayerPrefs.HasKey("BattleSelectTutorialStep"))
            {
                int step = PlayerPrefs.GetInt("BattleSelectTutorialStep", 0);
                if(step == 0)
                {
                    step = 1;
                    PlayerPrefs.SetInt("BattleSelectTutorialStep", step);

                    FindObjectOfType<OutgameController>().CheckBattleSelectTutorial(step);
                }
            }
        }
    }

    public void OnTeamDeathmatchButton()
    {
        string _combatType = string.Empty;
        // In private mode the statistic is posted inside the success callback, after the room name
        // arrives and the game starts. On failure nothing is posted, and a network message
        // followed by the error is shown.
        if (isPrivate)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestRandomRoomName(
                delegate (string name)
                {
                    HideLoading();
                    FindObjectOfType<OutgameController>().StartIngame(name, false, GameplayModeType.TEAM_DEATHMATCH);
                    _combatType = RenvevoStatisticsDataType.CreateTeamRoom.ToString();
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
                }, delegate (string error)
                {
                    HideLoading();
                    UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message.network") + "\n" + error);
                }
            );
        }
        else
        {
            FindObjectOfType<OutgameController>().StartIngame(null, true, GameplayModeType.TEAM_DEATHMATCH);
            _combatType = RenvevoStatisticsDataType.JoinTeamBattle.ToString();
        }

        // Public play posts here; the private path has already posted from its own callback.
        if (!isPrivate)
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
    }

    /// <summary>
    /// Same flow as the team handler, for F4A_DEATHMATCH, using the rumble room and rumble battle
    /// statistic types.
    /// </summary>
    public void OnF4ADeathmatchButton()
    {
        string _combatType = string.Empty;
        if (isPrivate)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestRandomRoomName(
                delegate (string name)
                {
                    HideLoading();
                    FindObjectOfType<OutgameController>().StartIngame(name, false, GameplayModeType.F4A_DEATHMATCH);
                    _combatType = RenvevoStatisticsDataType.CreateRumbleRoom.ToString();
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
                }, delegate (string error)
                {
                    HideLoading();
                    UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message.network") + "\n" + error);
                }
            );
        }
        else
        {
            FindObjectOfType<OutgameController>().StartIngame(null, true, GameplayModeType.F4A_DEATHMATCH);
            _combatType = RenvevoStatisticsDataType.JoinRumbleBattle.ToString();
        }

        if (!isPrivate)
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
    }

    /// <summary>
    /// Same flow again for TEAM_ARENA, using the arena room and arena battle statistic types.
    /// </summary>
    public void OnCultivateMatchButton()
    {
        string _combatType = string.Empty;
        if (isPrivate)
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestRandomRoomName(
                delegate (string name)
                {
                    HideLoading();
                    FindObjectOfType<OutgameController>().StartIngame(name, false, GameplayModeType.TEAM_ARENA);
                    _combatType = RenvevoStatisticsDataType.CreateArenaRoom.ToString();
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
                }, delegate (string error)
                {
                    HideLoading();
                    UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message.network") + "\n" + error);
                }
            );
        }
        else
        {
            FindObjectOfType<OutgameController>().StartIngame(null, true, GameplayModeType.TEAM_ARENA);
            _combatType = RenvevoStatisticsDataType.JoinArenaBattle.ToString();
        }

        if (!isPrivate)
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, _combatType);
    }

    /// <summary>
    /// Called by the room-name callbacks to remove the canvas shown before each request.
    /// </summary>
    void HideLoading()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
    }
}
