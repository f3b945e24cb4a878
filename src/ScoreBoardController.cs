/*
 * Tracks one match from the room's timer_mode property and turns its end state into a stored
 * result list. Team scores come from TeamController and are read relative to the local player's
 * character team. On FIGHTING it reports the start, clears any previous result and arms a flag. On
 * ENDING it ranks every CharacterScore in the scene and builds a BattleResult for each. It marks
 * each entry as mine, ally or enemy, and as winner or loser, then stores the list and the gameplay
 * mode in PlayerInfoManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ScoreBoardController : Photon.PunBehaviour {

  /// <summary>
  /// Results are saved only if this client saw the FIGHTING transition first; a client that joins
  /// after the fight began never saves a result.
  /// </summary>
  bool isGameStarted = false;
  TeamController teamController;

  #region Unity
  void Awake() {
    teamController = FindObjectOfType<TeamController> ();
  }
  #endregion

  #region UI
  /// <summary>
  /// With equal scores both DoesMyTeamWin and DoesMyTeamLose are false, so a draw marks nobody as
  /// winner or loser.
  /// </summary>
  public bool DoesMyTeamWin {
    get {
      return (MyTeamScore > EnemyTeamScore);
    }
  }
  public bool DoesMyTeamLose {
    get {
      return (MyTeamScore < EnemyTeamScore);
    }
  }

  public int MyTeamScore {
    get {
      // With no local character yet, both team scores read as 0.
      if(PhotonNetwork.player.TagObject == null) {
        return 0;
      }
      GameObject myCh = (GameObject)PhotonNetwork.player.TagObject;
      CharacterTeamType myTeam = myCh.GetComponent<CharacterTeam> ().Team;
      if (myTeam == CharacterTeamType.TEAM_1) {
        return teamController.Team1Score;
      } 
      else if (myTeam == CharacterTeamType.TEAM_2) {
        return teamController.Team2Score;
      }
      // Any team other than TEAM_1 or TEAM_2, such as NONE, also yields 0.
      return 0;
    }
  }
  public int EnemyTeamScore {
    get {
      if(PhotonNetwork.player.TagObject == null) {
        return 0;
      }
      GameObject myCh = (GameObject)PhotonNetwork.player.TagObject;
      CharacterTeamType myTeam = myCh.GetComponent<CharacterTeam> ().Team;
      if (myTeam == CharacterTeamType.TEAM_2) {
        return teamController.Team1Score;
      } 
      else if (myTeam == CharacterTeamType.TEAM_1) {
        return teamController.Team2Score;
      }
      return 0;
    }
  }
  #endregion

  #region Score
  public static List<CharacterScore> GetCurrentScoreList() {
    // Each OrderBy re-sorts the whole list, and LINQ sorting is stable, so the last key is
    // primary: Score descending, then kills descending, then deaths ascending, then assists
    // descending. Two players on 10 points with 5 and 3 kills come out in that order.
    List<CharacterScore> characterScores = FindObjectsOfType<CharacterScore> ().OrderByDescending (n => n.AssistCount).OrderBy (n => n.DieCount).OrderByDescending (n => n.KillCount).OrderByDescending(n => n.Score).ToList();
    return characterScores;
  }
  #endregion

  #region Match and Ranking
  public void ReportStartGame() {
    // Clearing lastBattleResult here prevents a previous match's result from being shown for this
    // one.
    ServerNetworkManager.Instance.ReportGameStart(null, null);
    PlayerInfoManager.Instance.lastBattleResult = null;
    isGameStarted = true;
  }

  void SaveGameResult() {
    if (!isGameStarted) {
      return;
    }
      
    List<BattleResult> bResult = new List<BattleResult>();
    List<CharacterScore> currentScoreList = GetCurrentScoreList ();
    foreach (CharacterScore sc in currentScoreList) {
      BattleResult newBr = new BattleResult ();
      newBr.playerName = sc.GetComponent<CharacterName>().NickName;
      // An entry is mine only when its CharacterScore is the one on the local player's TagObject
      // character.
      newBr.isMine = (PhotonNetwork.player.TagObject != null && sc == ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterScore>());
      // When the local player has no character the team is NONE, so every entry falls into the
      // else branch and is treated as the opposing side.
      CharacterTeamType myTeam = PhotonNetwork.player.TagObject == null ? CharacterTeamType.NONE : ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>().Team;
      if (myTeam != CharacterTeamType.NONE && myTeam == sc.GetComponent<CharacterTeam>().Team) {
        newBr.belongsToWinnerTeam = (DoesMyTeamWin);
        newBr.belongsToLoserTeam = (DoesMyTeamLose);
        newBr.belongsToLocalPlayerCharacterTeam = true;
        if (!newBr.isMine) {
          newBr.isAlly = true;
        }
      } else {
        // The other side's flags are the local team's outcome swapped; in a draw both stay false.
        newBr.belongsToWinnerTeam = (DoesMyTeamLose);
        newBr.belongsToLoserTeam = (DoesMyTeamWin);
        newBr.belongsToLocalPlayerCharacterTeam = false;
        newBr.isAlly = false;
      }
      newBr.kills = sc.KillCount;
      newBr.deaths = sc.DieCount;
      newBr.assists = sc.AssistCount;
      newBr.score = sc.Score;
      newBr.elo = sc.Elo;

      newBr.equippedSkills = string.Empty;
      CharacterExpInBattle exp = sc.GetComponent<CharacterExpInBattle> ();
      if (exp != null) {
        if (exp.equippedSkills != null && exp.equippedSkills.Count > 0) {
          foreach (CharacterExpInBattle.equippedSkillInfo si in exp.equippedSkills) {
            if (si.isDone && si.skill != null) {
              // Only finished skills with a skill object are listed, each followed by a comma, so
              // two skills give "A,B," with a trailing comma.
              newBr.equippedSkills = newBr.equippedSkills + si.skill.SkillName + ",";	
            }
          }
        }
      }

      bResult.Add (newBr);
    }
    // The list replaces any earlier result and keeps the ranking order from GetCurrentScoreList.
    PlayerInfoManager.Instance.lastBattleResult = bResult;
    PlayerInfoManager.Instance.lastBattleGameplayMode = RealtimeNetworkManager.Instance.GameplayMode;
  }
  #endregion

  public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
    if (propertiesThatChanged.ContainsKey ("timer_mode")) {
      // The changed value is cast directly to the timer mode enum; modes other than FIGHTING and
      // ENDING are ignored.
      TimeController.TimerModeType timerMode = (TimeController.TimerModeType)propertiesThatChanged ["timer_mode"];
      if (timerMode == TimeController.TimerModeType.FIGHTING) {
        ReportStartGame();
      } else if (timerMode == TimeController.TimerModeType.ENDING) {
        SaveGameResult ();
      }
    }
  }
}
