// The battle's scenes and prefabs, built in code as the Unity scenes and prefabs held them: the Ingame scene (the
// network manager's scene objects, the controllers, the HUDs and canvases, camera and audio followers), the maps
// Map_01..Map_06 (ground, spawn points of each kind, a turret, a springboard, a door) and the prefabs the code
// instantiates by name (the character with one weapon of each kind the item table names, the mine, the props, the HUD
// items). Art is left as blank placeholders; the banners of the end of a battle are labels.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using static SceneBuild;

public static class IngameScenes
{
	/// <summary>The items the random box may hold, in the weapon index order CharacterExpInBattle names them.</summary>
	static readonly string[] items = { "Default", "PDW_Shotgun", "PDW_Machinegun", "Rocket_Normal", "Rocket_Guided", "Melee_Bat",
		"Melee_Lightsabre", "Mine_Normal", "Mech_Normal" };
	static Transform hitEffect, spawnEffect, dyingEffect, rayProjectile, rocketProjectile, guidedProjectile, meleeProjectile;
	static Transform hpItem, additionalHpItem, nameItem, emoticonItem, expItem, killFeedItem, normalFeedItem;
	static GameObject expEffect;

	/// <summary>Declares the battle's layers, makes the prefabs and registers the builders of Ingame and the maps.</summary>
	public static void Register()
	{
		LayerMask.layerNames[8] = "Character";
		LayerMask.layerNames[9] = "Explosive";
		Effects();
		HUDItems();
		Resources.registered["Character"] = Character();
		Resources.registered["Mine"] = Mine();
		Resources.registered["Explosion Cube"] = Prop<Explosive>("Explosion Cube", false);
		Resources.registered["Random Item Cube"] = Prop<RandomItem>("Random Item Cube", true);
		Resources.registered["Medical Kit"] = Prop<MedicalKit>("Medical Kit", true);
		Resources.registered["Exp box"] = Prop<ExpInBattle>("Exp box", true);
		Engine.sceneBuilders["Ingame"] = Ingame;
		for (int i = 1; i <= 6; i++) Engine.sceneBuilders["Map_" + i.ToString("D2")] = Map;
		TutorialScenes.Register();
	}

	// ---- prefabs ----

	static Transform Effect(string name)
	{
		GameObject go = Engine.NewPrefab(name);
		Add<AutoDestruction>(go);
		return go.transform;
	}

	static Transform Projectile<T>(string name, float speed) where T : Projectile
	{
		GameObject go = Engine.NewPrefab(name);
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		T p = Add<T>(go);
		Set(p, "speed", speed);
		Set(p, "HitEffectPrefab", hitEffect);
		Add<MeshRenderer>(go);
		return go.transform;
	}

	static void Effects()
	{
		hitEffect = Effect("Hit Effect");
		spawnEffect = Effect("Spawn Effect");
		dyingEffect = Effect("Dying Effect");
		rayProjectile = Projectile<ProjectileRay>("Projectile Ray", 60);
		// The rocket flies with gravity, lands and slows down; it explodes when its life ends.
		rocketProjectile = Projectile<ProjectilePhysics>("Projectile Rocket", 10);
		Rigidbody body = Add<Rigidbody>(rocketProjectile.gameObject);
		body.drag = 2;
		Add<BoxCollider>(rocketProjectile.gameObject).size = Vector3.one * 0.3f;
		guidedProjectile = Projectile<ProjectileGuided>("Projectile Guided", 10);
		meleeProjectile = Projectile<ProjectileMelee>("Projectile Melee", 0);
		expEffect = Engine.NewPrefab("Exp Effect");
		expEffect.AddComponent<RectTransform>();
		Txt(expEffect.transform, "Text Exp");
	}

	static Transform HUDPrefab(string name)
	{
		GameObject go = Engine.NewPrefab(name);
		go.AddComponent<RectTransform>();
		return go.transform;
	}

