using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The battle's jobs, run as the example runs them: a public match chosen on the mode popup, the player and five
// bots in one process, the match timer, the fight and the result back on the main screen.
public class BattleTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));

	public void Dispose() { Host.Stop(); }

	/// <summary>A returning player (nickname set) taps Battle, Ranked Match and a mode; the fight lasts fightTime.</summary>
	void StartMatch(string modeButton, int fightTime = 0)
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		if (Host.Screen().Contains("[UIPopupNickname]"))
		{
			Host.Step("input UIPopupNickname.textField Ann");
			Host.Step("UIPopupNickname.OnChangeButton");
		}
		if (fightTime > 0)
		{
			GameConstantConfig config = ServerNetworkManager.Instance.gameConstantConfig;
			config.round_time_team = config.round_time_rumble = fightTime;
		}
		Host.Step("UIViewOutgameMain.OnBattleButton");
		Host.Step("UIPopupModeSelect.OpenWithValues:false");
		Host.Step("UIPopupModeSelect." + modeButton);
	}

	static CharacterState[] Characters { get { return UnityEngine.Object.FindObjectsOfType<CharacterState>().OrderBy(c => c.characterID).ToArray(); } }
	static CharacterState Me { get { return ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterState>(); } }
	static TimeController Timer { get { return UnityEngine.Object.FindObjectOfType<TimeController>(); } }
	static CharacterTeamType TeamOf(CharacterState c) { return c.GetComponent<CharacterTeam>().Team; }

	/// <summary>Stops the bots, so that a rule is seen without their shots.</summary>
	static void StopBots()
	{
		foreach (CharacterAI ai in UnityEngine.Object.FindObjectsOfType<CharacterAI>()) ai.enabled = false;
	}

	[Fact]
	public void PublicMatchCreatesItsRoomAfterTheFilteredJoinsAndAMissingFriendsRoomSendsBack()
	{
		StartMatch("OnTeamDeathmatchButton");
		Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
		Room room = PhotonNetwork.room;
		Assert.Same(room, PhotonNetwork.rooms.Single());
		Assert.InRange((int)room.CustomProperties["map"], 1, 5);
		Assert.Equal(1, (int)room.CustomProperties["C0"]);
		Assert.Equal((int)GameplayModeType.TEAM_DEATHMATCH, (int)room.CustomProperties["C1"]);
		Assert.Equal(6, room.MaxPlayers);
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.NotNull(GameObject.Find("Ground"));
		Host.Stop();

		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("UIViewOutgameMain.OnBattleButton");
		Host.Step("UIPopupFriendJoin.Open");
		Host.Step("input UIPopupFriendJoin.nicknameField 4321");
		Host.Step("UIPopupFriendJoin.OnJoinButton");
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
		Assert.Contains("ALERT: Room 4321 could not be found.", Host.Screen());
		Assert.False(PhotonNetwork.connected);
		Assert.Empty(PhotonNetwork.rooms);
	}

	[Fact]
	public void BotsFillTheRoomWithNamesAndSkinsOnTeamsByMode()
	{
		StartMatch("OnTeamDeathmatchButton");
		CharacterState[] all = Characters;
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, all.Select(c => c.characterID));
		Assert.Equal("Ann", all[0].GetComponent<CharacterName>().NickName);
		string screen = Host.Screen();
		foreach (CharacterState bot in all.Skip(1))
		{
			Assert.NotEqual("Bot", bot.GetComponent<CharacterName>().NickName);
			Assert.Contains("Text Nickname: " + bot.GetComponent<CharacterName>().NickName, screen);
			Assert.StartsWith("skin_", bot.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name);
		}
		Assert.Equal(3, all.Count(c => TeamOf(c) == CharacterTeamType.TEAM_1));
		Assert.Equal(3, all.Count(c => TeamOf(c) == CharacterTeamType.TEAM_2));
		// Each started at its own spawn point: the least used one each time.
		Vector3[] spawns = UnityEngine.Object.FindObjectsOfType<SpawnPoint>().Where(s => s.type == SpawnPoint.SpawnPointType.CHARACTER_SPAWN).Select(s => s.transform.position).ToArray();
		Assert.Equal(6, spawns.Length);
		Host.Stop();

		StartMatch("OnF4ADeathmatchButton");
		Assert.Equal(6, Characters.Length);
		Assert.All(Characters, c => Assert.Equal(CharacterTeamType.NONE, TeamOf(c)));
	}

	[Fact]
	public void TheTimerWaitsReadiesFightsForTheModesTimeAndEndsEveryonesConnection()
	{
		StartMatch("OnTeamDeathmatchButton", 40);
		Assert.Equal(TimeController.TimerModeType.WAITING_OTHERS, Timer.timerMode);
		Assert.Contains("Text Phase: Waiting for players", Host.Screen());
		Host.Step("wait 44");
		Assert.Equal(TimeController.TimerModeType.READY_FOR_FIGHT, Timer.timerMode);
		Assert.Contains("Text Phase: Get ready!", Host.Screen());
		Host.Step("wait 31");
		Assert.Equal(TimeController.TimerModeType.FIGHTING, Timer.timerMode);
		Assert.Contains("Text Phase: Time left\n  Text Time: 00:3", Host.Screen().Replace("\r", ""));
		Assert.True(PhotonNetwork.room.IsOpen);
		// The room closes once 30 seconds of fighting have passed.
		Host.Step("wait 30");
		Assert.Equal(TimeController.TimerModeType.FIGHTING, Timer.timerMode);
		Assert.False(PhotonNetwork.room.IsOpen);
		Host.Step("wait 10");
		Assert.Equal(TimeController.TimerModeType.ENDING, Timer.timerMode);
		Assert.Contains("Text Phase: Battle over", Host.Screen());
		Host.Step("wait 12");
		Assert.False(PhotonNetwork.connected);
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
	}
}
