// The tutorial battle's part of the scenes, built in code as the Unity scenes held it: in the Ingame scene the
// TutorialBattleController with its canvas (welcome card, tips, hand symbol) and the HUD parts it hides and shows;
// the tutorial map Map_00 with its TutorialBattleHelper. The map is three fields in a row along +z: the start with
// the first springboard, the field of the medical kit and the first wave with the hidden springboard, and the field
// of the robot box and the second wave; each springboard throws the player forward into the next field. Art is
// left as blank placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuild;

public static class TutorialScenes
{
	/// <summary>The springboards' push: up and forward (+z) into the next field.</summary>
	static readonly Vector3 Forward = new Vector3(0, 8, 5);

	/// <summary>Registers the tutorial map's builder.</summary>
	public static void Register()
	{
		Engine.sceneBuilders["Map_00"] = Map;
	}

	/// <summary>The controller and its canvas, in the Ingame scene whose HUD canvas is given.</summary>
	public static void Ingame(Transform hud)
	{
		TutorialBattleController controller = Add<TutorialBattleController>(Child(null, "TutorialBattleController"));
		Set(controller, "aiCharacterHeroIDs", Resources.registered.Keys.Where(k => k.StartsWith("skin_")).OrderBy(k => k).ToList());
		// Hidden through the whole tutorial: the timer, scores and room number; shown from the shooting lesson on:
		// the aiming stick and the weapon.
		Set(controller, "hideParts", new[] { "Time", "KDA", "Game ID", "Small Game ID", "Team Score", "Skills HUD", "Text Ping" }.Select(n => hud.Find(n)).ToArray());
		Set(controller, "controlParts", new[] { "Joystick Right", "Weapon" }.Select(n => hud.Find(n)).ToArray());
		// The hand symbol is placed beside the sticks, which sit at the lower corners of a 1280x720 screen.
		hud.Find("Joystick Left").position = new Vector3(160, 160, 0);
		hud.Find("Joystick Right").position = new Vector3(1120, 160, 0);
		Set(controller, "leftJoytick", hud.Find("Joystick Left"));
		Set(controller, "rightJoystick", hud.Find("Joystick Right"));

		GameObject canvas = NewCanvas(null, "Tutorial Canvas", false, 5);
		Set(controller, "tutorialCanvas", canvas.GetComponent<Canvas>());
		Set(controller, "tips", Txt(canvas.transform, "Text Tips"));
		Set(controller, "handGuideSymbol", UI<Image>(canvas.transform, "Hand Guide Symbol").transform);
		GameObject welcome = UI(canvas.transform, "Welcome");
		Set(controller, "welcome", welcome.transform);
		Add<TextLocalization>(Txt(welcome.transform, "Text Welcome").gameObject).key = "UI.Message.rookie_1_welcome";
		Button start = Btn(welcome.transform, "Button OK", controller.CloseWelcome);
		Add<TextLocalization>(Txt(start.transform, "Text").gameObject).key = "UI.Button.OK";
	}

	/// <summary>Map_00: the ground, the player's three starts (one per battle step), the kit's and the robot box's
	/// points, the two waves' points, the two springboards and the guide arrow.</summary>
	static void Map()
	{
		Transform map = IngameScenes.NewMap(new Vector3(0, -0.5f, 15), new Vector3(40, 1, 80));

		TutorialBattleHelper helper = Add<TutorialBattleHelper>(Child(map, "TutorialBattleHelper"));
		helper.playerSpawnPoint0 = IngameScenes.Point(map, "Player Start 0", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(0, 0, -18));
		helper.springboardOrigin = IngameScenes.Springboard(map, "Springboard", new Vector3(0, 0, -15), Forward);
		helper.playerSpawnPoint1 = IngameScenes.Point(map, "Player Start 1", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(0, 0, -3));
		helper.medicalSpawnPoint = IngameScenes.Point(map, "Medical Kit Point", SpawnPoint.SpawnPointType.MEDICAL_BOX_SPAWN, new Vector3(0, 0.5f, 0));
		helper.enemySpawnPointWave1 = new List<SpawnPoint>
		{
			IngameScenes.Point(map, "Wave 1 Point 0", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(-5, 0, 14)),
			IngameScenes.Point(map, "Wave 1 Point 1", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(5, 0, 14)),
		};
		helper.springboardHide = IngameScenes.Springboard(map, "Hidden Springboard", new Vector3(0, 0, 8.5f), Forward);
		helper.playerSpawnPoint2 = IngameScenes.Point(map, "Player Start 2", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(0, 0, 20.5f));
		helper.robotSpawnPoint = IngameScenes.Point(map, "Robot Box Point", SpawnPoint.SpawnPointType.RANDOM_BOX_SPAWN, new Vector3(0, 0.5f, 23.5f));
		helper.enemySpawnPointWave2 = new List<SpawnPoint>
		{
			IngameScenes.Point(map, "Wave 2 Point 0", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(-8, 0, 36)),
			IngameScenes.Point(map, "Wave 2 Point 1", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(0, 0, 38)),
			IngameScenes.Point(map, "Wave 2 Point 2", SpawnPoint.SpawnPointType.CHARACTER_SPAWN, new Vector3(8, 0, 36)),
		};
		GameObject arrow = Child(map, "Arrow Guide");
		Add<MeshRenderer>(arrow);
		helper.arrowGuide = arrow.transform;
	}
}