	/// <summary>The floating items above each character and the rows of the kill feed.</summary>
	static void HUDItems()
	{
		hpItem = HPBar("HUD Item HP", false);
		additionalHpItem = HPBar("HUD Item Additional HP", true);

		nameItem = HUDPrefab("HUD Item Nickname");
		FloatingHUDItemNickName name = Add<FloatingHUDItemNickName>(nameItem.gameObject);
		Set(name, "nickNameText", Txt(nameItem, "Text Nickname"));
		Set(name, "myColor", Color.yellow);
		Set(name, "otherColor", Color.white);

		emoticonItem = HUDPrefab("HUD Item Emoticon");
		FloatingHUDItemEmoticon emoticon = Add<FloatingHUDItemEmoticon>(emoticonItem.gameObject);
		GameObject icons = UI(emoticonItem, "Icons");
		Set(emoticon, "itemToHideWhenValueIsNone", icons);
		Set(emoticon, "happyEmoticon", UI<Image>(icons.transform, "Happy").transform);
		Set(emoticon, "angryEmoticon", UI<Image>(icons.transform, "Angry").transform);
		Set(emoticon, "sadEmoticon", UI<Image>(icons.transform, "Sad").transform);
		Set(emoticon, "surprisedEmoticon", UI<Image>(icons.transform, "Surprised").transform);

		expItem = HUDPrefab("HUD Item Exp");
		FloatingHUDItemExpInBattle exp = Add<FloatingHUDItemExpInBattle>(expItem.gameObject);
		GameObject expBar = UI(expItem, "Bar");
		Set(exp, "itemToHideWhenValueIs0", expBar);
		Set(exp, "slider", UI<Slider>(expBar.transform, "Slider"));
		Set(exp, "imgHP", UI<Image>(expBar.transform, "Fill"));
		Set(exp, "textLevel", Txt(expBar.transform, "Text Level"));

		killFeedItem = HUDPrefab("List Item Kill Feed");
		ListItemKillFeed kill = Add<ListItemKillFeed>(killFeedItem.gameObject);
		Set(kill, "killerText", Txt(killFeedItem, "Text Killer"));
		Set(kill, "methodImage", UI<Image>(killFeedItem, "Method"));
		Set(kill, "victimText", Txt(killFeedItem, "Text Victim"));
		Set(kill, "myColor", Color.yellow);
		Set(kill, "allyColor", Color.green);
		Set(kill, "enemyColor", Color.red);
		Set(kill, "killMethodImageList", new[] { "default", "fall", "explosion", "mine", "turret" }.Select(m => Blank("kill_" + m)).ToList());

		normalFeedItem = HUDPrefab("List Item Feed");
		Set(Add<ListItemNormalFeed>(normalFeedItem.gameObject), "normalText", Txt(normalFeedItem, "Text Feed"));
	}

	static Transform HPBar(string prefabName, bool additional)
	{
		Transform t = HUDPrefab(prefabName);
		FloatingHUDItemHP hp = Add<FloatingHUDItemHP>(t.gameObject);
		Set(hp, "isAdditional", additional);
		GameObject bar = UI(t, "Bar");
		Set(hp, "itemToHideWhenValueIs0", bar);
		Set(hp, "slider", UI<Slider>(bar.transform, "Slider"));
		Set(hp, "imgHP", UI<Image>(bar.transform, "Fill"));
		Set(hp, "textPing", Txt(t, "Text Ping"));
		return t;
	}

