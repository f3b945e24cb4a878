// The battle's props and extra HUD parts, built in code as the Unity scenes held them (called from IngameScenes):
// on each map two turrets (a pad a character stands on to claim it, a head that turns and fires a ray weapon, the
// guide ring), and on the Ingame HUD the emoticon picker and the menu button that opens the pause menu. Art is
// left as blank placeholders.
using UnityEngine;
using UnityEngine.UI;
using static SceneBuild;

public static class IngameProps
{
	/// <summary>The HUD parts: the emoticon picker (its toggle and the four choices) and the pause menu button.</summary>
	public static void Ingame(Transform hud)
	{
		GameObject go = UI(hud, "Emoticon HUD");
		UIViewEmoticonHUD view = Add<UIViewEmoticonHUD>(go);
		Button toggle = Btn(go.transform, "Button Emoticon", view.OnEmoticonButton);
		Set(view, "emoticonButton", toggle);
		Set(view, "emoticonImage", UI<Image>(toggle.transform, "Icon"));
		Image close = UI<Image>(toggle.transform, "Close");
		close.gameObject.SetActive(false);
		Set(view, "closeImage", close);
		Choice(view, "happyButton", "Button Happy", view.OnHappyButton);
		Choice(view, "angryButton", "Button Angry", view.OnAngryButton);
		Choice(view, "sadButton", "Button Sad", view.OnSadButton);
		Choice(view, "surpriseButton", "Button Surprised", view.OnSurprisedButton);

		Btn(hud, "Button Menu", GameObject.Find("Pause Menu Canvas").GetComponent<UIViewPauseMenu>().ShowMenu);
	}

	static void Choice(UIViewEmoticonHUD view, string field, string name, UnityEngine.Events.UnityAction onClick)
	{
		Button button = Btn(view.transform, name, onClick);
		button.gameObject.SetActive(false);
		Set(view, field, button);
	}

	/// <summary>The map's props beyond the spawn points: two turrets, on scene views 10 and 11.</summary>
	public static void Map(Transform map, Transform rayProjectile)
	{
		Turret(map, new Vector3(-8, 0, 14), 10, rayProjectile);
		Turret(map, new Vector3(8, 0, -14), 11, rayProjectile);
	}

	/// <summary>A turret: the pad (a trigger the claiming character stands in) with the guide ring, and the head at
	/// chest height holding the turret's ray weapon, its muzzle ahead of the pad.</summary>
	static void Turret(Transform map, Vector3 position, int viewId, Transform rayProjectile)
	{
		GameObject go = Child(map, "Turret " + viewId);
		go.transform.position = position;
		BoxCollider pad = Add<BoxCollider>(go);
		pad.isTrigger = true;
		pad.center = new Vector3(0, 0.5f, 0);
		pad.size = new Vector3(2, 1, 2);
		Add<TurretName>(go);
		TurretState state = Add<TurretState>(go);
		GameObject guide = Child(go.transform, "Guide");
		Set(state, "guideRenderer", Add<MeshRenderer>(guide));

		GameObject head = Child(go.transform, "Head");
		head.transform.localPosition = new Vector3(0, 1, 0);
		Add<PhotonView>(head).viewID = viewId;
		TurretAttackMovement movement = Add<TurretAttackMovement>(head);
		GameObject weaponObject = Child(head.transform, "Weapon Turret");
		WeaponRay weapon = Add<WeaponRay>(weaponObject);
		Set(weapon, "weaponShowName", "Turret");
		Set(weapon, "attackMethodToShow", AttackMethod.TURRET);
		Set(weapon, "ProjectilePrefab", rayProjectile);
		Transform visual = Child(weaponObject.transform, "Visual").transform;
		Add<MeshRenderer>(visual.gameObject);
		Transform muzzle = Child(visual, "Muzzle").transform;
		muzzle.localPosition = new Vector3(0, 0, 1.2f);
		Set(weapon, "weaponVisual", visual);
		Set(weapon, "weaponVisualMuzzles", new System.Collections.Generic.List<Transform> { muzzle });
		Set(movement, "weapon", weapon);
	}
}
