/*
 * Drives the Photon matchmaking lifecycle for a battle. StartRealtimeNetwork connects.
 * OnConnectedToMaster then either searches for a room or creates one. If a join fails, it falls
 * back from a tier-and-mode query to a mode-only query, and then to creating a room. OnJoinedRoom
 * loads the room's map. Room properties carry the map id, the tier from LevelToTier under "C0" and
 * the gameplay mode under "C1". Searches and creation build the same lobby name from version, so
 * they see each other's rooms. A disconnect ends in BackToOutgame, which clears the local player's
 * room data and returns to the Outgame scene.
 */
using UnityEngine;

public class RealtimeNetworkManager : Photon.PunBehaviour {

    /// <summary>
    /// Values above 5 make CreateRoom pick a random map from 1 to 5; values of 5 or less are used
    /// as the map id directly.
    /// </summary>
    public static int selectMap = 6;

    private static RealtimeNetworkManager instance;

    [SerializeField]
    private int version;
    public int Version {
        get {
            return version;
        }
    }

    /// <summary>
    /// Used both as each room's MaxPlayers and as the number of slots ResetPlayerRoomData clears.
    /// </summary>
    public static int NumberOfPlayers = 6;

    /// <summary>
    /// Set to 1 when the tier-and-mode query is sent and to 2 when the mode-only retry is sent. It
    /// goes back to 0 once a room is joined. OnPhotonRandomJoinFailed reads it to choose the next
    /// fallback.
    /// </summary>
    int joinRoomAttemptCount = 0;
    /// <summary>
    /// Null means public matchmaking in the SQL lobby. A name means a private room found through a
    /// Default lobby named after it.
    /// </summary>
    string currentRoomName;
    [SerializeField]
    GameplayModeType gameplayMode = GameplayModeType.F4A_DEATHMATCH;

    /// <summary>
    /// Guards BackToOutgame against running a second time while a return is already under way.
    /// </summary>
    bool isReturningToOutgame = false;

    int tier2Level = 3, tier3Level = 10;

    public static RealtimeNetworkManager Instance {
        get {
            // Lazily finds the scene instance; Unity's overloaded bool test also searches again
            // after the cached object is destroyed.
            if (!instance) {
                instance = FindObjectOfType<RealtimeNetworkManager>();
            }
            return instance;
        }
    }

    public string NickName {
        get {
            return PhotonNetwork.player.NickName;
        }
        set {
            PhotonNetwork.player.NickName = value;
        }
    }

    public string CurrentRoomName {
        get {
            return currentRoomName;
        }
        set {
            currentRoomName = value;
        }
    }

    public bool JoinMode {
        get {
            return joinMode;
        }
        set {
            joinMode = value;
        }
    }

    public GameplayModeType GameplayMode {
        get {
            return gameplayMode;
        }
        set {
            gameplayMode = value;
        }
    }

    void Start() {
        SetPhotonSettings();
    }

    void SetPhotonSettings() {
        PhotonNetwork.MaxResendsBeforeDisconnect = 10;
        PhotonNetwork.networkingPeer.MaximumTransferUnit = 520;

        PhotonNetwork.BackgroundTimeout = 3f;

        // Limits PUN callbacks to components deriving from PunBehaviour.
        PhotonNetwork.SendMonoMessageTargetType = typeof(Photon.PunBehaviour);
        PhotonNetwork.networkingPeer.IsModifiedLib = true;
    }

    // MARK: - Photon Public Interface

    public void StartRealtimeNetwork() {
        LogInPhoton();
    }

    void LogInPhoton() {
        if (PhotonHandler.AppQuits) return;
        Debug.Log("RealtimeNetworkManager.LogInPhoton");

        NickName = ServerNetworkManager.Instance.NickNameWithoutTail;
        // The key includes the app version, so the stored best region is cleared once after each
        // version change and the region is chosen again.
        string key = "server_setting_exist_" + Application.version;
        if (!PlayerPrefs.HasKey(key)) {
            PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
            PlayerPrefs.SetInt(key, 1);
        }

        // Review and tutorial sessions run offline. With a server option other than AUTO, nothing
        // connects here.
        if (ServerNetworkManager.Instance.IsInReview || ServerNetworkManager.Instance.inTutorial) {
            PhotonNetwork.offlineMode = true;
        } else if (OptionManager.Instance.Server == OptionManager.ServerModeType.AUTO) {
            PhotonNetwork.ConnectUsingSettings(version.ToString());
        }
    }