	/// <summary>"Character": the components in the order the code needs (CharacterState first, so a bot's id is set
	/// before the others read it), the body parts they bind and one weapon of each kind the item table names.</summary>
	static GameObject Character()
	{
		GameObject go = Engine.NewPrefab("Character");
		go.layer = LayerMask.NameToLayer("Character");
		Transform t = go.transform;
		Add<PhotonView>(go);
		CharacterState state = Add<CharacterState>(go);
		CharacterTeam team = Add<CharacterTeam>(go);
		CharacterName name = Add<CharacterName>(go);
		CharacterSkin skin = go.GetComponent<CharacterSkin>();
		CharacterHealth health = go.GetComponent<CharacterHealth>();
		CharacterMovement movement = go.GetComponent<CharacterMovement>();
		CharacterControl control = Add<CharacterControl>(go);
		CharacterInventory inventory = go.GetComponent<CharacterInventory>();
		CharacterAnimation animation = go.GetComponent<CharacterAnimation>();
		Add<CharacterStat>(go);
		CharacterExpInBattle exp = Add<CharacterExpInBattle>(go);
		Add<CharacterScore>(go);
		Add<CharacterEmoticon>(go);
		Add<CharacterPing>(go);
		CharacterAI ai = go.GetComponent<CharacterAI>();
		Add<Rigidbody>(go);
		CapsuleCollider capsule = Add<CapsuleCollider>(go);
		capsule.center = new Vector3(0, 1, 0);
		capsule.radius = 0.75f;
		capsule.height = 2;
		NavMeshAgent agent = Add<NavMeshAgent>(go);
		agent.radius = 0.75f;
		Add<PhotonTransformView>(go);
		Component[] order = { state, team, name, skin, go.GetComponent<SkinApplier>(), health, movement, control, inventory, animation };
		for (int i = order.Length - 1; i >= 0; i--)
			while (UnityEditorInternal.ComponentUtility.MoveComponentUp(order[i])) { }

		Transform visual = Child(t, "Visual").transform;
		Animator characterAnimator = Add<Animator>(visual.gameObject);
		Add<SkinnedMeshRenderer>(Child(visual, "Body"));
		Transform head = Child(visual, "Head").transform, back = Child(visual, "Back").transform;
		Set(go.GetComponent<SkinApplier>(), "headPosition", head);
		Set(go.GetComponent<SkinApplier>(), "backPosition", back);
		skin.skinApplier = go.GetComponent<SkinApplier>();
		GameObject mech = Child(t, "Mech");
		Animator mechAnimator = Add<Animator>(mech);
		mechAnimator.enabled = false;
		Add<MeshRenderer>(mech);
		Transform upperBody = Child(mech.transform, "Upper Body").transform;
		mech.SetActive(false);
		GameObject ik = Child(t, "Weapon IK");
		GameObject shield = Child(t, "Shield");
		Add<MeshRenderer>(shield);
		shield.SetActive(false);
		Set(state, "spawnEffectPrefab", spawnEffect);
		Set(state, "dyingEffectPrefab", dyingEffect);
		Set(state, "characterVisualTransform", visual);
		Set(state, "ikWeaponVisualTransform", ik);
		Set(state, "mechVisualTransform", mech);
		Set(state, "mechUpperBodyTransform", upperBody);
		Set(health, "shieldVisual", shield);
		Set(animation, "characterAnimator", characterAnimator);
		Set(animation, "mechAnimator", mechAnimator);
		Set(animation, "characterTransform", visual);
		Set(exp, "expEffect", expEffect);

		inventory.weaponList = new List<Weapon>
		{
			Weapon<WeaponRay>(t, "Default", "Rifle", rayProjectile, AttackMethod.DEFAULT, 1, 1),
			Weapon<WeaponRay>(t, "PDW_Shotgun", "Rifle", rayProjectile, AttackMethod.DEFAULT, 3, 1),
			Weapon<WeaponRay>(t, "PDW_Machinegun", "Rifle", rayProjectile, AttackMethod.DEFAULT, 1, 1),
			Weapon<WeaponPhysics>(t, "Rocket_Normal", "Bazooka", rocketProjectile, AttackMethod.EXPLOSION, 1, 3),
			Weapon<WeaponGuided>(t, "Rocket_Guided", "Bazooka", guidedProjectile, AttackMethod.EXPLOSION, 1, 3),
			Weapon<WeaponMelee>(t, "Melee_Bat", "Melee", meleeProjectile, AttackMethod.DEFAULT, 0, 3),
			Weapon<WeaponMelee>(t, "Melee_Lightsabre", "Melee", meleeProjectile, AttackMethod.DEFAULT, 0, 3),
			Weapon<WeaponMine>(t, "Mine_Normal", "Melee", null, AttackMethod.MINE, 0, 3),
			Weapon<WeaponRay>(t, "Mech_Normal", "Ranged", rayProjectile, AttackMethod.DEFAULT, 2, 1),
		};
		inventory.weaponList.Last().isMechWeapon = true;
		return go;
	}

