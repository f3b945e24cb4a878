/*
 * Exercises battle props, weapons, skills and HUD in a running match. Each test enters through
 * StartMatch and then freezes the bots with StopBots, so only the rule under test moves anything.
 * Match places everyone, clears earlier damage and waits through respawn. Put moves characters,
 * Hold fires every fixed step, and Host.Wait advances game time, so each time in the asserts is a
 * game-time window. HP and score asserts come from a 100-HP start, with the damage or heal each
 * prop or weapon gives worked out in the comments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Helpers;

// The battle's props, weapons and HUD parts, each in a match reached from the main screen as the example does
// (a new player without the tutorial taps Battle, a public match and a mode). The bots are then held still where a
// test puts them, so the rule under test is the only thing acting.
public class BattlePropsTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each match starts from its own empty data
	/// folder.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "props-" + Guid.NewGuid().ToString("N"));

	public void Dispose() { Host.Stop(); }

	/// <summary>Enters a match of the mode, stops the bots' brains, ends their mechs and mines, lets everyone respawn and
	/// shields drop, then puts the bots in the map's corners and the player in the middle, facing +z. Returns the
	/// player's character.</summary>
	CharacterState Match(string modeButton = "OnTeamDeathmatchButton")
	{
		// Corner layout: bot 1 at (18, −18), 2 at (−18, −18), 3 at (18, 18), 4 at (−18, 18) and 5
		// at (18, 0), with the player at the origin. This keeps them apart before the health reset
		// and the 0.7 s wait.
		StartMatch(data, modeButton);
		StopBots(true);
		for (int id = 1; id <= 5; id++) Put(Char(id), id % 2 == 0 ? -18 : 18, id < 3 ? -18 : id < 5 ? 18 : 0);
		foreach (CharacterHealth health in Object.FindObjectsOfType<CharacterHealth>()) health.Reset();
		CharacterState me = Char(0);
		Put(me, 0, 0);
		// 0.7 s covers the respawn and the spawn shield, so the player is ALIVE and can take
		// damage when the test starts.
		Host.Wait(0.7f);
		Assert.Equal(CharacterStateType.ALIVE, me.CurrentState);
		return me;
	}

	static void UntilFighting()
	{
		TimeController timer = Object.FindObjectOfType<TimeController>();
		// Waits at most 90 s of game time for the pre-fight countdown, and fails if FIGHTING never
		// starts. Kills and deaths count only in that mode.
		for (int i = 0; i < 90 && timer.timerMode != TimeController.TimerModeType.FIGHTING; i++) Host.Wait(1);
		Assert.Equal(TimeController.TimerModeType.FIGHTING, timer.timerMode);
	}

	static CharacterState Char(int id) { return Object.FindObjectsOfType<CharacterState>().First(c => c.characterID == id); }

	static CharacterState Bot(CharacterState me, bool enemy, int skip = 0)
	{
		// enemy=true picks characters on a different team from me, false picks teammates. The list
		// is sorted by characterID so skip picks the same bot each run.
		return Object.FindObjectsOfType<CharacterState>().Where(c => c != me && (c.GetComponent<CharacterTeam>().Team != me.GetComponent<CharacterTeam>().Team) == enemy)
			.OrderBy(c => c.characterID).Skip(skip).First();
	}

	static void Put(Component c, float x, float z, float yaw = 0)
	{
		c.transform.position = new Vector3(x, 0, z);
		c.transform.rotation = Quaternion.Euler(0, yaw, 0);
		// Clearing the velocity stops the move from carrying earlier motion, so triggers at the
		// new spot fire only for the placed character.
		c.GetComponent<Rigidbody>().velocity = Vector3.zero;
	}

	static Weapon Current(CharacterState c)
	{
		CharacterInventory inventory = c.GetComponent<CharacterInventory>();
		// The weapon in hand is the inventory entry at CurrentWeaponId. It changes when ammo runs
		// out or a box gives a weapon.
		return inventory.weaponList[inventory.CurrentWeaponId];
	}

	/// <summary>Holds the fire button for the time: the character tries its weapon every frame, as CharacterControl does.</summary>
	static void Hold(CharacterState c, float seconds)
	{
		for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
		{
			c.GetComponent<CharacterInventory>().UseWeapon();
			Host.Wait(Time.fixedDeltaTime);
		}
	}

	[Fact]
	public void MedicalKitHealsAHurtCharacterWithItsBonusUpToTheMaxAndComesBack()
	{
		CharacterState me = Match();
		CharacterHealth health = me.GetComponent<CharacterHealth>();
		MedicalKit kit = Object.FindObjectOfType<MedicalKit>();
		// 100 − 70 = 30. The player is the attacker, with character 1 as the source.
		health.ReceiveAttack(PhotonNetwork.player, 1, 70, AttackMethod.DEFAULT, Vector3.zero);
		Assert.Equal(30, Hp(me));

		Put(me, kit.transform.position.x, kit.transform.position.z);
		Host.Wait(0.1f);
		// The kit heals 50 (30 + 50 = 80) and is used up. It is still gone after 3 s and back by
		// 4.5 s.
		Assert.Equal(80, Hp(me));
		Assert.Null(Object.FindObjectOfType<MedicalKit>());

		Put(me, 0, 0);
		Host.Wait(3);
		Assert.Null(Object.FindObjectOfType<MedicalKit>());
		Host.Wait(1.5f);
		kit = Object.FindObjectOfType<MedicalKit>();
		Assert.NotNull(kit);

		// A hero's heal bonus adds its percent; the heal stops at the max.
		health.ApplyBonusHeal(20);
		health.ReceiveAttack(PhotonNetwork.player, 1, 60, AttackMethod.DEFAULT, Vector3.zero);
		Put(me, kit.transform.position.x, kit.transform.position.z);
		Host.Wait(0.1f);
		Assert.Equal(80, Hp(me));
		health.DecentralizedAddHP(50);
		Assert.Equal(100, Hp(me));

		// A hero's HP bonus adds its amount to a hurt character, up to the max.
		health.ReceiveAttack(PhotonNetwork.player, 1, 70, AttackMethod.DEFAULT, Vector3.zero);
		// 100 − 70 = 30, plus a flat 20 gives 50.
		health.ApplyBonusHP(20);
		Assert.Equal(50, Hp(me));
	}

	[Fact]
	public void ShotCrateExplodesHurtingAndPushingThoseInRangeAndCreditsTheKillWhileFighting()
	{
		CharacterState me = Match();
		UntilFighting();
		// Sorting by Identifier picks the same crate each run, and the identifier later checks
		// that this crate respawned.
		Explosive crate = Object.FindObjectsOfType<Explosive>().OrderBy(e => e.Identifier).First();
		Vector3 at = crate.transform.position;
		CharacterState enemy = Bot(me, true), ally = Bot(me, false);
		// Positions around the crate: the player is 4 away and out of range, the enemy is 2 away
		// and the ally is 2 away to the −x side. The enemy is set to 30 HP so one blast kills it.
		Put(me, at.x, at.z - 4);
		Put(enemy, at.x, at.z + 2);
		Put(ally, at.x - 2, at.z);
		PhotonNetwork.player.SetHP(enemy.characterID, 30);
		Host.Wait(0.1f);

		Hold(me, 0.1f);
		Host.Wait(0.1f);
		Assert.Null(Object.FindObjectsOfType<Explosive>().FirstOrDefault(e => e.Identifier == crate.Identifier));
		Assert.Equal(CharacterStateType.DYING, enemy.CurrentState);
		// The blast takes 40 from the ally (100 − 60) and pushes it further along −x. The enemy's
		// kill is credited to the player who shot the crate: 1 kill, worth 100 score.
		Assert.Equal(60, Hp(ally));
		Assert.True(ally.transform.position.x < at.x - 2.1f, "pushed away from the crate");
		Assert.Equal(100, Hp(me));
		CharacterScore score = me.GetComponent<CharacterScore>();
		Assert.Equal(1, score.KillCount);
		Assert.Equal(100, score.Score);
		Assert.Contains("Text Victim: " + enemy.GetComponent<CharacterName>().NickName, Host.Screen());

		// The crate is back within 4 s.
		Host.Wait(4);
		Assert.NotNull(Object.FindObjectsOfType<Explosive>().FirstOrDefault(e => e.Identifier == crate.Identifier));
	}

	[Fact]
	public void RandomBoxGivesAWeaponByWeightAndAnEmptyWeaponFallsBackToOneWithAmmo()
	{
		CharacterState me = Match();
		CharacterExpInBattle exp = me.GetComponent<CharacterExpInBattle>();
		// A huge weight makes the rocket the box's pick in practice, whatever the other weights
		// are.
		exp.enhanceWeaponWeight["Rocket_Normal"] = 100000000;
		RandomItem box = Object.FindObjectOfType<RandomItem>();
		Put(me, box.transform.position.x, box.transform.position.z);
		Host.Wait(0.1f);
		Weapon rocket = Current(me);
		Assert.Equal("Rocket_Normal", rocket.AmmoItem);
		Assert.Equal(4, rocket.Ammo);
		Assert.Null(Object.FindObjectsOfType<RandomItem>().FirstOrDefault(r => r.Identifier == box.Identifier));
		Assert.Matches("Text Weapon: .+ 4/4", Host.Screen());

		Put(me, 0, 0);
		// Fires in short holds until the rocket is out of ammo, within at most 300 tries. The
		// inventory then falls back to the default weapon.
		for (int i = 0; i < 300 && rocket.Ammo > 0; i++) Hold(me, 0.02f);
		Assert.Equal(0, rocket.Ammo);
		Weapon fallback = Current(me);
		Assert.Equal("Default", fallback.AmmoItem);
		// The fallback's pre-delay is set from the rocket's post-delay, so TryShoot fails at once
		// and a fast switch doesn't skip the cool time.
		Assert.Equal(rocket.PostDelay, fallback.PreDelayByPreviousWeapon, 1);
		Assert.False(fallback.TryShoot(), "the empty weapon's post-delay holds the next one");
		Host.Wait(3);
		Assert.NotNull(Object.FindObjectsOfType<RandomItem>().FirstOrDefault(r => r.Identifier == box.Identifier));

		// Each box is spawned holding one of the configured item types, drawn at random.
		HashSet<string> spawnedTypes = new HashSet<string>();
		int id = box.Identifier;
		for (int i = 0; i < 8; i++)
		{
			// Waits up to 10 s for the box with the same identifier to respawn. The test then
			// picks it up eight times, so each respawn draws a new type.
			for (int t = 0; t < 100 && (box = Object.FindObjectsOfType<RandomItem>().FirstOrDefault(r => r.Identifier == id)) == null; t++) Host.Wait(0.1f);
			spawnedTypes.Add(box.itemType);
			Put(me, box.transform.position.x, box.transform.position.z);
			Host.Wait(0.1f);
			Put(me, 0, 0);
		}
		// The draw is random, so eight respawns showing only one type is taken as a failure.
		Assert.True(spawnedTypes.Count > 1, "always " + string.Join(",", spawnedTypes));
	}

	[Fact]
	public void EachWeaponKindHitsAsItsClassSays()
	{
		CharacterState me = Match();
		CharacterInventory inventory = me.GetComponent<CharacterInventory>();
		CharacterState enemy = Bot(me, true);
		Put(me, -10, 0);

		// Ray: one hit at range, then the cool time holds the next shot. (The aim turns to the nearest enemy.)
		Put(enemy, -10, 8);
		// The player auto-aims at the enemy 8 ahead. Two UseWeapon calls in one frame deal only 10
		// (100 − 90), because the second is held by the cool time.
		Host.Wait(0.7f);
		inventory.UseWeapon();
		inventory.UseWeapon();
		Assert.Equal(90, Hp(enemy));

		// A wall (the closed door) blocks the ray.
		Put(me, -15, -3);
		Put(enemy, -15, 3);
		Host.Wait(0.7f);
		Hold(me, 0.1f);
		Assert.Equal(90, Hp(enemy));

		// Machine gun: nothing until its wind-up has passed, then it fires.
		Put(me, -10, 0);
		Put(enemy, -10, 8);
		Host.Wait(0.7f);
		inventory.DecentralizedAddAmmo("PDW_Machinegun");
		// No damage in the first 0.15 s of wind-up. By 0.25 s the machine gun has dealt 6 (90 −
		// 84).
		Hold(me, 0.15f);
		Assert.Equal(90, Hp(enemy));
		Hold(me, 0.1f);
		Assert.Equal(84, Hp(enemy));

		// Melee: only what is in front and within reach, with knockback.
		inventory.DecentralizedAddAmmo("Melee_Bat");
		// At 8 away the bat misses. At 1.8 in front it deals 25 (84 − 59) and pushes the enemy
		// past z = 2.
		Hold(me, 0.1f);
		Assert.Equal(84, Hp(enemy));
		Put(enemy, -10, 1.8f);
		Host.Wait(0.7f);
		Hold(me, 0.1f);
		Assert.Equal(59, Hp(enemy));
		Assert.True(enemy.transform.position.z > 2, "knocked back");

		// Rocket (physics): lands ahead and explodes at the end of its life, hurting the area.
		Put(enemy, -10, 6);
		Host.Wait(0.7f);
		inventory.DecentralizedAddAmmo("Rocket_Normal");
		// One rocket in 0.2 s: ammo 4 becomes 3. The damage waits until the rocket explodes, and
		// after 2.5 s it is 40 (59 − 19).
		Hold(me, 0.2f);
		Assert.Equal(3, Current(me).Ammo);
		Assert.Equal(59, Hp(enemy));
		Host.Wait(2.5f);
		Assert.Equal(19, Hp(enemy));

		// Guided rocket: homes on the nearest enemy off to the side.
		Put(enemy, -6, 8);
		PhotonNetwork.player.SetHP(enemy.characterID, 100);
		// Facing −30° with the enemy at (−6, 8), the guided rocket turns toward it and deals 30
		// (100 − 70).
		Put(me, -10, 0, -30);
		inventory.DecentralizedAddAmmo("Rocket_Guided");
		Hold(me, 0.2f);
		Host.Wait(1.5f);
		Assert.Equal(70, Hp(enemy));

		// With no enemy left to home on, the next guided rocket flies straight ahead (-z here) instead of after the last target.
		foreach (CharacterState bot in Object.FindObjectsOfType<CharacterState>())
			PhotonNetwork.player.SetTeam(bot.characterID, me.GetComponent<CharacterTeam>().Team);
		Put(me, -10, 0, 180);
		Host.Wait(0.1f);
		inventory.DecentralizedAddAmmo("Rocket_Guided");
		Hold(me, 0.2f);
		Host.Wait(0.5f);
		// Facing 180°, the rocket stays on −z and is past −3 after 0.5 s.
		Assert.True(Object.FindObjectOfType<ProjectileGuided>().transform.position.z < -3, "flew straight");
	}

	[Fact]
	public void MinesAreLaidUpToTheAllowedCountAndAnEnemyStepSetsOneOff()
	{
		CharacterState me = Match();
		CharacterInventory inventory = me.GetComponent<CharacterInventory>();
		WeaponMine layer = (WeaponMine)inventory.weaponList.First(w => w is WeaponMine);
		// Lowering the cap to 2 means the third of three lays, each 4 apart, still leaves only two
		// mines on the map. Ammo ends at 0 and the default weapon is back in hand.
		layer.AllowedMineCount = 2;
		inventory.DecentralizedAddAmmo("Mine_Normal");
		for (int i = 0; i < 3; i++)
		{
			Put(me, i * 4, 0);
			Hold(me, 0.1f);
			Host.Wait(0.5f);
		}
		Mine[] mines = Object.FindObjectsOfType<Mine>();
		Assert.Equal(2, mines.Length);
		Assert.Equal(0, layer.Ammo);
		Assert.Equal("Default", Current(me).AmmoItem);

		CharacterState ally = Bot(me, false), enemy = Bot(me, true), bystander = Bot(me, true, 1);
		// Uses the mine with the largest x, the last one laid that remains.
		Mine mine = mines.OrderBy(m => m.transform.position.x).Last();
		Vector3 at = mine.transform.position;
		Put(me, 20, 10);
		Put(ally, at.x, at.z);
		Host.Wait(0.2f);
		// A teammate standing on the mine doesn't set it off.
		Assert.Equal(2, Object.FindObjectsOfType<Mine>().Length);

		// The bystander is 2 to the side. When the enemy steps on, the mine fires: both take 50,
		// the ally standing on it takes none, and one mine is left.
		Put(bystander, at.x + 2, at.z);
		Put(enemy, at.x, at.z);
		Host.Wait(0.2f);
		Assert.Single(Object.FindObjectsOfType<Mine>());
		Assert.Equal(50, Hp(enemy));
		Assert.Equal(50, Hp(bystander));
		Assert.Equal(100, Hp(ally));

		// An enemy's mine shows its guide to its team: the player sees it once moved to that team.
		enemy.GetComponent<CharacterInventory>().DecentralizedAddAmmo("Mine_Normal");
		Put(enemy, -10, -10);
		Hold(enemy, 0.1f);
		Host.Wait(0.5f);
		Transform guide = Object.FindObjectsOfType<Mine>().Single(m => m.OwnerCharacterID == enemy.characterID).transform.Find("Guide");
		Assert.False(guide.gameObject.activeSelf);
		// Character 0 is the player. Moving it to the enemy's team shows the guide, which was
		// hidden while the teams differed.
		PhotonNetwork.player.SetTeam(0, enemy.GetComponent<CharacterTeam>().Team);
		Host.Wait(0.1f);
		Assert.True(guide.gameObject.activeSelf);
	}

	[Fact]
	public void TurretClaimedByTheCharacterOnItFiresAtItsEnemiesInSight()
	{
		CharacterState me = Match();
		TurretState turret = Object.FindObjectsOfType<TurretState>().OrderBy(t => t.GetComponent<TurretName>().Identifier).First();
		Vector3 at = turret.transform.position;
		CharacterState enemy = Bot(me, true), far = Bot(me, true, 1), ally = Bot(me, false);
		Put(enemy, at.x + 6, at.z);
		Put(ally, at.x - 4, at.z);
		Put(far, at.x, at.z + 12);
		Put(me, at.x, at.z);
		Host.Wait(0.2f);
		// Standing on the turret claims it. The owner value is the player's ID times 100.
		Assert.Equal(PhotonNetwork.player.ID * 100, turret.CurrentOwner);

		// In 8 s the turret kills the enemy 6 away, but not the one 12 away. The ally is never
		// hit, and the kill feed credits the player as killer.
		Host.Wait(8);
		Assert.NotEqual(CharacterStateType.ALIVE, enemy.CurrentState);
		Assert.Equal(100, Hp(ally));
		Assert.Equal(100, Hp(far));
		string screen = Host.Screen();
		// Line endings and indentation are normalized, so the Killer and Victim lines must be
		// adjacent.
		Assert.Contains("Text Killer: Ann\n  Text Victim: " + enemy.GetComponent<CharacterName>().NickName, screen.Replace("\r", "").Replace("    ", "  "));

		Put(me, 0, 0);
		Host.Wait(0.3f);
		// Stepping off frees the turret, and its owner goes back to 0.
		Assert.Equal(0, turret.CurrentOwner);
	}

	[Fact]
	public void DoorOpensWhileACharacterIsInsideAndSpringboardPushesOnceThenContracts()
	{
		CharacterState me = Match();
		Door door = Object.FindObjectOfType<Door>();
		BoxCollider leaf = door.GetComponentsInChildren<BoxCollider>().First(c => !c.isTrigger);
		// Standing 1.2 in front of the door opens it within 0.4 s. The solid leaf collider shrinks
		// from 2 to 1 in x.
		Put(me, door.transform.position.x, door.transform.position.z + 1.2f);
		Host.Wait(0.4f);
		Assert.True(door.GetComponent<Animator>().GetBool("IsOpen"));
		Assert.Equal(new Vector3(1, 2, 0.2f), leaf.size);
		// The door stays open while the player is inside. It closes, and the leaf goes back to
		// size 2, 1.5 s after the player leaves.
		Host.Wait(1.5f);
		Assert.True(door.GetComponent<Animator>().GetBool("IsOpen"));
		Put(me, 0, 0);
		Host.Wait(1.5f);
		Assert.False(door.GetComponent<Animator>().GetBool("IsOpen"));
		Assert.Equal(new Vector3(2, 2, 0.2f), leaf.size);

		Springboard board = Object.FindObjectOfType<Springboard>();
		Put(me, board.transform.position.x, board.transform.position.z);
		Host.Wait(0.1f);
		// The board throws the player up, and its IsOn flag clears within 0.5 s. After landing the
		// player is more than 3 behind the board along z, and the board has not fired again.
		Assert.True(board.GetComponent<Animator>().GetBool("IsOn"));
		Assert.True(me.transform.position.y > 0.5f, "thrown up");
		Host.Wait(0.5f);
		Assert.False(board.GetComponent<Animator>().GetBool("IsOn"));
		Host.Wait(2);
		Assert.True(me.transform.position.z < board.transform.position.z - 3, "landed away from the board");
		Assert.False(board.GetComponent<Animator>().GetBool("IsOn"));
	}

	[Fact]
	public void RobotBoxGivesAMechWhoseExtraHpDrainsOverItsTimeThenEnds()
	{
		CharacterState me = Match();
		me.GetComponent<CharacterExpInBattle>().enhanceWeaponWeight["Mech_Normal"] = 100000000;
		RandomItem box = Object.FindObjectOfType<RandomItem>();
		Put(me, box.transform.position.x, box.transform.position.z);
		Host.Wait(0.1f);
		CharacterHealth health = me.GetComponent<CharacterHealth>();
		Assert.Equal(CharacterStateType.ON_MECH, me.CurrentState);
		// The mech adds 1000 extra HP. While on it, a 50-damage attack leaves HP at 100 and
		// picking up ammo keeps the mech weapon.
		Assert.Equal(1000, health.AdditionalHp);
		Assert.True(Current(me).isMechWeapon);

		// No damage and no pickup while on the mech.
		health.ReceiveAttack(PhotonNetwork.player, 1, 50, AttackMethod.DEFAULT, Vector3.zero);
		me.GetComponent<CharacterInventory>().DecentralizedAddAmmo("Default");
		Assert.Equal(100, Hp(me));
		Assert.True(Current(me).isMechWeapon);

		Put(me, 0, 0);
		Host.Wait(5.5f);
		// After about 5.6 s the extra HP is between 600 and 700. After about 16.1 s it is 0, the
		// state is ALIVE and the default weapon is back.
		Assert.InRange(health.AdditionalHp, 600, 700);
		Host.Wait(10.5f);
		Assert.Equal(0, health.AdditionalHp);
		Assert.Equal(CharacterStateType.ALIVE, me.CurrentState);
		Assert.Equal("Default", Current(me).AmmoItem);
	}

	[Fact]
	public void EmoticonShowsOverTheCharacterForItsTimeWithTheButtonLocked()
	{
		CharacterState me = Match();
		UIViewEmoticonHUD hud = Object.FindObjectOfType<UIViewEmoticonHUD>();
		Host.Step("UIViewEmoticonHUD.OnEmoticonButton");
		Assert.True(hud.transform.Find("Button Happy").gameObject.activeSelf);
		Host.Step("UIViewEmoticonHUD.OnHappyButton");
		CharacterEmoticon emoticon = me.GetComponent<CharacterEmoticon>();
		Assert.Equal(CharacterEmoticon.EmoticonType.HAPPY, emoticon.CurrentEmoticon);
		// Choosing an emoticon hides the picker, shows only the Happy icon over the character and
		// locks the toggle button.
		Assert.False(hud.transform.Find("Button Happy").gameObject.activeSelf);
		FloatingHUDItemEmoticon shown = Object.FindObjectsOfType<FloatingHUDItemEmoticon>().First(f => f.Target == emoticon);
		Assert.True(shown.transform.Find("Icons/Happy").gameObject.activeInHierarchy);
		Assert.False(shown.transform.Find("Icons/Sad").gameObject.activeInHierarchy);
		Button toggle = hud.transform.Find("Button Emoticon").GetComponent<Button>();
		Assert.False(toggle.IsInteractable());

		// One at a time.
		emoticon.SetEmoticon(CharacterEmoticon.EmoticonType.SAD);
		Assert.Equal(CharacterEmoticon.EmoticonType.HAPPY, emoticon.CurrentEmoticon);

		// The emoticon clears within 0.6 s, but the button stays locked about 1 s longer.
		Host.Wait(0.6f);
		Assert.Equal(CharacterEmoticon.EmoticonType.NONE, emoticon.CurrentEmoticon);
		Assert.False(shown.transform.Find("Icons").gameObject.activeSelf);
		Assert.False(toggle.IsInteractable());
		Host.Wait(1);
		Assert.True(toggle.IsInteractable());
	}

	[Fact]
	public void PauseMenuOpensAndClosesAndQuitLeavesForTheMainScreen()
	{
		Match();
		// Escape opens the pause menu and Escape again closes it. The third press reopens it so
		// Quit can be chosen.
		Host.Step("key Escape");
		Assert.Contains("== Pause Menu Canvas ==", Host.Screen());
		Host.Step("key Escape");
		Assert.DoesNotContain("== Pause Menu Canvas ==", Host.Screen());
		Host.Step("key Escape");
		Host.Step("UIViewPauseMenu.QuitIngame");
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
		string screen = Host.Screen();
		Assert.Contains("Text Nickname: Ann", screen);
		// Leaving before a result is kept tells the player so.
		Assert.Contains("ALERT: The battle ended because of an error.", screen);
	}

	[Fact]
	public void FallingOffTheMapKillsAndCountsADeathOnlyWhileFighting()
	{
		CharacterState me = Match();
		// x = 25 is off the map edge. Within 2 s the player dies, with its own name as killer.
		Put(me, 25, 0);
		Host.Wait(2);
		Assert.Equal(CharacterStateType.DYING, me.CurrentState);
		Assert.Contains("Text Killer: Ann", Host.Screen());
		CharacterScore score = me.GetComponent<CharacterScore>();
		// Before fighting the death is not counted. During fighting it is, and no kill is credited
		// for it.
		Assert.Equal(0, score.DieCount);

		UntilFighting();
		Put(me, 25, 0);
		Host.Wait(2);
		Assert.Equal(CharacterStateType.DYING, me.CurrentState);
		Assert.Equal(1, score.DieCount);
		Assert.Equal(0, score.KillCount);
	}

	/// <summary>Waits for the next exp tick from time (5 every 5 s), so the next seconds gain nothing else.</summary>
	static void NextTick(CharacterExpInBattle exp)
	{
		int before = exp.Exp;
		// Waits up to 300 fixed steps for Exp to change. It must change by the 5 from the time
		// tick, so a later window starts right after a tick.
		for (int i = 0; i < 300 && exp.Exp == before; i++) Host.Wait(Time.fixedDeltaTime);
		Assert.Equal(before + 5, exp.Exp);
	}

	[Fact]
	public void TeamArenaGainsExpLevelsUpAndAppliesThePickedSkills()
	{
		CharacterState me = Match("OnCultivateMatchButton");
		CharacterExpInBattle exp = me.GetComponent<CharacterExpInBattle>();
		TeamController teams = Object.FindObjectOfType<TeamController>();
		UntilFighting();
		// Waits up to 16 s for an exp box to spawn after fighting starts.
		for (int i = 0; i < 16 && Object.FindObjectOfType<ExpInBattle>() == null; i++) Host.Wait(1);
		ExpInBattle box = Object.FindObjectOfType<ExpInBattle>();

		// Exp from time, then from the exp box (and the box's team score), then from kills.
		NextTick(exp);
		int start = exp.Exp, teamScore = teams.Team1Score;
		Put(me, box.transform.position.x, box.transform.position.z);
		Host.Wait(0.1f);
		// The box gives +20 exp and +20 to the player's team score. A kill then gives +30 with no
		// level change.
		Assert.Equal(start + 20, exp.Exp);
		Assert.Equal(teamScore + 20, me.GetComponent<CharacterTeam>().Team == CharacterTeamType.TEAM_1 ? teams.Team1Score : teams.Team2Score);
		Put(me, 0, 0);
		NextTick(exp);
		start = exp.Exp;
		CharacterState enemy = Bot(me, true);
		enemy.GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 100, AttackMethod.DEFAULT, Vector3.zero);
		Assert.Equal(start + 30, exp.Exp);
		Assert.Equal(1, exp.level);

		// Two more kills pass the first level's 100: three skills are offered; the player picks the second.
		Bot(me, true, 1).GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 100, AttackMethod.DEFAULT, Vector3.zero);
		Bot(me, true, 2).GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 100, AttackMethod.DEFAULT, Vector3.zero);
		Assert.Equal(2, exp.level);
		Assert.Equal((start + 90 - 100) / 150f, exp.process, 3);
		Host.Wait(0.1f);
		string screen = Host.Screen();
		// No +40 EXP text appears on screen. The skill picker offers three different skills, and
		// index 1 picks the second.
		Assert.DoesNotContain("+40 EXP", screen);
		UIViewSkillsHUD hud = Object.FindObjectOfType<UIViewSkillsHUD>();
		string[] offered = hud.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
		Assert.Equal(3, offered.Distinct().Count());
		foreach (string name in offered) Assert.Contains("Text Name: " + name, screen);
		Host.Step("UIViewSkillsHUD.OnClickSelectSkill:1");
		SkillModel picked = exp.equippedSkills.First.Value.skill;
		Assert.Equal(offered[1], picked.SkillName);
		Assert.DoesNotContain("Text Name: ", Host.Screen());
		// Once picked, the first carried slot's image turns white.
		Assert.Equal(Color.white, hud.transform.Find("Skills/Carried/Skill 0").GetComponent<Image>().color);

		// A bot levelling up picks one of its three at random.
		CharacterExpInBattle bot = Bot(me, false).GetComponent<CharacterExpInBattle>();
		// 100 exp takes the bot to level 2. It picks a skill at once, so its first slot is done.
		bot.DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_KILL, 100);
		Assert.Equal(2, bot.level);
		Assert.True(bot.equippedSkills.First.Value.isDone);
		Assert.NotNull(bot.equippedSkills.First.Value.skill);

		// Two levels at once offer both levels' slots in turn; a level whose box holds fewer than three skills offers none.
		bot.DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_KILL, 150 + 200);
		Assert.Equal(4, bot.level);
		Assert.Equal(new[] { true, true, true, false }, bot.equippedSkills.Select(s => s.isDone));
		Dictionary<string, int> lastBox = ServerNetworkManager.Instance.SkillRandomBoxBundleList.Find(b => b.level == 4).randomBox;
		// Keeps only the first two skills in the level-4 box. The next level then offers none, so
		// its slot stays not done.
		foreach (string id in lastBox.Keys.Skip(2).ToList()) lastBox.Remove(id);
		bot.DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_KILL, 250);
		Assert.Equal(5, bot.level);
		Assert.False(bot.equippedSkills.Last.Value.isDone);

		// The passives of held skills: heal, attack, HP, speed, weapon power, item weight and ammo.
		exp.equippedSkills = new LinkedList<CharacterExpInBattle.equippedSkillInfo>(new[] { 201, 202, 212, 203, 204, 205, 208, 209 }
			.Select(id => new CharacterExpInBattle.equippedSkillInfo { skill = ServerNetworkManager.Instance.SkillBundleList.Find(k => k.SkillId == id), isDone = true }));
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");	// a comma decimal mark reads the values the same
		exp.ComputePassiveSkill();
		CultureInfo.CurrentCulture = culture;
		CharacterHealth health = me.GetComponent<CharacterHealth>();
		// The skills give 115 max HP. At 10 HP a 50 heal gives 70, so heals are 20% stronger (50
		// becomes 60).
		Assert.Equal(115, health.MaxHP);
		PhotonNetwork.player.SetHP(0, 10);
		health.DecentralizedAddHP(50);
		Assert.Equal(70, health.Hp);
		Assert.Equal(3.85f, me.GetComponent<CharacterMovement>().MoveSpeedMultiplier, 3);
		CharacterInventory inventory = me.GetComponent<CharacterInventory>();
		// The expected values with these skills: speed multiplier 3.85, shotgun damage 14, mine
		// max ammo 4 and guided rocket weight 15.
		Assert.Equal(14, inventory.weaponList.First(w => w.AmmoItem == "PDW_Shotgun").Damage);
		Assert.Equal(4, inventory.weaponList.First(w => w.AmmoItem == "Mine_Normal").MaxAmmo);
		Assert.Equal(15, exp.enhanceWeaponWeight["Rocket_Guided"]);
		CharacterState target = Bot(me, false, 1);
		int hp = Hp(target);
		// A 40 attack from the player takes 50 HP, so the attack bonus adds 25%.
		target.GetComponent<CharacterHealth>().ReceiveAttack(PhotonNetwork.player, 0, 40, AttackMethod.DEFAULT, Vector3.zero);
		Assert.Equal(hp - 50, Hp(target));
	}
}