    void BackToOutgame() {
        if (PhotonHandler.AppQuits || isReturningToOutgame) return;
        isReturningToOutgame = true;

        // The HUD fades out only when no "Temp Objects" object exists; AfterMapLoaded destroys
        // that object once a map is loaded.
        if (GameObject.Find("Temp Objects") == null) {
            FindObjectOfType<UIViewFadeHUD>().FadeOut();
        }
        ResetPlayerRoomData();
        // The Outgame scene loads one second later, after the fade has started.
        StartCoroutine(BackToOutgameAfter(1.0f));
    }
    System.Collections.IEnumerator BackToOutgameAfter(float after) {
        yield return new WaitForSeconds(after);
        SceneChangeManager.Instance.LoadOutGame();
        StartCoroutine(AfterOutgameLoaded());
    }
    System.Collections.IEnumerator AfterOutgameLoaded() {
        // Clears the flag one frame after LoadOutGame is called, so disconnect callbacks arriving
        // during the switch are ignored.
        yield return 0;
        isReturningToOutgame = false;
    }

    void LoadMapForThisRoom(int mapId) {
        if (PhotonHandler.AppQuits) return;
        SceneChangeManager.Instance.LoadMap(mapId);
        // Pauses dispatch of incoming Photon messages while the additive map scene loads;
        // AfterMapLoaded resumes it one frame later.
        PhotonNetwork.isMessageQueueRunning = false;
        StartCoroutine(AfterMapLoaded());
    }
    System.Collections.IEnumerator AfterMapLoaded() {
        yield return 0;
        PhotonNetwork.isMessageQueueRunning = true;

        GameObject toDestroy = GameObject.Find("Temp Objects");
        if (toDestroy != null) {
            Destroy(toDestroy);
        }

        // Tutorial battles initialise TutorialBattleController instead of SpawnController. The
        // scoreboard and timer are initialised in both cases before the HUD fades in.
        if (ServerNetworkManager.Instance.inTutorial) {
            FindObjectOfType<TutorialBattleController>().InitializeAfterMapLoad();
        } else {
            FindObjectOfType<SpawnController>().InitializeAfterMapLoad();
        }
        FindObjectOfType<UIViewScoreboard>().InitializeAfterMapLoad();
        FindObjectOfType<TimeController>().InitializeAfterMapLoad();

        FindObjectOfType<UIViewFadeHUD>().FadeIn();
    }