	/// <summary>A weapon at hand height with its visual and muzzles ahead of the body (outside its collider).</summary>
	static Weapon Weapon<T>(Transform character, string name, string animation, Transform projectile, AttackMethod method,
		int muzzles, float range) where T : Weapon
	{
		GameObject go = Child(character, "Weapon " + name);
		go.transform.localPosition = new Vector3(0, 1, 0);
		T weapon = Add<T>(go);
		Set(weapon, "weaponShowName", name);
		Set(weapon, "ammoItem", name);
		Set(weapon, "animationName", animation);
		Set(weapon, "attackMethodToShow", method);
		Set(weapon, "range", range);
		GameObject visual = Child(go.transform, "Visual");
		Add<MeshRenderer>(visual);
		visual.SetActive(false);
		Set(weapon, "weaponVisual", visual.transform);
		List<Transform> muzzleList = new List<Transform>();
		for (int i = 0; i < muzzles; i++)
		{
			Transform muzzle = Child(visual.transform, "Muzzle " + i).transform;
			muzzle.localPosition = new Vector3((i - (muzzles - 1) / 2f) * 0.3f, 0.2f, 1.2f);
			muzzle.localRotation = Quaternion.Euler(0, (i - (muzzles - 1) / 2f) * 8, 0);
			muzzleList.Add(muzzle);
		}
		Set(weapon, "weaponVisualMuzzles", muzzleList);
		if (projectile != null) Set(weapon, "ProjectilePrefab", projectile);
		return weapon;
	}

	static GameObject Mine()
	{
		GameObject go = Engine.NewPrefab("Mine");
		Add<PhotonView>(go);
		Mine mine = Add<Mine>(go);
		BoxCollider trigger = Add<BoxCollider>(go);
		trigger.isTrigger = true;
		trigger.size = new Vector3(1, 2, 1);
		Add<MeshRenderer>(go);
		GameObject guide = Child(go.transform, "Guide");
		Add<MeshRenderer>(guide);
		Set(mine, "guide", guide.transform);
		Set(mine, "HitEffectPrefab", hitEffect);
		return go;
	}

	/// <summary>A prop the master spawns as a scene object: a trigger the characters touch, or a solid box.</summary>
	static GameObject Prop<T>(string name, bool trigger) where T : Component
	{
		GameObject go = Engine.NewPrefab(name);
		Add<PhotonView>(go);
		T prop = Add<T>(go);
		BoxCollider box = Add<BoxCollider>(go);
		box.isTrigger = trigger;
		Add<MeshRenderer>(go);
		Set(prop, "spawnEffectPrefab", spawnEffect);
		if (prop is Explosive)
		{
			go.layer = LayerMask.NameToLayer("Explosive");
			box.size = new Vector3(1.5f, 2, 1.5f);
			Set(prop, "explosionEffectPrefab", hitEffect);
			Set(prop, "detonatableByExplosion", true);
		}
		else if (prop is RandomItem) Set(prop, "weaponAddEffectPrefab", hitEffect);
		else Set(prop, "hpAddEffectPrefab", hitEffect);
		return go;
	}

	// ---- the Ingame scene ----

