/*
 * Holds the two team scores and splits characters into two teams for TEAM_DEATHMATCH and
 * TEAM_ARENA. Score increments go by RPC to the master client, which adds them and publishes each
 * total as a room property; every client then copies it in OnPhotonCustomRoomPropertiesChanged.
 * AssignTeam, run on the master, puts unassigned characters on the smaller team. When the room is
 * full but uneven, it clears one character's team and runs again.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class TeamController : Photon.PunBehaviour
{
    [SerializeField]
    int team1Score = 0;
    [SerializeField]
    int team2Score = 0;

    public int Team1Score { get { return team1Score; } }
    public int Team2Score { get { return team2Score; } }

    /// <summary>
    /// Room property keys that carry the published team totals.
    /// </summary>
    public const string team1ScoreKey = "team_1_score";
    public const string team2ScoreKey = "team_2_score";
    
    private TimeController timeController;

    private void Awake()
    {
        timeController = FindObjectOfType<TimeController>();
    }

    /// <summary>
    /// Any client may call this. The increment is only sent while the timer is in FIGHTING, and the
    /// master applies it.
    /// </summary>
    public void IncrementScoreForMyTeam(int teamId, int amount)
    {
        if (RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_DEATHMATCH &&
            RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_ARENA) return;

        if (timeController.timerMode == TimeController.TimerModeType.FIGHTING)
            photonView.RPC("RPCIncrementTeamScore", PhotonTargets.MasterClient, new object[] { teamId, amount });
    }

    public void AssignTeam()
    {
        if (!PhotonNetwork.isMasterClient) return;
        if (RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_DEATHMATCH &&
            RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_ARENA) return;

        // Tutorial: the character with id 0 goes to TEAM_1 and every AI character gets the other
        // team, with no balancing.
        if (ServerNetworkManager.Instance.inTutorial)
        {
            CharacterTeamType _enemyTeamType = CharacterTeamType.NONE;

            List<CharacterTeam> AIList = new List<CharacterTeam>();
            foreach (CharacterTeam ct in FindObjectsOfType<CharacterTeam>())
            {
                CharacterState cs = ct.GetComponent<CharacterState>();
                if (cs.characterID == 0)
                {
                    ct.Team = CharacterTeamType.TEAM_1;

                    if (ct.Team == CharacterTeamType.TEAM_1)
                        _enemyTeamType = CharacterTeamType.TEAM_2;
                    else
                        _enemyTeamType = CharacterTeamType.TEAM_1;
                }

                else
                    AIList.Add(ct);
            }

            AIList.ForEach(f =>
            {
                f.Team = _enemyTeamType;
            });

            return;
        }

        // Characters flagged ShouldNotAssignedToAnyTeam are neither counted nor assigned. Ties go
        // to team 1: at 2 vs 1 with two unassigned, the first joins team 2 (2 vs 2) and the second
        // team 1 (3 vs 2).
        Queue<CharacterTeam> unAssignedTeamChars = new Queue<CharacterTeam>();

        int team1Count = 0;
        int team2Count = 0;

        foreach (CharacterTeam ct in FindObjectsOfType<CharacterTeam>())
        {
            if (ct.ShouldNotAssignedToAnyTeam) continue;

            if (ct.Team == CharacterTeamType.NONE)
                unAssignedTeamChars.Enqueue(ct);
            else if (ct.Team == CharacterTeamType.TEAM_1)
                team1Count++;
            else if (ct.Team == CharacterTeamType.TEAM_2)
                team2Count++;
        }

        while (unAssignedTeamChars.Count > 0)
        {
            CharacterTeam ct = unAssignedTeamChars.Dequeue();
            if (team1Count <= team2Count)
            {
                ct.Team = CharacterTeamType.TEAM_1;
                team1Count++;
            }
            else
            {
                ct.Team = CharacterTeamType.TEAM_2;
                team2Count++;
            }
        }

        Debug.Log("TeamController.AssignTeam: " + team1Count + " vs " + team2Count);

        // Rebalances only when every player slot is on a team and the sides differ; 3 vs 1 with 4
        // players takes candidates from team 1.
        if (team1Count + team2Count == RealtimeNetworkManager.NumberOfPlayers && team1Count != team2Count)
        {
            Debug.Log("TeamController.AssignTeam: The balance is broken!");

            List<CharacterTeam> priorityNeedToReFix = new List<CharacterTeam>();
            foreach (CharacterTeam ct in FindObjectsOfType<CharacterTeam>())
            {
                if ((team1Count < team2Count) && (ct.Team == CharacterTeamType.TEAM_2))
                    priorityNeedToReFix.Add(ct);
                else if ((team1Count > team2Count) && (ct.Team == CharacterTeamType.TEAM_1))
                    priorityNeedToReFix.Add(ct);
            }

            if (priorityNeedToReFix.Count == 0) return;

            // Sorted descending by characterID, then by newer spawnTimestamp, so the highest-id
            // and then latest-spawned character is moved first; player characters (id 0) come
            // last.
            if (priorityNeedToReFix.Count > 1)
                priorityNeedToReFix.Sort((a, b) =>
                {
                    if (a.GetComponent<CharacterState>().characterID != b.GetComponent<CharacterState>().characterID)
                        return b.GetComponent<CharacterState>().characterID.CompareTo(a.GetComponent<CharacterState>().characterID);
                    else
                        return b.GetComponent<CharacterName>().spawnTimestamp.CompareTo(a.GetComponent<CharacterName>().spawnTimestamp);
                });

            CharacterTeam ctRemover = priorityNeedToReFix.First();
            if (ctRemover != null)
            {
                ctRemover.Team = CharacterTeamType.NONE;
                Debug.Log("TeamController.AssignTeam: Reset " + ctRemover.GetComponent<CharacterName>().NickName + "'s team.");

                // The cleared character re-enters the unassigned queue and lands on the smaller
                // team. For example, 3 vs 1 becomes 2 vs 1 and then 2 vs 2, which ends the
                // recursion.
                AssignTeam();
            }
        }
    }

    /// <summary>
    /// Copies the published totals on every client, the master included, so the getters show the
    /// room's values.
    /// </summary>
    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey(team1ScoreKey))
            team1Score = (int)propertiesThatChanged[team1ScoreKey];

        if (propertiesThatChanged.ContainsKey(team2ScoreKey))
            team2Score = (int)propertiesThatChanged[team2ScoreKey];
    }

    /// <summary>
    /// Master only; NONE is ignored. It adds amount to the team's local total and publishes the new
    /// total under that team's key.
    /// </summary>
    [PunRPC]
    private void RPCIncrementTeamScore(int team, int amount)
    {
        if (!PhotonNetwork.isMasterClient) return;
        if (RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_DEATHMATCH &&
            RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_ARENA) return;

        if (team == (int)CharacterTeamType.NONE) return;

        if (team == (int)CharacterTeamType.TEAM_1)
        {
            team1Score += amount;
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { team1ScoreKey, team1Score } }, null, false);
        }
        else if (team == (int)CharacterTeamType.TEAM_2)
        {
            team2Score += amount;
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { team2ScoreKey, team2Score } }, null, false);
        }
    }
}