    public void CloseRoom() {
        // Only the master client of a public room (no room name) closes it; private rooms stay
        // open.
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && currentRoomName == null) {
            Debug.Log("RealtimeNetworkManager.CloseRoom");
            PhotonNetwork.room.IsOpen = false;
        }
    }

    public void LooseRoomFilter()
    {
        // Applies only to public rooms that carry the tier property.
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && currentRoomName == null && PhotonNetwork.room.CustomProperties.ContainsKey("C0"))
        {
            Debug.Log("RealtimeNetworkManager.LooseRoomFilter");
            // Sets the tier filter to 2 through the server, so joining players see it.
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "C0", 2 } });
        }
    }

    void ResetPlayerRoomData() {
        if (PhotonHandler.AppQuits) return;
        if (PhotonNetwork.player == null) return;

        // Clears every slot up to NumberOfPlayers on the local player: numeric values go to zero,
        // state to RESPAWNED and team to NONE.
        for (int i = 0; i < NumberOfPlayers; i++) {
            PhotonNetwork.player.SetHP(i, 0);
            PhotonNetwork.player.SetAdditionalHP(i, 0);
            PhotonNetwork.player.SetExpInBattle(i, 0);
            PhotonNetwork.player.SetCurrentWeapon(i, 0);
            PhotonNetwork.player.SetKillCount(i, 0);
            PhotonNetwork.player.SetDieCount(i, 0);
            PhotonNetwork.player.SetAssistCount(i, 0);
            PhotonNetwork.player.SetScore(i, 0);
            PhotonNetwork.player.SetState(i, CharacterStateType.RESPAWNED);
            PhotonNetwork.player.SetTeam(i, CharacterTeamType.NONE);
        }
        PhotonNetwork.player.TagObject = null;
    }

    void CreateRoom() {
        Debug.Log(string.Format("RealtimeNetworkManager.CreateRoomWithHash: C0 = {0}, C1 = {1}", LevelToTier(), (int)gameplayMode));
        var option = new RoomOptions();

        // Random.Range with ints excludes the upper bound, so it returns 1 to 99. Modulo 5 plus 1
        // maps that onto 1 to 5; for example, 37 % 5 + 1 = 3.
        int selectedMap = selectMap > 5 ? Random.Range(1,100)%5 + 1 : selectMap;

        // Team arena always uses map 6, whatever selectMap holds.
        if(Instance.GameplayMode == GameplayModeType.TEAM_ARENA) {
            selectedMap = 6;
        }

        option.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() { 
            { "map", selectedMap },
            { "C0", LevelToTier() },
            { "C1", (int)gameplayMode },
        };

        // Only "C0" and "C1" are visible in the lobby, and these are what the SQL filters in
        // OnConnectedToMaster and OnPhotonRandomJoinFailed query. "map" is read only after
        // joining.
        option.CustomRoomPropertiesForLobby = new string[] { "C0", "C1" };
        option.MaxPlayers = (byte)NumberOfPlayers;
        if(currentRoomName == null) {
            int forbiddenPing = 0;
            // A missing config, or a configured threshold under 10, falls back to 275 ms. For
            // example, a config value of 5 gives 275, and 300 gives 300.
            if(ServerNetworkManager.Instance == null ||
                ServerNetworkManager.Instance.gameConstantConfig == null ||
                ServerNetworkManager.Instance.gameConstantConfig.forbid_player_create_room_ping < 10) {
                forbiddenPing = 275;
            } else {
                forbiddenPing = ServerNetworkManager.Instance.gameConstantConfig.forbid_player_create_room_ping;
            }

            // Above the threshold the player is disconnected instead of creating a room.
            // OnDisconnectedFromPhoton then returns to Outgame with the ping message stored.
            if(PhotonNetwork.GetPing() <= forbiddenPing) {
                TypedLobby typedLobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                PhotonNetwork.CreateRoom(null, option, typedLobby);
            } else {
                RecentDisconnectReason = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.disconnect_ping");
                PhotonNetwork.Disconnect();
            }
        } else {
            // Private rooms are created in a Default lobby named "<room name>_<version>", the same
            // lobby OnConnectedToMaster searches with no filter.
            TypedLobby typedLobby = new TypedLobby(currentRoomName + "_" + version, LobbyType.Default);
            PhotonNetwork.CreateRoom(null, option, typedLobby);
        }
    }

    /// <summary>
    /// Level 2 gives tier 1, levels 3 to 9 give tier 2, and level 10 and above give tier 3.
    /// </summary>
    int LevelToTier() {
        if (ServerNetworkManager.Instance.Level < tier2Level) return 1;
        if (ServerNetworkManager.Instance.Level < tier3Level) return 2;
        return 3;
    }

    /// <summary>
    /// Localised text describing the latest disconnect. It is set before each Disconnect call here,
    /// and also by OnLeftRoom and OnPhotonMaxCccuReached.
    /// </summary>
    public string RecentDisconnectReason = string.Empty;

    /// <summary>
    /// True makes OnConnectedToMaster search for a room; false makes it create one directly.
    /// </summary>
    bool joinMode = true;

    // MARK: - PhotonNetwork.PunBehaviour

    public override void OnConnectedToMaster() {
        Debug.Log("RealtimeNetworkManager.OnConnectedToMaster: with ping: " + PhotonNetwork.GetPing());
        Debug.Log("# of Players in current server: " + PhotonNetwork.countOfPlayers);
        if (joinMode) {
            joinRoomAttemptCount = 1;
            if (currentRoomName == null) {
                Debug.Log("RealtimeNetworkManager.JoinRoomWithQuery: " + string.Format("C0 = {0} AND C1 = {1}", LevelToTier(), (int)gameplayMode));
                TypedLobby typedLobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                // The first attempt filters on both tier and mode, using the same values
                // CreateRoom stores under "C0" and "C1".
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, typedLobby, string.Format("C0 = {0} AND C1 = {1}", LevelToTier(), (int)gameplayMode), null);
            } else {
                Debug.Log("RealtimeNetworkManager.JoinRoomWithName: " + currentRoomName);
                TypedLobby typedLobby = new TypedLobby(currentRoomName + "_" + version, LobbyType.Default);
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, typedLobby, null, null);    // join with name
            }
        } else {
            CreateRoom();
        }
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
        Debug.Log("RealtimeNetworkManager.OnPhotonRandomJoinFailed");
        if (currentRoomName == null) {
            // After the tier-and-mode query fails, the tier is dropped. If the mode-only query
            // also fails, a new room is created.
            if (joinRoomAttemptCount == 1) {
                joinRoomAttemptCount = 2;
                Debug.Log("RealtimeNetworkManager.JoinRoomWithQuety: " + string.Format("C1 = {0}", (int)gameplayMode));
                TypedLobby typedLobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, typedLobby, string.Format("C1 = {0}", (int)gameplayMode), null);
            } else {
                CreateRoom();
                return;
            }
        } else {
            // A named room that cannot be found leads to a disconnect, with the no_room message
            // formatted with the room name.
            RecentDisconnectReason = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.no_room"), currentRoomName);
            PhotonNetwork.Disconnect();
        }
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
        Debug.Log("OnPhotonCreateRoomFailed: " + codeAndMsg[0] + ", : " + codeAndMsg[1]);
        RecentDisconnectReason = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.network"), currentRoomName);
        PhotonNetwork.Disconnect();
    }

    public override void OnJoinedRoom() {
        Debug.Log("RealtimeNetworkManager.OnJoinedRoom");
        // Resets the fallback counter so the next connection starts again from the strict query.
        joinRoomAttemptCount = 0;

        if (PhotonNetwork.room.CustomProperties.ContainsKey("C1")) {
            // Adopts the room's mode, so a player who joined by name or through the looser query
            // plays the room's mode rather than their own selection.
            gameplayMode = (GameplayModeType)(int)PhotonNetwork.room.CustomProperties["C1"];
        }

        if (PhotonNetwork.room.CustomProperties.ContainsKey("map")) {
            int mapId = (int)PhotonNetwork.room.CustomProperties["map"];
            LoadMapForThisRoom(mapId);
        } else {
            // Rooms without a "map" property get a random map from 1 to 5, chosen locally by each
            // client.
            LoadMapForThisRoom(Random.Range(1,100)%5 + 1);
        }
    }

    public override void OnLeftRoom() {
        // A missing battle result marks the exit as an error, and that message is stored as the
        // disconnect reason.
        if(PlayerInfoManager.Instance.lastBattleResult == null) {
            RecentDisconnectReason = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.Battle_end_with_error");
        }

        Debug.Log("RealtimeNetworkManager.OnLeftRoom");
    }

    public override void OnPhotonMaxCccuReached() {
        RecentDisconnectReason = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.disconnect_ccu");
        Debug.LogWarning("RealtimeNetworkManager.OnPhotonMaxCccuReached");
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
        Debug.LogWarning("RealtimeNetworkManager.OnFailedToConnectToPhoton: " + cause);
    }

    public override void OnConnectionFail(DisconnectCause cause) {
        Debug.LogWarning("RealtimeNetworkManager.OnConnectionFail: " + cause);
    }

    public override void OnDisconnectedFromPhoton() {
        Debug.Log("RealtimeNetworkManager.OnDisconnectedFromPhoton");
        Debug.Log("ResentReliableCommands: " + PhotonNetwork.ResentReliableCommands);
        // Disconnects started anywhere above, whether from a failed join, the ping check or a
        // missing room, end here and return to Outgame.
        BackToOutgame();
    }
}