	static void Ingame()
	{
		Add<ConnectRealtimeNetworkOnStart>(Child(null, "ConnectRealtimeNetworkOnStart"));
		Child(null, "Temp Objects");
		Add<TimeController>(Child(null, "TimeController"));
		GameObject teams = Child(null, "TeamController");
		Add<PhotonView>(teams).viewID = 1;
		Add<TeamController>(teams);
		GameObject props = Child(null, "PropController");
		Add<PhotonView>(props).viewID = 2;
		Add<PropController>(props);
		SpawnController spawn = Add<SpawnController>(Child(null, "SpawnController"));
		Set(spawn, "aiCharacterHeroIDs", Resources.registered.Keys.Where(k => k.StartsWith("skin_")).OrderBy(k => k).ToList());
		Set(spawn, "itemTypesForRandomItemBox", items.Skip(1).ToList());
		Add<ScoreBoardController>(Child(null, "ScoreBoardController"));

		GameObject rig = Child(null, "Camera Rig");
		Add<FollowTargetForCamera>(rig);
		GameObject camera = Child(rig.transform, "Main Camera");
		camera.tag = "MainCamera";
		camera.transform.localPosition = new Vector3(0, 0, -5);
		camera.transform.localRotation = Quaternion.Euler(55, 0, 0);
		Add<Camera>(camera);
		GameObject listener = Child(null, "Audio Listener");
		Add<FollowTargetForAudioListener>(listener);
		Add<AudioListener>(listener);

		Transform floating = NewCanvas(null, "Floating HUD Canvas", true, 1).transform;
		UIViewFloatingHUD floatingHUD = Add<UIViewFloatingHUD>(floating.gameObject);
		Set(floatingHUD, "HUDItemHPPrefab", hpItem);
		Set(floatingHUD, "HUDItemAdditionalHPPrefab", additionalHpItem);
		Set(floatingHUD, "HUDItemNickNamePrefab", nameItem);
		Set(floatingHUD, "HUDItemEmoticonPrefab", emoticonItem);
		Set(floatingHUD, "HUDItemExpInBattlePrefab", expItem);

		Transform hud = NewCanvas(null, "HUD Canvas", true, 2).transform;
		FixedHUD(hud);
		FeedHUD(hud);
		SkillsHUD(hud);
		EmoticonHUD(hud);
		Add<PingFPS>(Txt(hud, "Text Ping").gameObject);
		Joystick(hud, "Left", "Horizontal", "Vertical", false);
		Joystick(hud, "Right", "Aim Horizontal", "Aim Vertical", true);

		GameObject status = NewCanvas(null, "Photon Status Canvas", false, 3);
		UIViewPhotonStatus photonStatus = Add<UIViewPhotonStatus>(status);
		Set(photonStatus, "textToUse", Txt(status.transform, "Text Status"));
		Set(photonStatus, "leftDesc", Txt(status.transform, "Text Move"));
		Set(photonStatus, "rightDesc", Txt(status.transform, "Text Aim"));

		PauseMenu();
		WinLose();

		GameObject fade = NewCanvas(null, "Fade Canvas", false, 50);
		Set(Add<UIViewFadeHUD>(fade), "fadeImage", UI<Image>(fade.transform, "Fade Image"));
		TutorialScenes.Ingame(hud);
	}

	static void FixedHUD(Transform hud)
	{
		UIViewFixedHUD view = Add<UIViewFixedHUD>(hud.gameObject);
		RectTransform time = UI<RectTransform>(hud, "Time");
		Set(view, "timeHUD", time);
		Set(view, "timeExplanationText", Txt(time, "Text Phase"));
		Set(view, "timeText", Txt(time, "Text Time"));
		RectTransform kda = UI<RectTransform>(hud, "KDA");
		Set(view, "kdaHUD", kda);
		Set(view, "kdaText", Txt(kda, "Text KDA"));
		RectTransform weapon = UI<RectTransform>(hud, "Weapon");
		Set(view, "weaponHUD", weapon);
		Set(view, "weaponText", Txt(weapon, "Text Weapon"));
		Set(view, "ammoText", Txt(weapon, "Text Ammo"));
		RectTransform warning = UI<RectTransform>(hud, "Warning");
		Set(view, "SecsLeft30HUD", warning);
		Set(view, "SecsLeft30Text", Txt(warning, "Text Warning"));
		RectTransform gameId = UI<RectTransform>(hud, "Game ID");
		Set(view, "gameIDHUD", gameId);
		Set(view, "gameIDText", Txt(gameId, "Text Game ID"));
		RectTransform smallGameId = UI<RectTransform>(hud, "Small Game ID");
		Set(view, "smallGameIDHUD", smallGameId);
		Set(view, "smallGameIDText", Txt(smallGameId, "Text Room"));
		RectTransform teamScore = UI<RectTransform>(hud, "Team Score");
		Set(view, "teamScoreHUD", teamScore);
		Set(view, "myTeamScoreText", Txt(teamScore, "Text My Team"));
		Set(view, "enemyTeamScoreText", Txt(teamScore, "Text Enemy Team"));
	}

