using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Helpers;

// The battle's jobs, run as the example runs them: a public match chosen on the mode popup, the player and five
// bots in one process, the match timer, the fight and the result back on the main screen.
public class BattleTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));

	public void Dispose() { Host.Stop(); }

	static CharacterState[] Characters { get { return UnityEngine.Object.FindObjectsOfType<CharacterState>().OrderBy(c => c.characterID).ToArray(); } }
	static CharacterState Me { get { return ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterState>(); } }
	static TimeController Timer { get { return UnityEngine.Object.FindObjectOfType<TimeController>(); } }
	static CharacterTeamType TeamOf(CharacterState c) { return c.GetComponent<CharacterTeam>().Team; }

	[Fact]
	public void PublicMatchCreatesItsRoomAfterTheFilteredJoinsAndAMissingFriendsRoomSendsBack()
	{
		StartMatch(data, "OnTeamDeathmatchButton");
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

		// A match with friends uses a room name from the server; the HUD shows it.
		Host.Step("UIPopupAlert.OnAcceptButton");
		Host.Step("UIPopupModeSelect.OpenWithValues:true");
		Host.Step("UIPopupModeSelect.OnF4ADeathmatchButton");
		string name = RealtimeNetworkManager.Instance.CurrentRoomName;
		Assert.Matches("^[0-9]{6}$", name);
		Assert.Contains("Text Game ID: Game ID: " + name, Host.Screen());
	}

	[Fact]
	public void BotsFillTheRoomWithNamesAndSkinsOnTeamsByMode()
	{
		StartMatch(data, "OnTeamDeathmatchButton");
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
		// The player, who has not moved, stands on a character spawn point.
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpawnPoint>(), p => p.type == SpawnPoint.SpawnPointType.CHARACTER_SPAWN
			&& Vector3.Distance(p.transform.position, all[0].transform.position) < 0.1f);
		Host.Stop();

		StartMatch(data, "OnF4ADeathmatchButton");
		Assert.Equal(6, Characters.Length);
		Assert.All(Characters, c => Assert.Equal(CharacterTeamType.NONE, TeamOf(c)));
	}

	[Fact]
	public void TheTimerWaitsReadiesFightsForTheModesTimeAndEndsEveryonesConnection()
	{
		StartMatch(data, "OnTeamDeathmatchButton", 40);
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
		ScoreBoardController board = UnityEngine.Object.FindObjectOfType<ScoreBoardController>();
		string banner = board.DoesMyTeamWin ? "Win" : board.DoesMyTeamLose ? "Lose" : "Draw";
		string screen = Host.Screen().Replace("\r", "");
		Assert.Contains("Text Phase: Battle over", screen);
		Assert.Contains("== Win Lose Canvas ==\n  Banner " + banner + ": " + banner + "\n", screen);
		Host.Step("wait 12");
		Assert.False(PhotonNetwork.connected);
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheResultsAreKeptWhenThePlayerHasNoCharacterAtTheEnd()
	{
		StartMatch(data, "OnTeamDeathmatchButton", 30);
		Host.Step("wait 80");
		Assert.Equal(TimeController.TimerModeType.FIGHTING, Timer.timerMode);
		PhotonNetwork.player.TagObject = null;
		Host.Step("wait 30");
		Assert.Equal(TimeController.TimerModeType.ENDING, Timer.timerMode);
		Assert.Equal(6, PlayerInfoManager.Instance.lastBattleResult.Count(r => !r.isMine));
	}

	[Fact]
	public void ThePlayerMovesAndFiresBotsFightAndTheHUDCountsIt()
	{
		StartMatch(data, "OnTeamDeathmatchButton", 60);
		StopBots();
		Host.Step("wait 74");
		Assert.Equal(TimeController.TimerModeType.FIGHTING, Timer.timerMode);
		CharacterState me = Me;
		// From the map's centre, so that three seconds of walking stay on the ground.
		me.transform.position = new Vector3(0, me.transform.position.y, 0);
		Vector3 start = me.transform.position;
		Host.Step("joystick Left 0 1");
		Host.Step("joystick Left 0 0");
		Assert.True(me.transform.position.z - start.z > 2, "moved forward from " + start + " to " + me.transform.position);

		// A random box's machine gun, an enemy four steps ahead, and the fire stick held (the aim assist may find
		// another enemy after it).
		me.GetComponent<CharacterInventory>().DecentralizedAddAmmo("PDW_Machinegun");
		Host.Step("wait 0.1");
		Assert.Contains("Text Weapon: Machine Gun 40/40", Host.Screen());
		// From the map's centre, so that the enemy ahead and its knockback stay on the ground.
		me.transform.position = new Vector3(0, me.transform.position.y, 0);
		CharacterState enemy = Characters.First(c => TeamOf(c) != TeamOf(me) && c.CurrentState == CharacterStateType.ALIVE);
		enemy.transform.position = me.transform.position + me.transform.forward * 4;
		Host.Step("button Fire down");
		Host.Step("button Fire up");
		FloatingHUDItemHP bar = UnityEngine.Object.FindObjectsOfType<FloatingHUDItemHP>().First(h => h.Target == enemy.GetComponent<CharacterHealth>());
		string screen = Host.Screen().Replace("\r", "");
		string name = enemy.GetComponent<CharacterName>().NickName;
		Assert.Contains("Text Killer: Ann\n  Text Victim: " + name, screen);
		// The second enemy may also fall off the map, an assist for the player.
		int kills = Score(me).KillCount;
		Assert.True(kills >= 1);
		Assert.Contains("Text KDA: " + kills + "/0/" + Score(me).AssistCount, screen);
		Assert.Contains("Text My Team: " + Score(me).Score + "\n  Text Enemy Team: 0", screen);
		Assert.DoesNotContain("Text Weapon: Machine Gun 40/40", screen);
		Assert.Equal(1, enemy.GetComponent<CharacterScore>().DieCount);
		Assert.NotEqual(CharacterStateType.ALIVE, enemy.CurrentState);
		Assert.Equal(0f, bar.GetComponentInChildren<Slider>(true).value);

		// Five and a half seconds later the enemy is back at a spawn point with full health.
		Host.Step("wait 3");
		Assert.Equal(CharacterStateType.ALIVE, enemy.CurrentState);
		Assert.Equal(100, enemy.GetComponent<CharacterHealth>().Hp);
		Assert.Equal(1f, bar.GetComponentInChildren<Slider>().value);

		// The bots walk and shoot for the rest of the fight; the scoreboard ranks everyone.
		Vector3[] before = Characters.Select(c => c.transform.position).ToArray();
		foreach (CharacterAI ai in UnityEngine.Object.FindObjectsOfType<CharacterAI>()) ai.enabled = true;
		// The bots walk at the player's speed, and a speed bonus quickens a bot's walk as it does the player's.
		float speed = me.GetComponent<CharacterMovement>().MoveSpeedMultiplier;
		Characters[1].GetComponent<CharacterMovement>().ApplyBonusSpeed(50);
		Host.Step("wait 0.1");
		Assert.Equal(speed, Characters[2].GetComponent<UnityEngine.AI.NavMeshAgent>().speed, 3);
		Assert.Equal(speed * 1.5f, Characters[1].GetComponent<UnityEngine.AI.NavMeshAgent>().speed, 3);
		// How far each got from where it stood, second by second (one killed may respawn back at that spot).
		float[] farthest = new float[before.Length];
		for (int second = 0; second < 30; second++)
		{
			Host.Step("wait 1");
			foreach (CharacterState c in Characters)
				farthest[c.characterID] = Math.Max(farthest[c.characterID], Vector3.Distance(c.transform.position, before[c.characterID]));
		}
		Assert.True(Characters.Skip(1).Count(c => farthest[c.characterID] > 1) >= 3);
		Assert.True(Characters.Sum(c => c.GetComponent<CharacterScore>().DieCount) > 2);
		Host.Step("UIViewPauseMenu.ShowMenu");
		screen = Host.Screen();
		CharacterScore best = ScoreBoardController.GetCurrentScoreList().First();
		Assert.Contains("== Pause Menu Canvas ==\n  Text: Resume\n  Text: Quit\n  Text Name: " + best.GetComponent<CharacterName>().NickName + "\n  Text Score: " + best.Score, screen.Replace("\r", ""));
	}

	[Fact]
	public void TheEndShowsThePlaceThenTheResultLevelUpAndReviewPromptOnTheMainScreen()
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("input UIPopupNickname.textField Ann");
		Host.Step("UIPopupNickname.OnChangeButton");
		Host.Stop();
		// Two battles played before, and 90 of the 100 exp that level 2 needs.
		string players = Path.Combine(data, "server", "players.json"), prefs = Path.Combine(data, "playerprefs.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(players));
		state["players"].AsObject().Single().Value["exp"] = 90;
		File.WriteAllText(players, state.ToJsonString());
		JsonNode saved = JsonNode.Parse(File.ReadAllText(prefs));
		saved["stat_play_count"] = 2;
		File.WriteAllText(prefs, saved.ToJsonString());

		StartMatch(data, "OnF4ADeathmatchButton", 30);
		Host.Step("wait 104");
		Assert.Equal(TimeController.TimerModeType.ENDING, Timer.timerMode);
		string[] places = { "1st", "2nd", "3rd", "4th", "4th", "4th" };
		int rank = ScoreBoardController.GetCurrentScoreList().FindIndex(s => s.GetComponent<CharacterState>() == Me) + 1;
		string place = places[rank - 1];
		string screen = Host.Screen();
		Assert.Contains("== Win Lose Canvas ==\n  Banner " + place + ": " + place, screen.Replace("\r", ""));
		Host.Step("wait 20");
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
		screen = Host.Screen().Replace("\r", "");
		// The result went to the server, whose reward takes the player from 90 exp to level 2; the popup shows it.
		JsonNode me = JsonNode.Parse(File.ReadAllText(players))["players"].AsObject().Single().Value;
		int exp = (int)me["exp"], rewardExp = exp + 100 - 90, rewardCoins = (int)me["coins"] - 300;
		Assert.Equal(2, (int)me["level"]);
		Assert.Contains("[UIPopupResult]\n    Text Title: Battle Result\n    Text Num: 1\n    Text Name: ", screen);
		Assert.Contains("Text Num: " + rank + "\n    Text Name: Ann\n", screen);
		Assert.Contains("Text Level: 2\n    Text Next Level: 3\n    Text Exp Left: " + (200 - exp) + " XP to next level\n    Text XP Desc: XP\n    Text XP: "
			+ rewardExp + "xp\n    Text Coin Desc: Coins\n    Text Coin: " + rewardCoins + "Coin", screen);
		Assert.Contains("[UIPopupLevelup]\n    Text Level: LEVEL 2\n    Text Reward: You received 1 boxes!", screen);
		Assert.Contains("Text Level: 2\n  Text Exp: (" + exp + "/200)", screen);
		// The third battle asks for a review.
		Assert.Contains("ALERT: Enjoying the game? Please leave us a review!", screen);
		Assert.Equal(3, PlayerPrefs.GetInt("stat_play_count"));
	}

	static CharacterScore Score(CharacterState c) { return c.GetComponent<CharacterScore>(); }
	static void Hit(CharacterState attacker, CharacterState victim, int damage, AttackMethod method = AttackMethod.DEFAULT)
	{
		victim.GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, attacker.characterID, damage, method, Vector3.zero);
	}

	[Fact]
	public void DamageKillsAtZeroAndOnlyAFightCountsKillsAssistsDeathsAndTeamScores()
	{
		StartMatch(data, "OnTeamDeathmatchButton", 200);
		StopBots(true);
		CharacterState me = Me;
		CharacterState ally = Characters.First(c => c.characterID != 0 && TeamOf(c) == TeamOf(me));
		CharacterState[] enemies = Characters.Where(c => TeamOf(c) != TeamOf(me)).ToArray();
		Assert.All(Characters, c => Assert.Equal(CharacterStateType.ALIVE, c.CurrentState));

		// Before the fight a kill shows in the feed but counts nothing.
		Hit(me, enemies[2], 1000);
		Assert.Equal(CharacterStateType.DYING, enemies[2].CurrentState);
		Assert.Equal(0, Score(me).KillCount);
		Assert.Equal(0, Score(enemies[2]).DieCount);
		Assert.Contains("Text Killer: Ann", Host.Screen());

		Host.Step("wait 68");
		Assert.Equal(TimeController.TimerModeType.FIGHTING, Timer.timerMode);
		// A hit on oneself is ignored unless it is an explosion.
		int hp = Hp(me);
		Hit(me, me, 30);
		Assert.Equal(hp, Hp(me));
		Hit(me, me, 1, AttackMethod.EXPLOSION);
		Assert.Equal(hp - 1, Hp(me));

		// The ally's hit, then the player's: the player kills, the ally assists, their team scores both.
		CharacterState enemy = enemies[0];
		int enemyHp = Hp(enemy);
		Hit(ally, enemy, 30);
		Assert.Equal(enemyHp - 30, Hp(enemy));
		Hit(me, enemy, 1000);
		Assert.Equal(0, Hp(enemy));
		Assert.Equal(CharacterStateType.DYING, enemy.CurrentState);
		Assert.Equal(1, Score(enemy).DieCount);
		Assert.Equal(new[] { 1, 100, 0 }, new[] { Score(me).KillCount, Score(me).Score, Score(me).AssistCount });
		Assert.Equal(new[] { 0, 25, 1 }, new[] { Score(ally).KillCount, Score(ally).Score, Score(ally).AssistCount });
		TeamController teams = UnityEngine.Object.FindObjectOfType<TeamController>();
		Assert.Equal(125, TeamOf(me) == CharacterTeamType.TEAM_1 ? teams.Team1Score : teams.Team2Score);
		Assert.Equal(0, TeamOf(me) == CharacterTeamType.TEAM_1 ? teams.Team2Score : teams.Team1Score);
		// A dying character takes no more damage.
		Hit(me, enemy, 10);
		Assert.Equal(1, Score(me).KillCount);

		// Killing a teammate (an explosion reaches everyone) counts the death but no kill; a hit older than
		// five seconds is no assist.
		Hit(ally, enemies[1], 10);
		Host.Step("wait 5.2");
		Hit(me, ally, 1000, AttackMethod.EXPLOSION);
		Assert.Equal(1, Score(ally).DieCount);
		Assert.Equal(1, Score(me).KillCount);
		Hit(me, enemies[1], 1000);
		Assert.Equal(2, Score(me).KillCount);
		Assert.Equal(1, Score(ally).AssistCount);

		// Five and a half seconds after dying the enemy is back with full health and a one-second shield.
		Host.Step("wait 0.5");
		Assert.Equal(CharacterStateType.ALIVE, enemy.CurrentState);
		Assert.Equal(100, Hp(enemy));
		Hit(me, enemy, 10);
		Assert.Equal(100, Hp(enemy));
		Host.Step("wait 1");
		Hit(me, enemy, 10);
		Assert.Equal(90, Hp(enemy));

		// A knockback hands a bot to physics; it walks again once it has landed.
		CharacterState bot = enemies[1].CurrentState == CharacterStateType.ALIVE ? enemies[1] : enemies[2];
		CharacterAI ai = bot.GetComponent<CharacterAI>();
		ai.enabled = true;
		Host.Step("wait 1");
		bot.GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 0, AttackMethod.DEFAULT, new Vector3(0, 6, 0));
		Assert.False(ai.IsNavEnabled);
		Host.Step("wait 0.3");
		Assert.True(bot.transform.position.y > 1);
		Host.Step("wait 2");
		Assert.True(ai.IsNavOnGround);
	}

	[Fact]
	public void AFullRoomWithUnequalTeamsMovesTheHighestBotToTheSmallerTeam()
	{
		StartMatch(data, "OnTeamDeathmatchButton");
		StopBots();
		CharacterTeam[] teams = Characters.Select(c => c.GetComponent<CharacterTeam>()).ToArray();
		// The first to come goes to team 1, then each to the smaller team.
		Assert.Equal(new[] { 1, 2, 1, 2, 1, 2 }, teams.Select(t => (int)t.Team));
		teams[2].Team = CharacterTeamType.TEAM_2;
		UnityEngine.Object.FindObjectOfType<TeamController>().AssignTeam();
		Assert.Equal(new[] { 1, 2, 2, 2, 1, 1 }, teams.Select(t => (int)t.Team));
	}

	[Fact]
	public void TheScoreboardRanksByScoreThenKillsFewerDeathsAndAssists()
	{
		StartMatch(data, "OnF4ADeathmatchButton");
		StopBots();
		CharacterState[] all = Characters;
		int[][] scores = { new[] { 0, 0, 0, 0 }, new[] { 200, 2, 0, 0 }, new[] { 200, 2, 1, 0 }, new[] { 200, 2, 1, 3 }, new[] { 200, 1, 0, 4 }, new[] { 300, 0, 5, 0 } };
		for (int i = 0; i < all.Length; i++)
		{
			CharacterScore score = Score(all[i]);
			score.Score = scores[i][0];
			score.KillCount = scores[i][1];
			score.DieCount = scores[i][2];
			score.AssistCount = scores[i][3];
		}
		Assert.Equal(new[] { 5, 1, 3, 2, 4, 0 }, ScoreBoardController.GetCurrentScoreList().Select(s => s.GetComponent<CharacterState>().characterID));
		Host.Step("UIViewPauseMenu.ShowMenu");
		string[] rows = Host.Screen().Replace("\r", "").Split('\n').Where(l => l.StartsWith("  Text Name: ")).ToArray();
		Assert.Equal(new[] { 5, 1, 3, 2, 4, 0 }.Select(i => "  Text Name: " + all[i].GetComponent<CharacterName>().NickName), rows);
		// A later change of the fifth bot's score alone reorders the rows too.
		Score(all[4]).Score = 1000;
		Host.Step("wait 0.1");
		Assert.Contains("== Pause Menu Canvas ==\n  Text: Resume\n  Text: Quit\n  Text Name: " + all[4].GetComponent<CharacterName>().NickName + "\n  Text Score: 1000", Host.Screen().Replace("\r", ""));
	}

	[Fact]
	public void TheTurretInAFreeForAllShootsEveryoneButWhoeverStandsInItsZone()
	{
		// Without teams only the owner is spared (BattlePropsTests has the turret with teams, the door and the springboard).
		StartMatch(data, "OnF4ADeathmatchButton");
		StopBots(true);
		CharacterState me = Me, bot = Characters[1];
		foreach (CharacterState other in Characters.Skip(2)) other.transform.position = new Vector3(-15, 0, 5 + other.characterID);
		me.transform.position = new Vector3(0, 0, -15);
		bot.transform.position = new Vector3(0, 0, -8);
		int hp = Hp(bot), myHp = Hp(me);
		Host.Step("wait 1");
		Assert.True(Hp(bot) < hp);
		Assert.Equal(myHp, Hp(me));
	}
}
