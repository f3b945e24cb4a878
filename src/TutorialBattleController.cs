/*
 * Scripts the tutorial battle around a saved tutorial step of 0, 1 or 2. InitializeAfterMapLoad
 * reads spawn points and markers from the scene's TutorialBattleHelper, spawns the local player at
 * the point keyed by that step, hides the UI parts and enters the step. Each step sets the tip
 * text, moves the arrow and hand guides and may place a pickup. The public Trigger methods then
 * save and enter the next step or start an enemy wave. Wave enemies live in enemyPool and are
 * reused by index across waves; KilledAI counts them down, and clearing the last wave saves step 3
 * and ends the match through TimeController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class TutorialBattleController : MonoBehaviour {

	/// <summary>
	/// A spawn point with a counter that each spawn or respawn at the point increments.
	/// </summary>
	private class PositionAndUsage {
		public Transform characterPosition;
		public int usedTime;
	}

	private TutorialBattleHelper helper;

	private GameObject player;
	/// <summary>
	/// A random offset from 0 to 99, fixed for the battle, that chooses which hero IDs the AI
	/// characters use.
	/// </summary>
	private int aiCharacterSeed;

	private Transform medicalSpawnPoint;
	private Transform springboardOrigin, springboardHide;
	private Transform robotSpawnPoint;
	private Transform arrowGuide;

	private Dictionary<int, PositionAndUsage> playerSpawnPoints;
	private List<PositionAndUsage> enemySpawnPointWave1, enemySpawnPointWave2;
	private List<GameObject> enemyPool;
	/// <summary>
	/// The number of wave enemies still alive; KilledAI counts it down and acts when it reaches
	/// zero.
	/// </summary>
	private int waveAIAmount;

	[SerializeField]
	private string characterPrefabName = "Character";

	[SerializeField]
	private List<string> aiCharacterHeroIDs = new List<string>();

	[SerializeField]
	private string medicalKitPrefabName = "Medical Kit";

	[SerializeField]
	private string randomItemBoxPrefabName = "Random Item Cube";

	[SerializeField]
	private List<string> itemTypesForRandomItemBox = new List<string>();

	[SerializeField]
	private Transform[] hideParts;

	[SerializeField]
	private Transform[] controlParts;

	[SerializeField]
	private Canvas tutorialCanvas;

	[SerializeField]
	private Transform welcome;

	[SerializeField]
	private Text tips;

	[SerializeField]
	private Transform handGuideSymbol;

	[SerializeField]
	private Transform leftJoytick;

	[SerializeField]
	private Transform rightJoystick;

	public void InitializeAfterMapLoad() {
		helper = FindObjectOfType<TutorialBattleHelper> ();
		// Without the helper, the method stops before creating any collections or spawning the
		// player.
		if (helper == null) {
			Debug.LogError("Missing Tutorial Helper.");
			return;
		}

		playerSpawnPoints = new Dictionary<int, PositionAndUsage> ();
		enemyPool = new List<GameObject> ();
		enemySpawnPointWave1 = new List<PositionAndUsage> ();
		enemySpawnPointWave2 = new List<PositionAndUsage> ();

		// Keys 0 to 2 match the tutorial steps, because SpawnPlayer looks up its point by
		// LocalTutorialStep.
		GeneratePlayerSpawnPoint (0, helper.playerSpawnPoint0);
		GeneratePlayerSpawnPoint (1, helper.playerSpawnPoint1);
		GeneratePlayerSpawnPoint (2, helper.playerSpawnPoint2);

		foreach (var item in helper.enemySpawnPointWave1) {
			PositionAndUsage pu = new PositionAndUsage ();
			pu.characterPosition = item.transform;
			pu.usedTime = 0;
			enemySpawnPointWave1.Add (pu);
		}
		foreach (var item in helper.enemySpawnPointWave2) {
			PositionAndUsage pu = new PositionAndUsage ();
			pu.characterPosition = item.transform;
			pu.usedTime = 0;
			enemySpawnPointWave2.Add (pu);
		}

		medicalSpawnPoint = helper.medicalSpawnPoint.transform;
		robotSpawnPoint = helper.robotSpawnPoint.transform;

		springboardHide = helper.springboardHide.transform;
		// This springboard stays hidden until the step 1 wave is cleared in KilledAI.
		springboardHide.gameObject.SetActive(false);
		springboardOrigin = helper.springboardOrigin.transform;

		arrowGuide = helper.arrowGuide;
			
		aiCharacterSeed = UnityEngine.Random.Range (0, 100);

		if (playerSpawnPoints != null && playerSpawnPoints.Count > 0) {
			SpawnPlayer ();
		}

		// All parts start hidden; TriggerMedicalBox and step 2 turn the control parts back on.
		for (int i = 0; i < hideParts.Length; i++) {
			hideParts[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < controlParts.Length; i++) {
			controlParts[i].gameObject.SetActive(false);
		}
		tutorialCanvas.enabled = true;

		EnterTutorialStep(ServerNetworkManager.Instance.LocalTutorialStep);
	}
	private void SpawnPlayer() {
		// LocalTutorialStep must be 0, 1 or 2 here, the only keys added; any other value makes the
		// lookup throw.
		PositionAndUsage pu = playerSpawnPoints [ServerNetworkManager.Instance.LocalTutorialStep];
		pu.usedTime++;
		Vector3 pos = pu.characterPosition.position;
		// The last instantiation datum, 0, is the character id. ResetCharacter treats id 0 as the
		// local player, and AI characters get ids from 1 up.
		player = PhotonNetwork.Instantiate (characterPrefabName, pos, Quaternion.identity, 0, new object[] { 
			PlayerInfoManager.Instance.GetPhotonCharacterSkin (),
			PlayerInfoManager.Instance.GetPhotonCharacterStat (),
			0
		});

		// Zeroes the kill, death, assist and score entries stored on the local player under
		// character id 0.
		ScoreExtensions.SetKillCount(PhotonNetwork.player, 0, 0);
		ScoreExtensions.SetDieCount(PhotonNetwork.player, 0, 0);
		ScoreExtensions.SetAssistCount(PhotonNetwork.player, 0, 0);
		ScoreExtensions.SetScore(PhotonNetwork.player, 0, 0);

		ResetCharacter (player.transform, pos);
	}
	private void ResetCharacter(Transform characterTransform, Vector3 spawnPosition) {
		characterTransform.GetComponent<CharacterHealth> ().Reset ();
		characterTransform.GetComponent<CharacterMovement> ().Reset (spawnPosition);
		// Only the player's character, id 0, gets the camera and audio listener. AI characters
		// instead move at 0.5 in step 1 and at 7.0 otherwise.
		if (characterTransform.GetComponent<CharacterState> ().characterID == 0) {
			FindObjectOfType<FollowTargetForCamera>().target = characterTransform;
		}
		if (characterTransform.GetComponent<CharacterState> ().characterID == 0) {
			FindObjectOfType<FollowTargetForAudioListener>().target = characterTransform;
		}

		if (characterTransform.GetComponent<CharacterState> ().characterID != 0) {
			float aiMoveSpeed = ServerNetworkManager.Instance.LocalTutorialStep == 1 ? 0.5f : 7.0f;
			characterTransform.GetComponent<CharacterMovement> ().SetAIMoveSpeed (aiMoveSpeed);
		}
	}

	void Update () {
		if (!ServerNetworkManager.Instance.inTutorial) {
			return;
		}

		// Keys 1 and 2 start the waves directly while in the tutorial, without going through the
		// triggers.
		if (Input.GetKeyUp (KeyCode.Alpha1)) {
			SpawnWave (enemySpawnPointWave1);
		}
		if (Input.GetKeyUp (KeyCode.Alpha2)) {
			SpawnWave (enemySpawnPointWave2);
		}
	}


	private void SpawnWave(List<PositionAndUsage> _spawnPoints) {
		// Counts only the enemies spawned: points past the player limit are skipped below.
		waveAIAmount = Mathf.Min (_spawnPoints.Count, RealtimeNetworkManager.NumberOfPlayers - 1);

		// Every pooled enemy is set to DEAD before the new wave, then reused below by index.
		if (enemyPool != null && enemyPool.Count > 0) {
			enemyPool.ForEach (e => {
				e.GetComponent<CharacterState> ().ChangeState (CharacterStateType.DEAD);
			});
		}

		// With NumberOfPlayers 6, at most 5 enemies exist. A wave of 3 points with 2 pooled
		// enemies respawns enemies 0 and 1 at points 0 and 1 and spawns a new AI with id 3 at
		// point 2. Points at index 5 or higher are logged and skipped.
		for (int i = 0; i < _spawnPoints.Count; i++) {
			if (i < RealtimeNetworkManager.NumberOfPlayers - 1) {
				if (i < enemyPool.Count) {
					enemyPool[i].GetComponent<CharacterState> ().ChangeState (CharacterStateType.RESPAWNING);
					RespawnCharacter (enemyPool[i].transform, _spawnPoints[i]);
				} else {
					SpawnAI (i + 1, _spawnPoints[i]);
				}
			} else {
				Debug.LogError ("exceeds the maximum limit of 6 characters");
			}
		}
	}
	private void SpawnAI(int id, PositionAndUsage _spawnPoint) {
		_spawnPoint.usedTime++;

		Vector3 pos = _spawnPoint.characterPosition.position;

		// With seed 42, id 1 and four hero IDs this picks index 43 % 4 = 3; aiCharacterHeroIDs
		// must not be empty.
		int index = (aiCharacterSeed + id) % aiCharacterHeroIDs.Count;
		Dictionary<string, string> skin = new Dictionary<string, string>();
		skin.Add("skinName", aiCharacterHeroIDs[index]);

		// The AI gets an empty stat dictionary and its own id as its character id.
		var enemy = PhotonNetwork.Instantiate(characterPrefabName, pos, Quaternion.identity, 0, new object[] { 
			skin,
			new Dictionary<string, int>(),
			id
		});
		enemyPool.Add (enemy);

		// Scores are stored on the local player under the AI's id, just as the player's own scores
		// use id 0.
		ScoreExtensions.SetKillCount(PhotonNetwork.player, id, 0);
		ScoreExtensions.SetDieCount(PhotonNetwork.player, id, 0);
		ScoreExtensions.SetAssistCount(PhotonNetwork.player, id, 0);
		ScoreExtensions.SetScore(PhotonNetwork.player, id, 0);

		ResetCharacter (enemy.transform, pos);
	}
	private void RespawnCharacter(Transform characterTransform, PositionAndUsage _spawnPoint) {
		_spawnPoint.usedTime++;
		Vector3 pos = _spawnPoint.characterPosition.position;
		ResetCharacter (characterTransform, pos);
	}

	private void SpawnMedicalKit() {
		// Only the master sets the item's room property and then creates the scene object.
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		string itemName = "medical_kit_0";
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { itemName, -1.0 } });
		PhotonNetwork.InstantiateSceneObject(
			medicalKitPrefabName,
			medicalSpawnPoint.position,
			Quaternion.Euler(0, 0, 0),
			0,
			new object[] { 0 }
		);
	}
	private void SpawnRobot() {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		string itemName = "random_box_0";
		string itemType = "Mech_Normal"; // Fix as universal
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { itemName, -1.0 } });
		PhotonNetwork.InstantiateSceneObject(
			randomItemBoxPrefabName,
			robotSpawnPoint.position,
			Quaternion.Euler(0, 0, 0),
			0,
			new object[] { 0, itemType }
		);
	}

	public void TriggerSpringBoard() {
		// Moves from step 0 to 1 and from 1 to 2, saving each new step before entering it; other
		// steps ignore the springboard.
		if (ServerNetworkManager.Instance.LocalTutorialStep == 0) {
			ServerNetworkManager.Instance.SaveLocalTutorialStep (1);
			EnterTutorialStep (1);
		} else if (ServerNetworkManager.Instance.LocalTutorialStep == 1) {
			ServerNetworkManager.Instance.SaveLocalTutorialStep (2);
			EnterTutorialStep (2);
		}
	}
	public void TriggerMedicalBox() {
		// Only in step 1: starts the first wave, shows the controls and moves the hand guide to
		// the right joystick.
		if (ServerNetworkManager.Instance.LocalTutorialStep == 1) {
			tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_4_shootguide");
			arrowGuide.gameObject.SetActive (false);

			SpawnWave (enemySpawnPointWave1);

			for (int i = 0; i < controlParts.Length; i++) {
				controlParts [i].gameObject.SetActive (true);
			}
			SetHandGuideSymbol (false);
		}
	}
	public void TriggerRobotBox() {
		// There is no step check, so any call destroys the hidden springboard and starts the
		// second wave.
		tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_7_musouguide");
		arrowGuide.gameObject.SetActive (false);
		UnityEngine.Object.Destroy (springboardHide.gameObject);

		SpawnWave (enemySpawnPointWave2);
	}

	public void KilledAI() {
		// Each kill counts down the wave size set in SpawnWave; the branches below run only when
		// it reaches exactly zero.
		waveAIAmount--;
		if (waveAIAmount == 0) {
			// Clearing the step 1 wave reveals the hidden springboard and points the arrow at it.
			if (ServerNetworkManager.Instance.LocalTutorialStep == 1) {
				tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_5_jumpguide");
				arrowGuide.gameObject.SetActive (true);
				springboardHide.gameObject.SetActive (true);
				SetArrowGuidePosition (springboardHide.position);
				if (handGuideSymbol.gameObject.activeSelf) {
					handGuideSymbol.gameObject.SetActive (false);
				}
			} else {
				// Clearing a wave in any other step saves step 3, destroys the pooled enemies and
				// ends the match, which closes the room and disconnects.
				ServerNetworkManager.Instance.SaveLocalTutorialStep (3);

				if (enemyPool != null && enemyPool.Count > 0) {
					enemyPool.ForEach (e => {
						UnityEngine.Object.Destroy(e);
					});
					enemyPool.Clear();
				}

				UnityEngine.Object.FindObjectOfType<TimeController>().TutorialBattleEnd();
			}

		}
	}

	private void EnterTutorialStep(int _step) {
		if (_step == 0) {
			tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_2_moveguide");
			// Steps 0 and 1 need the player already spawned, since SetPlayerHp reads its health.
			SetPlayerHp ();
			SetArrowGuidePosition (springboardOrigin.transform.position);

			SetHandGuideSymbol (true);
		} else if (_step == 1) {
			tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_3_healguide");
			SetPlayerHp ();
			SetArrowGuidePosition (medicalSpawnPoint.position);

			SetHandGuideSymbol (true);

			// Step 1 places the medical kit and step 2 the robot box, each only on the master.
			SpawnMedicalKit ();
		} else if (_step == 2) {
			tips.text = LanguageManager.Instance.GetTextValue ("UI.Message.rookie_6_weaponguide");
			SetArrowGuidePosition (robotSpawnPoint.position);

			SpawnRobot ();

			for (int i = 0; i < controlParts.Length; i++) {
				controlParts [i].gameObject.SetActive (true);
			}
		}
	}
	private void SetArrowGuidePosition(Vector3 _targetPos) {
		// The arrow sits 0.25 above the target point; Vector3 is a struct, so the caller's
		// position is unchanged.
		_targetPos.y += 0.25f;
		arrowGuide.position = _targetPos;
	}
	private void SetHandGuideSymbol(bool _isLeft) {
		// True places the guide at the left joystick and false at the right, offset by 20 along x.
		if (!handGuideSymbol.gameObject.activeSelf) {
			handGuideSymbol.gameObject.SetActive (true);
		}
		Vector3 pos = _isLeft ? leftJoytick.position : rightJoystick.position;
		pos.x += 20;
		handGuideSymbol.position = pos;
	}
	private void SetPlayerHp() {
		// Sets the player's health to half of its maximum.
		player.GetComponent<CharacterHealth> ().ApplySpecificHP(player.GetComponent<CharacterHealth>().MaxHP / 2);
	}

	// Spawn Points
	private void GeneratePlayerSpawnPoint(int _index, SpawnPoint _spawnPoint) {
		PositionAndUsage pu = new PositionAndUsage ();
		pu.characterPosition = _spawnPoint.transform;
		pu.usedTime = 0;
		// Dictionary.Add throws if the same index is added twice.
		playerSpawnPoints.Add (_index, pu);
	}

	public void CloseWelcome() {
		welcome.gameObject.SetActive (false);
	}
}