	static void FeedHUD(Transform hud)
	{
		GameObject go = UI(hud, "Feed HUD");
		UIViewFeedHUD view = Add<UIViewFeedHUD>(go);
		Set(view, "feedHUD", UI<RectTransform>(go.transform, "Feed"));
		Set(view, "killFeedItemPrefab", killFeedItem);
		Set(view, "normalFeedItemPrefab", normalFeedItem);
		GameObject announce = UI(go.transform, "Announce");
		Add<HorizontalLayoutGroup>(announce);
		Add<ContentSizeFitter>(announce);
		Set(view, "announceHUD", announce);
		Set(view, "announceDeathIcon", UI<Image>(announce.transform, "Death").transform);
		Set(view, "announce1KillIcon", UI<Image>(announce.transform, "Kill 1").transform);
		Set(view, "announce2KillIcon", UI<Image>(announce.transform, "Kill 2").transform);
		Set(view, "announce3KillIcon", UI<Image>(announce.transform, "Kill 3").transform);
		GameObject box = UI(announce.transform, "Text Box");
		Add<ContentSizeFitter>(box);
		Text text = Txt(box.transform, "Text Announce");
		Add<ContentSizeFitter>(text.gameObject);
		Set(view, "announceText", text);
	}

	static void SkillsHUD(Transform hud)
	{
		GameObject go = UI(hud, "Skills HUD");
		UIViewSkillsHUD view = Add<UIViewSkillsHUD>(go);
		RectTransform skills = UI<RectTransform>(go.transform, "Skills");
		Set(view, "skillsHUD", skills);
		GridLayoutGroup carried = UI<GridLayoutGroup>(skills, "Carried");
		Set(view, "layoutCarriedSkills", carried);
		Set(view, "carriedSkills", Enumerable.Range(0, 6).Select(i => UI<Image>(carried.transform, "Skill " + i)).ToArray());
		GridLayoutGroup selecting = UI<GridLayoutGroup>(skills, "Selecting");
		Set(view, "layoutSelectingSkills", selecting);
		List<Image> images = new List<Image>();
		List<Text> names = new List<Text>();
		for (int i = 0; i < 3; i++)
		{
			int index = i;
			Button choice = Btn(selecting.transform, "Choice " + i, () => view.OnClickSelectSkill(index));
			images.Add(choice.GetComponent<Image>());
			names.Add(Txt(choice.transform, "Text Name"));
		}
		Set(view, "selectingSkills", images.ToArray());
		Set(view, "selectingSkillsName", names.ToArray());
		Set(view, "levelupTips", Txt(skills, "Text Tips"));
	}

	static void EmoticonHUD(Transform hud)
	{
		GameObject go = UI(hud, "Emoticon HUD");
		UIViewEmoticonHUD view = Add<UIViewEmoticonHUD>(go);
		Button toggle = Btn(go.transform, "Button Emoticon", view.OnEmoticonButton);
		Set(view, "emoticonButton", toggle);
		Set(view, "emoticonImage", UI<Image>(toggle.transform, "Icon"));
		Image close = UI<Image>(toggle.transform, "Close");
		close.gameObject.SetActive(false);
		Set(view, "closeImage", close);
		Button[] choices = { Btn(go.transform, "Button Happy", view.OnHappyButton), Btn(go.transform, "Button Angry", view.OnAngryButton),
			Btn(go.transform, "Button Sad", view.OnSadButton), Btn(go.transform, "Button Surprised", view.OnSurprisedButton) };
		string[] fields = { "happyButton", "angryButton", "sadButton", "surpriseButton" };
		for (int i = 0; i < choices.Length; i++)
		{
			choices[i].gameObject.SetActive(false);
			Set(view, fields[i], choices[i]);
		}
	}

	static void Joystick(Transform hud, string name, string horizontal, string vertical, bool fires)
	{
		GameObject go = UI(hud, "Joystick " + name);
		Add<UltimateJoystick>(go).joystickName = name;
		UltimateJoystickToCrossPlatformInput bridge = Add<UltimateJoystickToCrossPlatformInput>(go);
		Set(bridge, "joystickName", name);
		bridge.horizontalAxisName = horizontal;
		bridge.verticalAxisName = vertical;
		bridge.useAsButton = fires;
		bridge.buttonName = "Fire";
	}

