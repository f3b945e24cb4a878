/*
 * Runs a shared match clock through waiting, ready, fighting and ending phases, kept in step
 * across clients through two Photon room properties: the phase start time and the phase mode. Only
 * the master client writes them, in SetTimer; every client, master included, reads them back in
 * OnPhotonCustomRoomPropertiesChanged, which is the only place in this class that changes
 * timerMode or startTime. Update turns the remaining seconds from CalcTimeToShow into per-second
 * checks and, when the count reaches zero, into the next phase, ending in a disconnect.
 * InitializeAfterMapLoad must run first to pick the fight length and start the waiting phase.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class TimeController : Photon.PunBehaviour {
	public enum TimerModeType {NONE, WAITING_OTHERS, READY_FOR_FIGHT, FIGHTING, ENDING, PAUSE};
	public TimerModeType timerMode;

	public const string startTimeKey = "start_time";
	public const string timerModeKey = "timer_mode";

	private double startTime;
	private int previousTimeToShow;
	[SerializeField] private int waitTime = 600;
	[SerializeField] private int readyTime = 30;
	[SerializeField] private int fightTime = 210;
	[SerializeField] private int endingTime = 10;

	/// <summary>
	/// A server time below 0.0001 counts as not yet synced: CalcTimeToShow then shows the full
	/// wait, and SetTimer retries a frame later.
	/// </summary>
	public bool IsPhotonTimeAvail {
		get { return PhotonNetwork.time >= 0.0001f; }
	}

	void Start() {

	}

	void Update() {
		// Phase changes fire only on the frame where the count drops to zero from a nonzero value.
		// A clock resting at zero, as in NONE or PAUSE where CalcTimeToShow returns 0, never
		// triggers CheckTimeOver again.
		int currentTimeToShow = CalcTimeToShow();

		if (currentTimeToShow == 0 && previousTimeToShow != 0) {
			CheckTimeOver();
		}
		else if (previousTimeToShow != currentTimeToShow) {
			// Any other change of the whole-second count runs the per-second checks, so they run
			// about once a second.
			LogicShouldRunForEvery1Secs(currentTimeToShow);
		}
		previousTimeToShow = currentTimeToShow;

		// Auto Close Room
		if (currentTimeToShow == 10000 && PhotonNetwork.inRoom && PhotonNetwork.room.IsOpen) {
			// Reached only when the count sits at the 10000 ceiling that CalcTimeToShow clamps to.
			PhotonNetwork.room.IsOpen = false;
		}
	}
	void OnDisable() {
		if (PlayerInfoManager.Instance == null) {
			return;
		}

		// This measures seconds since the current phase began, not since the match began; the
		// branches below replace it with 1000 in ENDING and 0 in NONE.
		PlayerInfoManager.Instance.lastBattleTime = (float)(PhotonNetwork.time - startTime);

		// Masterclient leave timeout or player leave room actively (Self or Teammate)
		if (timerMode == TimerModeType.ENDING) {
			PlayerInfoManager.Instance.lastBattleTime = 1000f;
		}
		else if (timerMode == TimerModeType.NONE) {
			PlayerInfoManager.Instance.lastBattleTime = 0.0f;
		}
	}
		
	void LogicShouldRunForEvery1Secs(int timeToUse) {
		if (timerMode == TimerModeType.WAITING_OTHERS) {
			// These compare against the literal 600, not waitTime. With the default waitTime of
			// 600, the master loosens the room filter 25 seconds into waiting and moves to
			// READY_FOR_FIGHT at 45 seconds.
			if (timeToUse == 600 - 25 && PhotonNetwork.isMasterClient && PhotonNetwork.inRoom) {
				RealtimeNetworkManager.Instance.LooseRoomFilter();
			}
			if (timeToUse == 600 - 45 && PhotonNetwork.isMasterClient && PhotonNetwork.inRoom) {
				SetTimer(TimerModeType.READY_FOR_FIGHT);
			}

		}
		else if (timerMode == TimerModeType.FIGHTING) {
			if (timeToUse == 30) {
				SoundManager.Instance.PlayBGMfor30();
				if (OptionManager.Instance.IsVibrationOn) {
					Handheld.Vibrate();
				}
			}
			// With fightTime 210 this holds from 180 seconds left onward, so the master closes the
			// room 30 seconds into the fight; the IsOpen check stops it from repeating.
			if (timeToUse <= fightTime - 30 && PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.room.IsOpen) {
				RealtimeNetworkManager.Instance.CloseRoom();
			}
		}
		else if (timerMode == TimerModeType.ENDING) {
			if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.room.IsOpen) {
				RealtimeNetworkManager.Instance.CloseRoom();
			}
		}
	}
	void CheckTimeOver() {
		// The count is checked again here because OnMasterClientSwitched also calls this method
		// outside Update. Only the master changes phase, since SetTimer returns early on other
		// clients, but every client that reaches the end of ENDING disconnects itself.
		if (PhotonNetwork.room != null && IsPhotonTimeAvail && CalcTimeToShow() == 0) {
			switch (timerMode) {
			case TimerModeType.WAITING_OTHERS:
				SetTimer(TimerModeType.ENDING);
				break;
			case TimerModeType.READY_FOR_FIGHT:
				SetTimer(TimerModeType.FIGHTING);
				break;
			case TimerModeType.FIGHTING:
				SetTimer(TimerModeType.ENDING);
				break;
			case TimerModeType.ENDING:
				if (!PhotonHandler.AppQuits && PhotonNetwork.connected) {
					PhotonNetwork.Disconnect();
				}
				break;
			}
		}
	}
	/// <summary>
	/// This only writes room properties, stamped with the current server time as the phase start.
	/// The new phase takes effect on each client when the change comes back through
	/// OnPhotonCustomRoomPropertiesChanged.
	/// </summary>
	void SetTimer(TimerModeType newTimerMode) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		// if time not synced between all clients then retry
		if (!IsPhotonTimeAvail) {
			StartCoroutine(SetTimerAfter1Tick(newTimerMode));
			return;
		}

		Debug.Log("TimeController.SetTimer: " + newTimerMode);
		PhotonHashtable roomProps = new PhotonHashtable();
		roomProps.Add(startTimeKey, PhotonNetwork.time);
		roomProps.Add(timerModeKey, newTimerMode);
		PhotonNetwork.room.SetCustomProperties(roomProps);
	}
	IEnumerator SetTimerAfter1Tick(TimerModeType newTimerMode) {
		// Yielding a plain value makes Unity resume the coroutine on the next frame, so SetTimer
		// retries once per frame until server time is available.
		yield return -1;
		SetTimer(newTimerMode);
	}
	void OnSetTimer(TimerModeType newTimerMode) {
		if (newTimerMode == TimerModeType.READY_FOR_FIGHT || newTimerMode == TimerModeType.ENDING) {
			if (OptionManager.Instance.IsVibrationOn) {
				Handheld.Vibrate();
			}
		}
	}

	// Getter of time
	public int CalcTimeToShow() { // range is always clamped >= 0 && <= 10000
		// Returns the remaining whole seconds. With fightTime 210, startTime 100.0 and server time
		// 125.7, the elapsed time truncates to 25 and 185 is shown. NONE and PAUSE match no case
		// and give 0.
		int currentTime = 0;
		switch (timerMode) {
		case TimerModeType.WAITING_OTHERS:
			if (PhotonNetwork.room != null && IsPhotonTimeAvail) {
				currentTime = Mathf.Clamp(waitTime - (int)(PhotonNetwork.time - startTime), 0, 10000);
			}
			else {
				currentTime = waitTime;
			}
			break;
		case TimerModeType.READY_FOR_FIGHT:
			currentTime = Mathf.Clamp(readyTime - (int)(PhotonNetwork.time - startTime), 0, 10000);
			break;
		case TimerModeType.FIGHTING:
			currentTime = Mathf.Clamp(fightTime - (int)(PhotonNetwork.time - startTime), 0, 10000);
			break;
		case TimerModeType.ENDING:
			currentTime = Mathf.Clamp(endingTime - (int)(PhotonNetwork.time - startTime), 0, 10000);
			break;
		}
		return currentTime;
	}

	public void InitializeAfterMapLoad() {
		if (ServerNetworkManager.Instance.inTutorial) {
			// In the tutorial the clock stays in NONE, so the count is 0 on every frame and Update
			// starts no phase.
			timerMode = TimerModeType.NONE;
			return;
		}

		InitTimeConfig ();

		if (timerMode == TimerModeType.NONE) {
			SetTimer(TimerModeType.WAITING_OTHERS);
		}
	}

	private void InitTimeConfig() {
		if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH) {
			fightTime = ServerNetworkManager.Instance.gameConstantConfig.round_time_team;
		} else if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.F4A_DEATHMATCH) {
			fightTime = ServerNetworkManager.Instance.gameConstantConfig.round_time_rumble;
		} else if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA) {
			fightTime = ServerNetworkManager.Instance.gameConstantConfig.round_time_cultivate;
		}
	}

	/// <summary>
	/// A new master that finds the clock still unset starts the wait, but only if no start time has
	/// been written yet. A client that becomes master mid-match reruns CheckTimeOver, so a phase
	/// end the old master missed still happens.
	/// </summary>
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		if (timerMode == TimerModeType.NONE) {// only when still loading
			if (!PhotonNetwork.room.CustomProperties.ContainsKey(startTimeKey)) { // only when no one start setTimer
				SetTimer(TimerModeType.WAITING_OTHERS);
			}
		} else if (newMasterClient == PhotonNetwork.player) {
			// masterClient disconnect
			CheckTimeOver();
		}
	}
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		// A second player cuts the wait short; SetTimer acts only on the master.
		if (timerMode == TimerModeType.WAITING_OTHERS && PhotonNetwork.room.PlayerCount >= 2) {
			SetTimer(TimerModeType.READY_FOR_FIGHT);
		}
	}
	public override void OnPhotonCustomRoomPropertiesChanged(PhotonHashtable propertiesThatChanged) {
		if (propertiesThatChanged.ContainsKey(startTimeKey)) {
			// The start time is applied before the mode, so CalcTimeToShow pairs the new mode with
			// its own start time.
			startTime = (double)propertiesThatChanged[startTimeKey];
		}
		if (propertiesThatChanged.ContainsKey(timerModeKey)) {
			timerMode = (TimerModeType)propertiesThatChanged[timerModeKey];
			OnSetTimer(timerMode);
		}
	}
	
	public void TutorialBattleEnd() {
		// The master closes the room first; then any client still connected disconnects, unless
		// the app is quitting.
		if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.room.IsOpen) {
			RealtimeNetworkManager.Instance.CloseRoom();
		}

		if (!PhotonHandler.AppQuits && PhotonNetwork.connected) {
			PhotonNetwork.Disconnect();
		}
	}
}
