/*
 * Keeps a fixed list of KDA rows in step with the ranked score list during a match. Map load, a
 * player property change carrying score or team keys, a player joining or leaving, and a team
 * component being destroyed all start the same coroutine. That coroutine waits one frame and then
 * rebuilds the rows. A rebuild hides every row, then fills the rows in the order
 * ScoreBoardController.GetCurrentScoreList returns them, marking the local player's entry and
 * anyone outside the local player's team. Nothing is refreshed while disconnected or while the
 * timer is in ENDING mode, so the rows keep their last values from then on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UIViewScoreboard : Photon.PunBehaviour
{
    // --- Variables ---
    // UIViewScoreboard
    [SerializeField]
    List<ListItemKDA> kdaItemList;

    // Others
    TimeController timeController;
    // --- Variables ---

    // --- Unity functions ---
    void    Awake()
    {
        // Looked up once; UpdateScoreBoard reads its timerMode on every refresh.
        timeController = FindObjectOfType<TimeController>();
    }
    // --- Unity functions ---

    // --- UIViewScoreboard functions ---
    public void InitializeAfterMapLoad()
    {
        // Gives the first fill; after this, fills come only from the Photon and team callbacks
        // below.
        StartCoroutine(UpdateScoreBoardCoroutine());
    }

    /// <summary>
    /// Reads the local character through PhotonNetwork.player.TagObject cast to GameObject.
    /// isTeammate is false whenever the local team is NONE, so in that case every row, the local
    /// one included, gets true as the last UpdateEntity argument.
    /// </summary>
    void    UpdateScoreBoard()
    {
        // No need to update
        if (PhotonNetwork.connected == false)
            return;

        // Update when not ending
        if (timeController.timerMode == TimeController.TimerModeType.ENDING)
            return;

        // Hide the KDAItem first
        foreach (ListItemKDA item in kdaItemList)
            item.HideValues();

        // Set the item with sequence list(with no parameter)
        int i = 0;
        // Rows map to list positions one to one. With 6 rows and 4 entries, rows 0 to 3 are filled
        // and rows 4 and 5 stay hidden from the loop above. Entries beyond the row count are
        // dropped by the break.
        foreach (var scoreItem in ScoreBoardController.GetCurrentScoreList())
        {
            // Only need as many members as there are items
            if (i == kdaItemList.Count)
                break;

            // Check if "Me"
            bool isMe = (scoreItem == ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterScore>());
            // Is Teammate?
            bool isTeammate = (((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>().Team != CharacterTeamType.NONE && ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>().Team == scoreItem.GetComponent<CharacterTeam>().Team);
            // Update user data
            kdaItemList[i].UpdateEntity(
                scoreItem.GetComponent<CharacterName>().NickName,
                scoreItem.Score,
                scoreItem.KillCount,
                scoreItem.DieCount,
                scoreItem.AssistCount,
                isMe,
                (isTeammate == false)
                );

            // Increment the index
            i++;
        }
    }

    // Update score in the next frame to gurantee the score are updated already
    IEnumerator UpdateScoreBoardCoroutine()
    {
        // Every trigger goes through this wait, so several triggers in one frame start several
        // coroutines, and each rebuilds the rows on the next frame.
        yield return null;
        UpdateScoreBoard();
    }


    // --- UIViewScoreboard functions ---

    // --- Photon functions ---
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // Photon passes the player and the table of changed keys as a two-element array; anything
        // else fails the null check and is ignored.
        PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
        ExitGames.Client.Photon.Hashtable props = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
        if ((player == null) || (props == null))
            return;

        // Keys carry a character id suffix, and the first match starts one refresh and breaks. For
        // example, a table holding only team2 passes i = 0 and 1 and refreshes at i = 2. Keys with
        // other names or suffixes start nothing.
        for (int i = 0; i < RealtimeNetworkManager.NumberOfPlayers; i++)
        {
            // Check if data is score or team
            if (props.ContainsKey("score_kill" + i.ToString()) || props.ContainsKey("score_die" + i.ToString()) || props.ContainsKey("score_assist" + i.ToString()) || props.ContainsKey("score" + i.ToString()))
            {
                StartCoroutine(UpdateScoreBoardCoroutine());
                break;
            }
            else if (props.ContainsKey("team" + i.ToString()))
            {
                StartCoroutine(UpdateScoreBoardCoroutine());
                break;
            }
        }
    }

    // This method is called when any other player has connected to the game
    // Note: When a client connects to a room, OnPhotonPlayerConnected gets called on already connected clients, as the new player is not in the player list when it joins.
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        StartCoroutine(UpdateScoreBoardCoroutine());
    }

    // This method is called when any other player has disconnected from the game
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        StartCoroutine(UpdateScoreBoardCoroutine());
    }
    // --- Photon functions ---

    // --- CharacterTeam functions ---
    public void OnCharacterTeamDestroyed()
    {
        StartCoroutine(UpdateScoreBoardCoroutine());
    }
    // --- CharacterTeam functions ---
}