	/// <summary>The pause menu (the menu button toggles it; the end of a battle opens it): the scoreboard and the quit items.</summary>
	static void PauseMenu()
	{
		GameObject canvas = NewCanvas(null, "Pause Menu Canvas", false, 20);
		canvas.AddComponent<AudioSource>();
		UIViewPauseMenu menu = Add<UIViewPauseMenu>(canvas);
		Transform c = canvas.transform;
		Image white = UI<Image>(c, "Whitecard");
		Set(Add<Whitecard>(white.gameObject), "imageToUse", white);
		white.gameObject.SetActive(false);
		Set(menu, "endingWhiteCard", white.gameObject);
		Button resume = Btn(c, "Button Resume", menu.HideMenu);
		Button quit = Btn(c, "Button Quit", menu.QuitIngame);
		Button quitAfter = Btn(c, "Button Quit After Game", menu.QuitIngame);
		quitAfter.gameObject.SetActive(false);
		Set(menu, "resumeButtonText", Txt(resume.transform, "Text"));
		Set(menu, "quitButtonText", Txt(quit.transform, "Text"));
		Set(menu, "quitAfterGameText", Txt(quitAfter.transform, "Text"));
		Set(menu, "itemsToHideForEnding", new List<RectTransform> { resume.GetComponent<RectTransform>(), quit.GetComponent<RectTransform>() });
		Set(menu, "itemsToShowForEnding", new List<RectTransform> { quitAfter.GetComponent<RectTransform>() });

		GameObject board = UI(c, "Scoreboard");
		UIViewScoreboard scoreboard = Add<UIViewScoreboard>(board);
		List<ListItemKDA> rows = new List<ListItemKDA>();
		for (int i = 1; i <= RealtimeNetworkManager.NumberOfPlayers; i++)
		{
			ListItemKDA row = UI<ListItemKDA>(board.transform, "Row " + i);
			Set(row, "nameText", Txt(row.transform, "Text Name"));
			Set(row, "scoreText", Txt(row.transform, "Text Score"));
			Set(row, "killsText", Txt(row.transform, "Text Kills"));
			Set(row, "deathText", Txt(row.transform, "Text Deaths"));
			Set(row, "assistsText", Txt(row.transform, "Text Assists"));
			Set(row, "myColor", Color.yellow);
			Set(row, "allyColor", Color.green);
			Set(row, "enemyColor", Color.red);
			rows.Add(row);
		}
		Set(scoreboard, "kdaItemList", rows);
	}

	/// <summary>The end-of-battle banner: one labelled group per outcome, shown by UIViewWinLose.</summary>
	static void WinLose()
	{
		GameObject canvas = NewCanvas(null, "Win Lose Canvas", false, 30);
		canvas.AddComponent<AudioSource>();
		UIViewWinLose view = Add<UIViewWinLose>(canvas);
		Set(view, "canvasGroup", Add<CanvasGroup>(canvas));
		Set(view, "backImage", UI<Image>(canvas.transform, "Back"));
		string[][] banners = { new[] { "itemsForWin", "Win" }, new[] { "itemsForLose", "Lose" }, new[] { "itemsForDraw", "Draw" },
			new[] { "itemsFor1", "1st" }, new[] { "itemsFor2", "2nd" }, new[] { "itemsFor3", "3rd" }, new[] { "itemsFor4", "4th" } };
		foreach (string[] banner in banners)
		{
			Text label = Txt(canvas.transform, "Banner " + banner[1]);
			label.text = banner[1];
			label.gameObject.SetActive(false);
			Set(view, banner[0], new List<RectTransform> { label.GetComponent<RectTransform>() });
		}
	}

	// ---- the maps ----

