using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The tutorial, run as the example runs it: a new player on a server with the tutorial on plays the tutorial battle
// (Photon offline, map 0), then the out-of-battle steps, on the scenes the host builds.
public class TutorialTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "tutorial-" + Guid.NewGuid().ToString("N"));

	public void Dispose() { Host.Stop(); }

	static ServerNetworkManager Server { get { return ServerNetworkManager.Instance; } }

	/// <summary>The tutorial step the stand-in server keeps for this player.</summary>
	int ServerStep()
	{
		JsonData players = JsonMapper.ToObject(File.ReadAllText(Path.Combine(data, "server", "players.json")))["players"];
		return (int)players[Server.AuthKey]["tutorial"];
	}

	static CharacterState[] Characters() { return UnityEngine.Object.FindObjectsOfType<CharacterState>(); }

	static Vector3 Stick(string name) { return GameObject.Find("HUD Canvas/Joystick " + name).transform.position; }

	static Vector3 Above(Component target) { return target.transform.position + new Vector3(0, 0.25f, 0); }

	void NewPlayerInTheTutorialBattle()
	{
		Host.Start(RuntimePlatform.Android, null, data);
		Host.Step("input UIPopupNickname.textField Ann");
		Host.Step("UIPopupNickname.OnChangeButton");
	}

	[Fact]
	public void TutorialBattleLeadsFromTheSpringboardThroughTwoWavesBackToOutgame()
	{
		NewPlayerInTheTutorialBattle();
		TutorialBattleHelper map = UnityEngine.Object.FindObjectOfType<TutorialBattleHelper>();
		CharacterState player = Characters().Single();
		string screen = Host.Screen();
		Assert.Contains("Text Welcome: Welcome to the training ground! Tap OK to begin.", screen);
		Assert.Contains("Text Tips: Drag the left stick to move. Head for the arrow!", screen);
		Assert.DoesNotContain("Text Weapon", screen);
		Assert.Equal(60, player.GetComponent<CharacterHealth>().MaxHP);
		Assert.Equal(0.5f, player.GetComponent<CharacterHealth>().LeftHP);
		Assert.Equal(Above(map.springboardOrigin), map.arrowGuide.position);
		Assert.False(map.springboardHide.gameObject.activeSelf);
		Assert.Equal(Stick("Left") + new Vector3(20, 0, 0), GameObject.Find("Tutorial Canvas/Hand Guide Symbol").transform.position);

		// Step 0 -> 1: the springboard throws the player into the medical kit's field.
		Host.Step("TutorialBattleController.CloseWelcome");
		Assert.DoesNotContain("Text Welcome", Host.Screen());
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Assert.Equal(1, Server.LocalTutorialStep);
		Assert.Contains("Text Tips: You are hurt. Pick up the medical kit to heal.", Host.Screen());
		Assert.Equal(Above(map.medicalSpawnPoint), map.arrowGuide.position);

		// The kit heals and calls the first wave; the aiming stick and the weapon show.
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Assert.Equal(1f, player.GetComponent<CharacterHealth>().LeftHP);
		screen = Host.Screen();
		Assert.Contains("Text Tips: Enemies are coming! Drag the right stick to aim and shoot.", screen);
		Assert.Contains("Text Weapon: Standard Gun ∞/∞", screen);
		Assert.False(map.arrowGuide.gameObject.activeSelf);
		Assert.Equal(Stick("Right") + new Vector3(20, 0, 0), GameObject.Find("Tutorial Canvas/Hand Guide Symbol").transform.position);
		Assert.Equal(2, Characters().Count(c => c.characterID != 0 && c.CurrentState == CharacterStateType.ALIVE));
		Assert.All(Characters().Where(c => c.characterID != 0), c => Assert.Equal(0.5f, c.GetComponent<UnityEngine.AI.NavMeshAgent>().speed));

		// The wave beaten (its shots never hurt: only the player deals damage in the tutorial), the hidden springboard
		// opens; it throws the player to the robot box (step 2).
		Host.Step("button Fire down");
		Host.Step("wait 6");
		Host.Step("button Fire up");
		Assert.All(Characters().Where(c => c.characterID != 0), c => Assert.Equal(CharacterStateType.DEAD, c.CurrentState));
		Assert.Equal(1f, player.GetComponent<CharacterHealth>().LeftHP);
		Assert.Contains("Text Tips: Well done! Step on the springboard to jump up.", Host.Screen());
		Assert.True(map.springboardHide.gameObject.activeSelf && map.arrowGuide.gameObject.activeSelf);
		Assert.Equal(Above(map.springboardHide), map.arrowGuide.position);
		Assert.Null(GameObject.Find("Tutorial Canvas/Hand Guide Symbol"));
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Assert.Equal(2, Server.LocalTutorialStep);
		Assert.Contains("Text Tips: Pick up the box to get a new weapon.", Host.Screen());
		Assert.Equal(Above(map.robotSpawnPoint), map.arrowGuide.position);

		// The robot box gives the mech (kept past its time in the tutorial) and calls the second wave (the two bots
		// again and a new one).
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Assert.Equal(CharacterStateType.ON_MECH, player.CurrentState);
		Assert.Contains("Text Tips: You got a mech! Wipe out every enemy!", Host.Screen());
		Assert.True(map.springboardHide == null);
		Assert.False(map.arrowGuide.gameObject.activeSelf);
		Assert.Equal(3, Characters().Count(c => c.characterID != 0 && c.CurrentState == CharacterStateType.ALIVE));
		Host.Step("wait 16");
		Assert.Equal(CharacterStateType.ON_MECH, player.CurrentState);

		// The last bot down ends the battle at step 3; back in Outgame the step goes to the server and the box alert shows.
		Host.Step("button Fire down");
		Host.Step("wait 6");
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
		Assert.Equal(3, Server.LocalTutorialStep);
		Assert.Equal(3, ServerStep());
		Assert.Contains("ALERT: Great job! You earned a box. Let's open it.", Host.Screen());
	}

	[Fact]
	public void AWaveWithMorePointsThanTheRoomHoldsEndsWhenTheEnemiesSpawnedFall()
	{
		Host.Start(RuntimePlatform.Android, null, data);
		Action build = Engine.sceneBuilders["Map_00"];
		Engine.sceneBuilders["Map_00"] = () =>
		{
			build();
			TutorialBattleHelper helper = UnityEngine.Object.FindObjectOfType<TutorialBattleHelper>();
			for (int i = 0; i < 5; i++)
			{
				SpawnPoint point = new GameObject("Extra Point " + i).AddComponent<SpawnPoint>();
				point.transform.position = new Vector3(i * 3 - 6, 0, 12);
				helper.enemySpawnPointWave1.Add(point);
			}
		};
		Host.Step("input UIPopupNickname.textField Ann");
		Host.Step("UIPopupNickname.OnChangeButton");
		Host.Step("TutorialBattleController.CloseWelcome");
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");

		// Seven points, but the room holds the player and five enemies: the wave ends when those five fall.
		CharacterState[] enemies = Characters().Where(c => c.characterID != 0).ToArray();
		Assert.Equal(5, enemies.Length);
		foreach (CharacterState enemy in enemies)
			enemy.GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 100, AttackMethod.DEFAULT, Vector3.zero);
		Host.Wait(3);
		Assert.Contains("Text Tips: Well done! Step on the springboard to jump up.", Host.Screen());
	}

	[Fact]
	public void OutOfBattleStepsOpenTheTutorialBoxSelectItsHeroAndEndOnTheMainScreen()
	{
		NewPlayerInTheTutorialBattle();
		// The server is ahead of the phone (step 3): the next start takes its step and skips the battle.
		WebRequestManager.Instance.ReportTutorialStep(3, null, null);
		Host.Step("wait 1");
		Host.Start(RuntimePlatform.Android, null, data);
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
		Assert.Contains("ALERT: Great job! You earned a box. Let's open it.", Host.Screen());

		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Equal(4, Server.LocalTutorialStep);
		Assert.Contains("Mask: [highlight Arrow inventory]", Host.Screen());
		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		Assert.Equal(5, Server.LocalTutorialStep);
		string screen = Host.Screen();
		Assert.Contains("[UIPopupInventory]\n    Text Box Count: Boxes: 1", screen.Replace("\r", ""));
		Assert.Contains("Mask: [highlight Arrow openBox]", screen);
		Host.Step("UIPopupInventory.OnBoxOpenButton");
		Assert.Equal(6, Server.LocalTutorialStep);

		// A player who quits with the box open finds it open again, and the server gets the phone's step.
		Host.Start(RuntimePlatform.Android, null, data);
		screen = Host.Screen();
		Assert.Contains("[UIPopupBoxOpen]\n    Text Name: Cop", screen.Replace("\r", ""));
		Assert.Contains("Mask: [highlight Arrow useHero]", screen);
		Assert.Equal(6, ServerStep());
		Assert.Equal(1, Server.Box);

		Host.Step("UIPopupBoxOpen.OnClickBtnOK");
		Assert.Equal(7, Server.LocalTutorialStep);
		Assert.Equal(7, ServerStep());
		Assert.False(Server.inTutorial);
		Assert.Equal("hero_304_cop", Server.SelectedHero.heroID);
		screen = Host.Screen();
		Assert.Contains("Text Name: Cop", screen);
		Assert.DoesNotContain("Mask:", screen);
		Assert.DoesNotContain("[UIPopupInventory]", screen);
		Assert.Contains("[UIPopupNotice]", screen);
		Assert.NotNull(GameObject.Find("Main Canvas/Button Login Reward"));
		Assert.Equal(6, RealtimeNetworkManager.selectMap);
	}

	[Fact]
	public void LoginRewardClosedFirstLeadsToTheHeroSkinArrowUntilTheFirstForwardSwipe()
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("input UIPopupNickname.textField Bob");
		Host.Step("UIPopupNickname.OnChangeButton");
		Host.Step("UIPopupLoginReward.OpenWithValues");
		Host.Step("UIPopupLoginReward.Close");
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialLoginReward", 0));
		Assert.Contains("Mask: [highlight Arrow inventory]", Host.Screen());

		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		Assert.Contains("Mask: [highlight Arrow heroSkinArrow]", Host.Screen());
		Host.Step("ListItemHero.OnClickLeftArrow");
		Assert.Equal(0, PlayerPrefs.GetInt("TutorialHeroSkin", 0));
		Host.Step("ListItemHero.OnClickRightArrow");
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialHeroSkin", 0));
		Assert.Contains("Text Name: Soldier (Arctic)", Host.Screen());
		Assert.DoesNotContain("Mask:", Host.Screen());

		// Both flags are kept: neither the login reward nor the inventory brings the arrow back.
		Host.Step("UIPopupInventory.Close");
		Host.Step("UIPopupLoginReward.OpenWithValues");
		Host.Step("UIPopupLoginReward.Close");
		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		Assert.DoesNotContain("Mask:", Host.Screen());
	}

	[Fact]
	public void PlayerWhoQuitsTheBattleResumesAtTheStepKeptOnThePhone()
	{
		NewPlayerInTheTutorialBattle();
		Host.Step("joystick Left 0 1");
		Assert.Equal(1, Server.LocalTutorialStep);
		Assert.Equal(0, ServerStep());

		Host.Start(RuntimePlatform.Android, null, data);
		Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
		Assert.Equal(1, ServerStep());
		TutorialBattleHelper map = UnityEngine.Object.FindObjectOfType<TutorialBattleHelper>();
		CharacterState player = Characters().Single();
		Assert.True(Vector3.Distance(map.playerSpawnPoint1.transform.position, player.transform.position) < 0.1f);
		Assert.Equal(0.5f, player.GetComponent<CharacterHealth>().LeftHP);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<MedicalKit>());
		Assert.Equal(Above(map.medicalSpawnPoint), map.arrowGuide.position);
		Assert.Contains("Text Tips: You are hurt. Pick up the medical kit to heal.", Host.Screen());
	}
}
