/*
 * Plain record of one character's end-of-battle stats, team-relation flags and equipped skills;
 * elo starts at 1500 and strings start empty.
 */
using ExitGames.Client.Photon;

public class BattleResult {
  public bool isMine;
  public bool isAlly;
  public bool belongsToWinnerTeam;
  public bool belongsToLoserTeam;
  public bool belongsToLocalPlayerCharacterTeam;

  public string playerName = string.Empty;
  public int kills;
  public int deaths;
  public int assists;
  public int score;
  public int elo = 1500;

  public string equippedSkills = string.Empty;

}