	/// <summary>A map: a flat ground, six character spawn points in a ring and the props' spawn points, a turret, a
	/// springboard and a door.</summary>
	static void Map()
	{
		Transform map = NewMap(new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
		for (int i = 0; i < 6; i++)
			Point(map, SpawnPoint.SpawnPointType.CHARACTER_SPAWN, Quaternion.Euler(0, i * 60, 0) * new Vector3(0, 0, 12));
		Point(map, SpawnPoint.SpawnPointType.EXPLOSIVE_BOX_SPAWN, new Vector3(-4, 0.5f, 3));
		Point(map, SpawnPoint.SpawnPointType.EXPLOSIVE_BOX_SPAWN, new Vector3(4, 0.5f, -3));
		Point(map, SpawnPoint.SpawnPointType.MEDICAL_BOX_SPAWN, new Vector3(0, 0.5f, 6));
		Point(map, SpawnPoint.SpawnPointType.RANDOM_BOX_SPAWN, new Vector3(-6, 0.5f, -6));
		Point(map, SpawnPoint.SpawnPointType.RANDOM_BOX_SPAWN, new Vector3(6, 0.5f, 6));
		Point(map, SpawnPoint.SpawnPointType.EXP_BOX_SPAWN, new Vector3(0, 0.5f, -6));

		Springboard(map, "Springboard", new Vector3(15, 0, 0), new Vector3(0, 8, -4));

		// A turret: a character standing in its zone owns it, and it shoots that character's enemies in sight.
		GameObject turret = Child(map, "Turret");
		turret.transform.position = new Vector3(0, 0, -15);
		BoxCollider zone = Add<BoxCollider>(turret);
		zone.isTrigger = true;
		zone.center = new Vector3(0, 1, 0);
		zone.size = new Vector3(3, 2, 3);
		TurretState turretState = Add<TurretState>(turret);
		Add<TurretName>(turret);
		Set(turretState, "destructionEffectPrefab", hitEffect);
		GameObject guide = Child(turret.transform, "Guide");
		Set(turretState, "guideRenderer", Add<MeshRenderer>(guide));
		GameObject head = Child(turret.transform, "Head");
		head.transform.localPosition = new Vector3(0, 1.5f, 0);
		Add<PhotonView>(head).viewID = 10;
		TurretAttackMovement attack = Add<TurretAttackMovement>(head);
		WeaponRay gun = Add<WeaponRay>(Child(head.transform, "Weapon Turret"));
		Set(gun, "weaponShowName", "Turret");
		Set(gun, "attackMethodToShow", AttackMethod.TURRET);
		Set(gun, "ProjectilePrefab", rayProjectile);
		Transform muzzle = Child(gun.transform, "Muzzle").transform;
		muzzle.localPosition = new Vector3(0, 0, 1);
		Set(gun, "weaponVisualMuzzles", new List<Transform> { muzzle });
		Set(attack, "weapon", gun);

		GameObject door = Child(map, "Door");
		door.transform.position = new Vector3(-15, 1, 0);
		BoxCollider sensor = Add<BoxCollider>(door);
		sensor.isTrigger = true;
		sensor.size = new Vector3(4, 2, 4);
		Add<Animator>(door);
		GameObject leaf = Child(door.transform, "Leaf");
		BoxCollider solid = Add<BoxCollider>(leaf);
		solid.size = new Vector3(2, 2, 0.2f);
		Set(Add<Door>(door), "colliderToModify", solid);
	}

	static void Point(Transform map, SpawnPoint.SpawnPointType type, Vector3 position)
	{
		Point(map, type + " " + map.childCount, type, position);
	}

	/// <summary>A map's root holding its ground, a solid box of the given centre and size.</summary>
	internal static Transform NewMap(Vector3 groundCenter, Vector3 groundSize)
	{
		Transform map = Child(null, "Map").transform;
		GameObject ground = Child(map, "Ground");
		ground.transform.position = groundCenter;
		Add<BoxCollider>(ground).size = groundSize;
		Add<MeshRenderer>(ground);
		return map;
	}

	internal static SpawnPoint Point(Transform map, string name, SpawnPoint.SpawnPointType type, Vector3 position)
	{
		GameObject go = Child(map, name);
		go.transform.position = position;
		SpawnPoint point = Add<SpawnPoint>(go);
		point.type = type;
		return point;
	}

	/// <summary>A springboard pad: a trigger that throws a character by the force.</summary>
	internal static Springboard Springboard(Transform map, string name, Vector3 position, Vector3 force)
	{
		GameObject go = Child(map, name);
		go.transform.position = position;
		BoxCollider pad = Add<BoxCollider>(go);
		pad.isTrigger = true;
		pad.center = new Vector3(0, 0.5f, 0);
		pad.size = new Vector3(2, 1, 2);
		Add<Animator>(go);
		Add<MeshRenderer>(go);
		Springboard springboard = Add<Springboard>(go);
		Set(springboard, "forceVector", force);
		return springboard;
	}
}
