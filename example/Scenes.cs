// The scenes and prefabs the game's code looks up or binds, built in code as the Unity scenes and prefabs held them:
// only the objects the code finds, with the [SerializeField] references between them and the buttons' listeners;
// art is left as blank placeholders. Popups are named by their type, as the screen lists them.
using System.Collections.Generic;
using System.Linq;
using LitJson;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneBuild;

/// <summary>
/// Builds in code the prefabs and the Outgame scene. Register fills the static fields below and the
/// Resources registry first; the Outgame builder reads those fields afterwards. Every reference
/// goes through SceneBuild.Set, which throws ArgumentException when a field name is missing or a
/// value is null. A renamed field in a game type, or a child name that a Find path below no longer
/// matches, therefore fails while the scene is being built.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Set inside Register (managers and yodo1 directly, listItemBox and listItemCoin by UIPrefabs)
	/// and read by Outgame and Shop. If Outgame ran before Register, these would still be null and
	/// building the loader or the shop would throw.
	/// </summary>
	static GameObject managers, yodo1, listItemBox, listItemCoin;
	/// <summary>
	/// A single clip shared by every popup's AudioSource (see Popup). The alert popup made in
	/// Managers also takes it.
	/// </summary>
	static AudioClip click;

	/// <summary>Registers the prefabs (Resources and the managers) and the scene builders.</summary>
	public static void Register()
	{
		Engine.Batch(() =>
		{
			// Made before Managers, because Managers builds the alert through Popup, which assigns
			// this clip. Built later, the alert's AudioSource would get a null clip.
			click = new AudioClip { name = "click" };
			// Also sets listItemBox and listItemCoin, which Shop later hands to UIPopupShop as its
			// row prefabs.
			UIPrefabs();
			// Reads Config/hero_list.json from Resources.folder, so a missing or malformed file
			// makes Register throw.
			Skins();
			// The prefab root that ManagerLoader receives in Outgame. The managers are built only
			// here, not once per scene.
			managers = Managers();
			yodo1 = Engine.NewPrefab("Yodo1SDK");
			// Add rather than AddComponent, so the SDK component's serialized fields get their
			// empty values (see SceneBuild.Fill).
			Add<Yodo1U3dSDK>(yodo1);
			Add<DontDestroyOnLoad>(yodo1);
		});
		// The builder is stored under the scene name. It runs later and uses the prefabs made in
		// the block above.
		Engine.sceneBuilders["Outgame"] = Outgame;
		IngameScenes.Register();
	}

	// ---- prefabs ----

	static void UIPrefabs()
	{
		// Prefab<Image> gives a root with a RectTransform and an Image, and the registry keeps the
		// root GameObject.
		Resources.registered["Popup Back"] = Prefab<Image>("Popup Back").gameObject;
		Resources.registered["Whitecard"] = Prefab<Image>("Whitecard").gameObject;

		// UIHeroWidget and UIPropWIdget find Icon, MarkNew and MarkCoin; the hero widget's root is its button.
		Resources.registered["UI/UIHeroWidget"] = Widget("UIHeroWidget", true);
		// false: the prop widget gets no Image, Button or PersistentCall on its root, only the
		// three children.
		Resources.registered["UI/UIPropWidget"] = Widget("UIPropWidget", false);

		// ListItemMail and ListItemNotice find their children by name and add their row's listener to Background.
		GameObject mail = Prefab<RectTransform>("List Item Mail").gameObject;
		// PrefabBtn with no target leaves PersistentCall.target null, so its Awake adds nothing.
		// The only click handler is the one the row's own code attaches.
		PrefabBtn(mail.transform, "Background");
		Txt(mail.transform, "Title");
		Txt(mail.transform, "Time");
		UI<Image>(mail.transform, "Thumbnail");
		UI<Image>(mail.transform, "RedDot");
		Resources.registered["UI/List Item Mail"] = mail;
		GameObject notice = Prefab<RectTransform>("List Item Notice").gameObject;
		PrefabBtn(notice.transform, "Background");
		Txt(notice.transform, "Title");
		Resources.registered["UI/List Item Notice"] = notice;

		// The shop's rows (prefab references of UIPopupShop).
		ListItemBox box = Prefab<ListItemBox>("List Item Box");
		Set(box, "itemNameText", Txt(box.transform, "Text Name"));
		Set(box, "descImageText", Txt(box.transform, "Text Amount"));
		Set(box, "descText", Txt(box.transform, "Text Desc"));
		Set(box, "thumbnailImage", UI<Image>(box.transform, "Thumbnail"));
		// The price text is a child of the purchase button. The button's PersistentCall names this
		// box and OnPurchaseButton with no argument. Call then picks the first public method of
		// that name with zero parameters, and an Instantiate'd row calls its own ListItemBox.
		Set(box, "priceText", Txt(PrefabBtn(box.transform, "Button Purchase", box, "OnPurchaseButton").transform, "Text Price"));
		// Stored as a GameObject. Shop passes its transform to the popup as the row prefab.
		listItemBox = box.gameObject;
		ListItemCoin coin = Prefab<ListItemCoin>("List Item Coin");
		Set(coin, "itemNameText", Txt(coin.transform, "Text Name"));
		Set(coin, "descImageText", Txt(coin.transform, "Text Amount"));
		Set(coin, "descText", Txt(coin.transform, "Text Desc"));
		Set(coin, "thumbnailImage", UI<Image>(coin.transform, "Thumbnail"));
		// Same layout as the box row, but the persistent call targets the ListItemCoin.
		Set(coin, "priceText", Txt(PrefabBtn(coin.transform, "Button Purchase", coin, "OnPurchaseButton").transform, "Text Price"));
		listItemCoin = coin.gameObject;
	}

	/// <summary>
	/// Gives the new prefab root a RectTransform before T is added, so every prefab made here is a
	/// UI object. Add then fills T's serialized fields.
	/// </summary>
	static T Prefab<T>(string name) where T : Component
	{
		GameObject go = Engine.NewPrefab(name);
		go.AddComponent<RectTransform>();
		return Add<T>(go);
	}

	/// <summary>
	/// button: the root also gets an Image, a Button and a targetless PersistentCall, so clicks do
	/// nothing until code adds a listener. Icon, MarkNew and MarkCoin are made for both kinds.
	/// </summary>
	static GameObject Widget(string name, bool button)
	{
		GameObject go = Prefab<RectTransform>(name).gameObject;
		if (button)
		{
			go.AddComponent<Image>();
			go.AddComponent<Button>();
			go.AddComponent<PersistentCall>();
		}
		UI<Image>(go.transform, "Icon");
		UI<Image>(go.transform, "MarkNew");
		UI<Image>(go.transform, "MarkCoin");
		return go;
	}

	/// <summary>The skin prefabs "skin_NNN_01" of the heroes in the hero list (SkinApplier reads a Skin from the copy).</summary>
	static void Skins()
	{
		// hero_list.json is a JSON array. Each entry's CustomData is itself a JSON string, so it
		// is parsed a second time below.
		JsonData heroes = JsonMapper.ToObject(System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.folder, "Config", "hero_list.json")));
		foreach (JsonData hero in heroes)
		{
			JsonData custom = JsonMapper.ToObject((string)hero["CustomData"]);
			// skin must be a numeric string. For example "7" parses to 7 and gives "skin_007_01".
			// A non-numeric value makes int.Parse throw and stops Register.
			string name = "skin_" + int.Parse((string)custom["skin"]).ToString("D3") + "_01";
			GameObject go = Engine.NewPrefab(name);
			Skin skin = Add<Skin>(go);
			// Placeholder mesh and material named after the prefab, so whatever reads the Skin
			// from a copy finds non-null assets with a recognisable name.
			skin.mesh = new Mesh { name = name };
			skin.material = new Material((Shader)null) { name = name };
			Resources.registered[name] = go;
		}
	}

	/// <summary>ManagerLoader's prefab: the managers that live through every scene (DontDestroyOnLoad on the root).</summary>
	static GameObject Managers()
	{
		// Every manager sits on its own child named after its type, under one root that carries
		// DontDestroyOnLoad.
		GameObject root = Engine.NewPrefab("Managers");
		Add<DontDestroyOnLoad>(root);
		Transform r = root.transform;
		Add<OptionManager>(Child(r, "OptionManager"));
		SoundManager sound = Add<SoundManager>(Child(r, "SoundManager"));
		// Set rejects null, so each audio reference the SoundManager serializes gets a named
		// placeholder.
		Set(sound, "mixer", new AudioMixer { name = "Mixer" });
		Set(sound, "bgmMain", Music(sound.transform, "BGM Main"));
		Set(sound, "bgm30", Music(sound.transform, "BGM 30"));
		// Six sources "BGM Map 0" to "BGM Map 5", passed as a List<AudioSource>.
		// FieldInfo.SetValue accepts this only if the field's type is compatible with that list.
		Set(sound, "bgmForMaps", Enumerable.Range(0, 6).Select(i => Music(sound.transform, "BGM Map " + i)).ToList());
		Add<ServerNetworkManager>(Child(r, "ServerNetworkManager"));
		Add<WebRequestManager>(Child(r, "WebRequestManager"));
		// Set returns nothing, so the component is added inline and its serialized version field
		// is then set to 1.
		Set(Add<RealtimeNetworkManager>(Child(r, "RealtimeNetworkManager")), "version", 1);
		Add<AssetBundleManager>(Child(r, "AssetBundleManager"));
		Add<PlayerInfoManager>(Child(r, "PlayerInfoManager"));
		Add<SceneChangeManager>(Child(r, "SceneChangeManager"));
		Add<PurchaseManager>(Child(r, "PurchaseManager"));
		Add<SocialPlatformManager>(Child(r, "SocialPlatformManager"));
		Add<OneSDKManager>(Child(r, "OneSDKManager"));
		Add<RenvevoPurchaseManager>(Child(r, "RenvevoPurchaseManager"));
		Add<PageOpen>(Child(r, "PageOpen"));
		Add<OutLog>(Child(r, "OutLog"));
		Add<PerformanceManager>(Child(r, "PerformanceManager"));

		// UIManager finds "Loading Canvas" among its children and shows alerts through its alert popup.
		UIManager ui = Add<UIManager>(Child(r, "UIManager"));
		// Built disabled, with sorting order 100. That puts it above every other canvas made here:
		// alert 90, fade 50, tutorial 20, popups 10, main 0.
		GameObject loading = NewCanvas(ui.transform, "Loading Canvas", false, 100);
		UIViewLoading view = Add<UIViewLoading>(loading);
		Set(view, "loadingImage", UI<Image>(loading.transform, "Loading Image"));
		Set(view, "loadingLogo", UI<Image>(loading.transform, "Loading Logo"));
		// Popup makes the alert inactive and gives it the shared click source. The extra Canvas
		// with order 90 draws it above the scene's canvases but below Loading Canvas.
		UIPopupAlert alert = Popup<UIPopupAlert>(ui.transform);
		Canvas alertCanvas = alert.gameObject.AddComponent<Canvas>();
		alertCanvas.sortingOrder = 90;
		Set(alert, "showBackground", false);
		Set(alert, "contentText", Txt(alert.transform, "Text Content"));
		// Persistent calls, because the managers are a prefab: each copy's buttons call that
		// copy's alert.
		PrefabBtn(alert.transform, "Button OK", alert, "OnAcceptButton");
		Set(ui, "alertPopup", alert);
		// Stored as the button's GameObject. The Cancel button's persistent call targets the same
		// alert as OK.
		Set(ui, "alertCancelButton", PrefabBtn(alert.transform, "Button Cancel", alert, "OnCancelButton").gameObject);
		return root;
	}

	/// <summary>
	/// Each source gets its own clip named like the source, so the screen can tell the tracks
	/// apart.
	/// </summary>
	static AudioSource Music(Transform parent, string name)
	{
		AudioSource source = Add<AudioSource>(Child(parent, name));
		source.clip = new AudioClip { name = name };
		return source;
	}

	// ---- the Outgame scene ----

	static void Outgame()
	{
		// The field name managersPrefabe is used exactly as the type declares it. Set fails if it
		// changes.
		ManagerLoader loader = Add<ManagerLoader>(Child(null, "ManagerLoader"));
		Set(loader, "managersPrefabe", managers.transform);
		// yodo1 is a GameObject. If the field holds a component type, Set stores the object's
		// component of that type instead, and throws if there is none.
		Set(loader, "yodo1SDK", yodo1);
		Add<LanguageManager>(Child(null, "LanguageManager"));
		OutgameController controller = Add<OutgameController>(Child(null, "OutgameController"));

		// The hero shown on the main screen.
		GameObject character = Child(null, "Character");
		// SkinApplier on the hero's root, with a Body renderer and the Head and Back anchors as
		// children.
		SkinApplier skin = Add<SkinApplier>(character);
		Add<SkinnedMeshRenderer>(Child(character.transform, "Body"));
		Set(skin, "headPosition", Child(character.transform, "Head").transform);
		Set(skin, "backPosition", Child(character.transform, "Back").transform);

		// Sorting orders place the popups (10) above the main screen (0) and the fade (50) above
		// both. The fade canvas starts disabled.
		Transform main = NewCanvas(null, "Main Canvas", true, 0).transform;
		Transform popups = NewCanvas(null, "Popup Canvas", true, 10).transform;
		GameObject fade = NewCanvas(null, "Fade Canvas", false, 50);
		// UIViewFadeHUD sits on the fade canvas itself, with its image as a child.
		Set(Add<UIViewFadeHUD>(fade), "fadeImage", UI<Image>(fade.transform, "Fade Image"));

		// Order matters: each popup that another one references is built first. Mode select and
		// friend join come before start, levelup before result, multi boxes before inventory, the
		// mail viewer before mail, and nickname before option.
		UIPopupNickname nickname = Nickname(popups);
		UIPopupModeSelect modeSelect = ModeSelect(popups);
		UIPopupFriendJoin friendJoin = FriendJoin(popups);
		UIPopupStart start = StartPopup(popups, modeSelect, friendJoin);
		UIPopupLevelup levelup = Levelup(popups);
		UIPopupResult result = Result(popups, levelup);
		UIPopupMultiBoxesRewards multiBoxes = MultiBoxes(popups);
		UIPopupInventory inventory = Inventory(popups, multiBoxes);
		UIPopupBoxOpen boxOpen = BoxOpen(popups);
		UIPopupShop shop = Shop(popups);
		UIPopupNews news = News(popups);
		UIPopupLoginReward loginReward = LoginReward(popups);
		UIPopupPurchaseReward purchaseReward = PurchaseReward(popups);
		UIPopupNotice notice = Notice(popups);
		UIPopupMail mail = Mail(popups, MailViewer(popups));
		UIPopupCoupon coupon = Coupon(popups);
		UIPopupFeedback feedback = Feedback(popups);
		UIPopupOption option = Option(popups, nickname);

		// The main view lives on Main Canvas. Its buttons and texts are children of that canvas.
		UIViewOutgameMain view = Add<UIViewOutgameMain>(main.gameObject);
		Set(view, "uiPopupStart", start);
		Set(view, "uiPopupInventory", inventory);
		Set(view, "skinApplier", skin);
		Set(view, "coinText", Txt(main, "Text Coin"));
		Set(view, "boxText", Txt(main, "Text Box"));
		Set(view, "nickNameText", Txt(main, "Text Nickname"));
		Set(view, "levelText", Txt(main, "Text Level"));
		Set(view, "expSlider", UI<Slider>(main, "Slider Exp"));
		Set(view, "expText", Txt(main, "Text Exp"));
		// The free coin button also gets an Animator. Its Mask child is a Filled image, kept in
		// freeCoinButtonMask.
		Button freeCoin = Btn(main, "Button Free Coin", view.OnFreeCoinButton);
		Add<Animator>(freeCoin.gameObject);
		Set(view, "freeCoinButton", freeCoin.transform);
		Image freeCoinMask = UI<Image>(freeCoin.transform, "Mask");
		freeCoinMask.type = Image.Type.Filled;
		Set(view, "freeCoinButtonMask", freeCoinMask);
		Set(view, "couponButton", Btn(main, "Button Coupon", coupon.Open).transform);
		Button tieba = Btn(main, "Button Tieba", view.SkipToTieba);
		// A plain label, because the view is handed only the button's transform.
		Txt(tieba.transform, "Text").text = "Community";
		Set(view, "tiebaButton", tieba.transform);
		// BlinkNode is a CanvasGroup child of the login reward button.
		Button loginRewardButton = Btn(main, "Button Login Reward", loginReward.OpenWithValues);
		UI<CanvasGroup>(loginRewardButton.transform, "BlinkNode");
		Set(view, "loginRewardButton", loginRewardButton.transform);
		Set(view, "purchaseRewardButton", Btn(main, "Button Purchase Reward", purchaseReward.OpenWithValues).transform);
		Button newsButton = Btn(main, "Button News", view.OnNewsLinkButton);
		Set(view, "newsButton", newsButton.transform);
		Set(view, "newsImage", UI<RawImage>(newsButton.transform, "News Image"));
		Image plate = UI<Image>(main, "Info Plate");
		Set(view, "infoPlate", plate);
		Set(view, "characterNameText", Txt(plate.transform, "Text Name"));
		Set(view, "characterRankText", Txt(plate.transform, "Text Rank"));
		Set(view, "characterDescText", Txt(plate.transform, "Text Desc"));
		// Four blank plate sprites, in the order normal, rare, heroic, legendary.
		Set(view, "backPlateSprites", new List<Sprite> { Blank("plate_normal"), Blank("plate_rare"), Blank("plate_heroic"), Blank("plate_legendary") });
		Button battle = Btn(main, "Button Battle", view.OnBattleButton);
		Set(view, "battleGuideSymbol", UI(battle.transform, "Guide Symbol").transform);
		Button inventoryButton = Btn(main, "Button Inventory", view.OnClickInventoryButton);
		Set(view, "alertForInventory", UI(inventoryButton.transform, "Alert").transform);
		// Opens the shop on tab 0, the coin tab (see Shop).
		Btn(main, "Button Shop", () => controller.SkipToPopupShop(0));
		// alertMails is the Alert child under the mail button, not the button itself.
		Set(view, "alertMails", UI(Btn(main, "Button Mail", mail.OpenMailPopup).transform, "Alert").transform);
		Btn(main, "Button Notice", notice.OpenNoticePopup);
		Btn(main, "Button Option", option.Open);
		Btn(main, "Button Feedback", feedback.Open);
		Image loginMask = UI<Image>(main, "Login Mask");

		// The tutorial targets are found by path from the objects built above, and Set throws if a
		// Find returns null. For example "Tab Heroes/ListItemHero/Arrows/Right" combines the tab
		// content from Tabs, the card from HeroCard, and its Arrows and Right children. Renaming
		// any of these breaks the tutorial.
		UIPopupTutorial tutorial = Tutorial(popups,
			inventoryButton.transform,
			inventory.transform.Find("Tab Boxes/Button Open"),
			boxOpen.transform.Find("Button OK"),
			start.transform.Find("Button Ranked"),
			modeSelect.transform.Find("Button Team"),
			inventory.transform.Find("Tab Heroes/ListItemHero/Arrows/Right"));

		// The controller is wired last, once every popup it holds exists.
		Set(controller, "uiPopupResult", result);
		Set(controller, "uiPopupInventory", inventory);
		Set(controller, "uiPopupBoxOpen", boxOpen);
		Set(controller, "uiPopupShop", shop);
		Set(controller, "uiPopupNickname", nickname);
		Set(controller, "uiPopupNews", news);
		Set(controller, "uiPopupLoginReward", loginReward);
		Set(controller, "uiPopupPurchaseReward", purchaseReward);
		Set(controller, "uiPopupNotice", notice);
		Set(controller, "uiPopupTutorial", tutorial);
		Set(controller, "loginMask", loginMask);
	}

	/// <summary>A popup: named by its type, with the AudioSource UIPopup plays, inactive until opened.</summary>
	static T Popup<T>(Transform canvas) where T : Component
	{
		// Named by the type, so the screen lists popups by type. The AudioSource is added before
		// T, so it is already present when T is added.
		GameObject go = UI(canvas, typeof(T).Name);
		go.AddComponent<AudioSource>().clip = click;
		T popup = Add<T>(go);
		// Deactivated only after Add, so every popup starts hidden and shows only when opened.
		go.SetActive(false);
		return popup;
	}

	/// <summary>
	/// A scene listener, not a persistent call: each popup's Close button calls that same popup
	/// instance.
	/// </summary>
	static void CloseButton(UIPopup popup) { Btn(popup.transform, "Button Close", popup.Close); }

	static UIPopupNickname Nickname(Transform canvas)
	{
		UIPopupNickname popup = Popup<UIPopupNickname>(canvas);
		Set(popup, "textField", Field(popup.transform, "Input Name"));
		Btn(popup.transform, "Button Random", popup.OnClickBtnRandomName);
		Btn(popup.transform, "Button OK", popup.OnChangeButton);
		CloseButton(popup);
		return popup;
	}

	static UIPopupModeSelect ModeSelect(Transform canvas)
	{
		UIPopupModeSelect popup = Popup<UIPopupModeSelect>(canvas);
		// Each mode's text is the Text child of its button. The arena button calls
		// OnCultivateMatchButton.
		Set(popup, "teamDeathmatchText", Txt(Btn(popup.transform, "Button Team", popup.OnTeamDeathmatchButton).transform, "Text"));
		Set(popup, "f4aDeathmatchText", Txt(Btn(popup.transform, "Button F4A", popup.OnF4ADeathmatchButton).transform, "Text"));
		Set(popup, "arenaDeathmatchText", Txt(Btn(popup.transform, "Button Arena", popup.OnCultivateMatchButton).transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	static UIPopupFriendJoin FriendJoin(Transform canvas)
	{
		UIPopupFriendJoin popup = Popup<UIPopupFriendJoin>(canvas);
		Set(popup, "nicknameField", Field(popup.transform, "Input Room"));
		Btn(popup.transform, "Button Join", popup.OnJoinButton);
		CloseButton(popup);
		return popup;
	}

	static UIPopupStart StartPopup(Transform canvas, UIPopupModeSelect modeSelect, UIPopupFriendJoin friendJoin)
	{
		UIPopupStart popup = Popup<UIPopupStart>(canvas);
		// Ranked passes false and Friends passes true to modeSelect.OpenWithValues. Each
		// description text is the button's child.
		Set(popup, "rankDescText", Txt(Btn(popup.transform, "Button Ranked", () => modeSelect.OpenWithValues(false)).transform, "Text"));
		Set(popup, "friendDescText", Txt(Btn(popup.transform, "Button Friends", () => modeSelect.OpenWithValues(true)).transform, "Text"));
		Btn(popup.transform, "Button Join", friendJoin.Open);
		CloseButton(popup);
		return popup;
	}

	static UIPopupLevelup Levelup(Transform canvas)
	{
		UIPopupLevelup popup = Popup<UIPopupLevelup>(canvas);
		Set(popup, "newLevelText", Txt(popup.transform, "Text Level"));
		Set(popup, "rewardDescText", Txt(popup.transform, "Text Reward"));
		Btn(popup.transform, "Button OK", popup.Close);
		return popup;
	}

	static UIPopupResult Result(Transform canvas, UIPopupLevelup levelup)
	{
		UIPopupResult popup = Popup<UIPopupResult>(canvas);
		Transform p = popup.transform;
		Set(popup, "levelupPopup", levelup);
		Set(popup, "titleText", Txt(p, "Text Title"));
		List<ListItemScore> rows = new List<ListItemScore>();
		// One row per player, "Score 1" to "Score N" with N =
		// RealtimeNetworkManager.NumberOfPlayers. The number text is preset to the row's 1-based
		// index, and kdaList keeps the rows in that order.
		for (int i = 1; i <= RealtimeNetworkManager.NumberOfPlayers; i++)
		{
			ListItemScore row = UI<ListItemScore>(p, "Score " + i);
			Text num = Txt(row.transform, "Text Num");
			num.text = i.ToString();
			Set(row, "numText", num);
			Set(row, "nameText", Txt(row.transform, "Text Name"));
			Set(row, "scoreText", Txt(row.transform, "Text Score"));
			rows.Add(row);
		}
		Set(popup, "kdaList", rows);
		Set(popup, "ThumbnailDescText", Txt(p, "Text Rating Desc"));
		Set(popup, "ThumbnailRatingText", Txt(p, "Text Rating"));
		Set(popup, "ThumbnailRankText", Txt(p, "Text Rank"));
		Set(popup, "currentLevelText", Txt(p, "Text Level"));
		Set(popup, "nextLevelText", Txt(p, "Text Next Level"));
		Set(popup, "expSlider", UI<Slider>(p, "Slider Exp"));
		Set(popup, "leftEXPText", Txt(p, "Text Exp Left"));
		Set(popup, "rewardXPDesc", Txt(p, "Text XP Desc"));
		Set(popup, "rewardXPText", Txt(p, "Text XP"));
		Set(popup, "rewardCoinDesc", Txt(p, "Text Coin Desc"));
		Set(popup, "rewardCoinText", Txt(p, "Text Coin"));
		Btn(p, "Button Play Again", popup.OnClickBtnPlayAgain);
		Btn(p, "Button OK", popup.Close);
		return popup;
	}

	static UIPopupMultiBoxesRewards MultiBoxes(Transform canvas)
	{
		UIPopupMultiBoxesRewards popup = Popup<UIPopupMultiBoxesRewards>(canvas);
		// Vertical carries a ContentSizeFitter. The hero icons and the coin row are its children.
		GameObject vertical = UI(popup.transform, "Vertical");
		Add<ContentSizeFitter>(vertical);
		Set(popup, "verticalNode", vertical);
		Set(popup, "heroIconParent", UI(vertical.transform, "Heroes"));
		GameObject coins = UI(vertical.transform, "Coins");
		Add<HorizontalLayoutGroup>(coins);
		Set(popup, "textCoinParent", coins);
		Set(popup, "textCoin", Txt(coins.transform, "Text Coin"));
		Btn(popup.transform, "Button OK", popup.Close);
		return popup;
	}

	/// <summary>Tab buttons (background, text, icon; calling UITab.OnTabButton) and their contents "Tab NAME".</summary>
	static UITab Tabs(Transform popup, params string[] names)
	{
		// The tab contents are made as siblings of Tabs under the popup, named "Tab NAME", so
		// Inventory and Shop can Find them after this returns.
		UITab tab = UI<UITab>(popup, "Tabs");
		List<UITab.TabButton> buttons = new List<UITab.TabButton>();
		List<Transform> contents = new List<Transform>();
		for (int i = 0; i < names.Length; i++)
		{
			// A for loop shares one i across iterations, so each lambda captures its own copy.
			// Capturing i would make every button call OnTabButton(names.Length). With two names,
			// the buttons call 0 and 1.
			int index = i;
			Button button = Btn(tab.transform, "Tab Button " + names[i], () => tab.OnTabButton(index));
			// background is the Image that Btn added as the button's target graphic.
			buttons.Add(new UITab.TabButton { background = button.GetComponent<Image>(), text = Txt(button.transform, "Text"), icon = UI<Image>(button.transform, "Icon") });
			contents.Add(UI(popup, "Tab " + names[i]).transform);
		}
		Set(tab, "tabButtons", buttons);
		Set(tab, "tabContents", contents);
		return tab;
	}

	static UIPopupInventory Inventory(Transform canvas, UIPopupMultiBoxesRewards multiBoxes)
	{
		UIPopupInventory popup = Popup<UIPopupInventory>(canvas);
		Set(popup, "popupMultiBoxesRewards", multiBoxes);
		Set(popup, "uiTab", Tabs(popup.transform, "Heroes", "Boxes"));
		// These exist only after Tabs has run above.
		Transform heroes = popup.transform.Find("Tab Heroes"), boxes = popup.transform.Find("Tab Boxes");
		Set(popup, "alertForHeroTab", UI(popup.transform.Find("Tabs/Tab Button Heroes"), "Alert").transform);
		Set(popup, "alertForBoxTab", UI(popup.transform.Find("Tabs/Tab Button Boxes"), "Alert").transform);
		// The hero list (its content must start empty: the widgets are made on the first opening) and the pointer.
		ScrollRect list = Scroll(heroes, "Heroes");
		Set(popup, "heroesRect", list);
		Set(popup, "listParentTransform", list.content);
		Set(popup, "heroPointer", UI(heroes, "Hero Pointer"));
		// The single card sits directly under Tab Heroes, where the tutorial's heroSkinArrow path
		// finds it.
		Set(popup, "listItemHero", HeroCard(heroes, popup));
		Set(popup, "boxContent", UI(boxes, "Box"));
		Set(popup, "boxCountText", Txt(boxes, "Text Box Count"));
		Button open = Btn(boxes, "Button Open", popup.OnBoxOpenButton);
		Set(popup, "oneBoxButtonText", Txt(open.transform, "Text"));
		Set(popup, "alertForBoxButton", UI(open.transform, "Alert").transform);
		Button openMulti = Btn(boxes, "Button Open Multi", popup.OnClickButtonOpenMultiBoxes);
		Set(popup, "multiBoxesOpenButton", openMulti.gameObject);
		Set(popup, "multiBoxesButtonText", Txt(openMulti.transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	static ListItemHero HeroCard(Transform parent, UIPopupInventory inventory)
	{
		ListItemHero card = UI<ListItemHero>(parent, "ListItemHero");
		Transform c = card.transform;
		Set(card, "heroNameText", Txt(c, "Text Name"));
		Image plate = UI<Image>(c, "Rank Plate");
		Set(card, "heroRankPlate", plate);
		Set(card, "heroRankText", Txt(plate.transform, "Text Rank"));
		Set(card, "heroThumbnail", UI<Image>(c, "Thumbnail"));
		Set(card, "heroDescText", Txt(c, "Text Desc"));
		Set(card, "alert", UI(c, "Alert").transform);
		Set(card, "selectButton", Btn(c, "Button Select", card.OnSelectButton).gameObject);
		// The Selected and Not Avail buttons get empty handlers, so clicking them does nothing.
		Button selected = Btn(c, "Button Selected", () => { });
		Set(card, "selectedButton", selected.gameObject);
		Set(card, "selectedButtonText", Txt(selected.transform, "Text"));
		Button notAvail = Btn(c, "Button Not Avail", () => { });
		Set(card, "notAvailButton", notAvail.gameObject);
		Set(card, "notavailButtonText", Txt(notAvail.transform, "Text"));
		Button purchase = Btn(c, "Button Purchase", card.OnClickPurchaseButton);
		Set(card, "purchaseButton", purchase.gameObject);
		Set(card, "purchaseButtonText", Txt(purchase.transform, "Text"));
		GameObject discount = UI(purchase.transform, "Discount Mark");
		Set(card, "discountMark", discount);
		Set(card, "discountText", Txt(discount.transform, "Text"));
		// Skins: one toggle per skin of a hero (the hero itself and up to four skins), the arrows and the swipe area.
		GameObject toggles = UI(c, "Skin Toggles");
		ToggleGroup group = Add<ToggleGroup>(toggles);
		Add<CanvasGroup>(toggles);
		Set(card, "skinToggleGroup", group);
		// Five toggles, "Toggle 0" to "Toggle 4", all in the card's ToggleGroup and passed as an
		// array.
		Set(card, "skinToggles", Enumerable.Range(0, 5).Select(i => { Toggle t = Tgl(toggles.transform, "Toggle " + i); t.group = group; return t; }).ToArray());
		GameObject arrows = UI(c, "Arrows");
		Set(card, "arrowGroup", arrows);
		Set(card, "leftArrowGroup", Arrow(arrows.transform, "Left", card.OnClickLeftArrow));
		Set(card, "rightArrowGroup", Arrow(arrows.transform, "Right", card.OnClickRightArrow));
		Set(card, "sliderEventTrigger", UI<EventTrigger>(c, "Slider"));
		return card;
	}

	/// <summary>
	/// Returns the CanvasGroup added to the arrow button, which the card stores as an arrow group,
	/// not as the Button.
	/// </summary>
	static CanvasGroup Arrow(Transform parent, string name, UnityAction onClick)
	{
		Button button = Btn(parent, name, onClick);
		UI<Image>(button.transform, "Arrow");
		return Add<CanvasGroup>(button.gameObject);
	}

	static UIPopupBoxOpen BoxOpen(Transform canvas)
	{
		UIPopupBoxOpen popup = Popup<UIPopupBoxOpen>(canvas);
		UIWidgetForHero hero = UI<UIWidgetForHero>(popup.transform, "Hero");
		Set(hero, "heroNameText", Txt(hero.transform, "Text Name"));
		Image plate = UI<Image>(hero.transform, "Rank Plate");
		Set(hero, "heroRankPlate", plate);
		Set(hero, "heroRankText", Txt(plate.transform, "Text Rank"));
		Set(hero, "heroThumbnail", UI<Image>(hero.transform, "Thumbnail"));
		Set(hero, "heroDescText", Txt(hero.transform, "Text Desc"));
		Set(popup, "heroItem", hero);
		Set(popup, "infoText", Txt(popup.transform, "Text Info"));
		GameObject compensation = UI(popup.transform, "Compensation");
		Set(popup, "compensationBackground", compensation);
		Set(popup, "compensationAmountText", Txt(compensation.transform, "Text Amount"));
		// btnText is the OK button's Text child, and OnClickBtnOK is its handler.
		Set(popup, "btnText", Txt(Btn(popup.transform, "Button OK", popup.OnClickBtnOK).transform, "Text"));
		return popup;
	}

	static UIPopupShop Shop(Transform canvas)
	{
		UIPopupShop popup = Popup<UIPopupShop>(canvas);
		// Tab 0: coin packs (real money); tab 1: box packs (coins).
		Set(popup, "uiTab", Tabs(popup.transform, "Coins", "Boxes"));
		// Found by the name Tabs gave it. The list's content starts empty, like the inventory's.
		ScrollRect coins = Scroll(popup.transform.Find("Tab Coins"), "List");
		Set(popup, "coinRect", coins);
		Set(popup, "coinListParentTransform", coins.content);
		// The row prefabs come from UIPrefabs, so Register has to run before this scene is built.
		Set(popup, "listItemCoinPrefab", listItemCoin.transform);
		ScrollRect boxes = Scroll(popup.transform.Find("Tab Boxes"), "List");
		Set(popup, "boxRect", boxes);
		Set(popup, "boxListParentTransform", boxes.content);
		Set(popup, "listItemBoxPrefab", listItemBox.transform);
		Set(popup, "noItemText", Txt(popup.transform, "Text No Item"));
		Button restore = Btn(popup.transform, "Button Restore", popup.OnClickRestore);
		// BasicButton is added with Add, so its serialized fields get empty values too.
		Set(popup, "restoreBtn", Add<BasicButton>(restore.gameObject));
		// Six blank icons, coin_pack_1 to coin_pack_6.
		Set(popup, "icons", Enumerable.Range(1, 6).Select(i => Blank("coin_pack_" + i)).ToArray());
		CloseButton(popup);
		return popup;
	}

	static UIPopupNews News(Transform canvas)
	{
		UIPopupNews popup = Popup<UIPopupNews>(canvas);
		Set(popup, "newsImage", UI<RawImage>(Btn(popup.transform, "Button Link", popup.OnLinkButton).transform, "News Image"));
		CloseButton(popup);
		return popup;
	}

	static UIPopupLoginReward LoginReward(Transform canvas)
	{
		UIPopupLoginReward popup = Popup<UIPopupLoginReward>(canvas);
		// Members reachable from here are assigned directly, and the others go through Set by
		// reflection.
		popup.coinSprite = Blank("reward_coin");
		popup.boxSprite = Blank("reward_box");
		popup.textDesc = Txt(popup.transform, "Text Desc");
		// Eight slots named "Reward 1" to "Reward 8". Each handler gets the 0-based slot (0 to 7),
		// captured per iteration as in Tabs.
		GameObject[] items = new GameObject[8];
		for (int i = 0; i < items.Length; i++)
		{
			int slot = i;
			items[i] = Btn(popup.transform, "Reward " + (i + 1), () => popup.OnClickReward(slot)).gameObject;
			UI<Image>(items[i].transform, "Icon");
			Txt(items[i].transform, "Text Name");
			Txt(items[i].transform, "Text Day");
			UI<Image>(items[i].transform, "Mask");
			UI<Image>(items[i].transform, "Guide Mark");
		}
		Set(popup, "rewardItems", items);
		CloseButton(popup);
		return popup;
	}

	static UIPopupPurchaseReward PurchaseReward(Transform canvas)
	{
		UIPopupPurchaseReward popup = Popup<UIPopupPurchaseReward>(canvas);
		Set(popup, "heroNameText", Txt(popup.transform, "Text Name"));
		Set(popup, "heroRankText", Txt(popup.transform, "Text Rank"));
		Set(popup, "heroDescText", Txt(popup.transform, "Text Desc"));
		Button button = Btn(popup.transform, "Button", popup.OnClick);
		Set(popup, "btn", button.gameObject);
		Set(popup, "btnText", Txt(button.transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	/// <summary>
	/// Puts a DynamicScrollView on the ScrollRect's own object and points it at that rect and its
	/// content.
	/// </summary>
	static DynamicScrollView ScrollList(Transform parent)
	{
		ScrollRect scroll = Scroll(parent, "List");
		DynamicScrollView view = Add<DynamicScrollView>(scroll.gameObject);
		view.scrollRect = scroll;
		view.content = scroll.content;
		return view;
	}

	static UIPopupNotice Notice(Transform canvas)
	{
		UIPopupNotice popup = Popup<UIPopupNotice>(canvas);
		popup.scrollView = ScrollList(popup.transform);
		ScrollRect content = Scroll(popup.transform, "Content Scroll");
		Set(popup, "contentScrollRect", content);
		Set(popup, "textContentTitle", Txt(content.content, "Text Title"));
		Set(popup, "textContent", Txt(content.content, "Text Content"));
		RawImage image = UI<RawImage>(content.content, "Image");
		Add<LayoutElement>(image.gameObject);
		Set(popup, "img", image);
		// A 1×1 placeholder texture stands in for the loading image.
		Set(popup, "loadingImg", new Texture2D(1, 1) { name = "loading" });
		// The URL button gets an empty handler.
		Button url = Btn(popup.transform, "Button Url", () => { });
		Set(popup, "btnUrl", url);
		Set(popup, "btnUrlText", Txt(url.transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	static UIPopupMailViewer MailViewer(Transform canvas)
	{
		UIPopupMailViewer popup = Popup<UIPopupMailViewer>(canvas);
		Transform p = popup.transform;
		Set(popup, "title", Txt(p, "Text Title"));
		ScrollRect content = Scroll(p, "Content Scroll");
		Set(popup, "contentScrollRect", content);
		Set(popup, "content", Txt(content.content, "Text Content"));
		Set(popup, "titleReward", Txt(p, "Text Reward Title"));
		GameObject coinsAndBoxes = UI(p, "Reward Coins And Boxes");
		Set(popup, "rewardCoinsAndBoxes", coinsAndBoxes);
		Image coin = UI<Image>(coinsAndBoxes.transform, "Image Coin");
		Set(popup, "imgCoin", coin);
		Set(popup, "textCoin", Txt(coin.transform, "Text"));
		Image box = UI<Image>(coinsAndBoxes.transform, "Image Box");
		Set(popup, "imgBox", box);
		Set(popup, "textBox", Txt(box.transform, "Text"));
		GameObject heroes = UI(p, "Reward Heroes");
		Set(popup, "rewardHeroes", heroes);
		Set(popup, "heroIconParent", UI(heroes.transform, "Icons"));
		Set(popup, "btnContent", Txt(Btn(p, "Button", popup.OnClickBtn).transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	static UIPopupMail Mail(Transform canvas, UIPopupMailViewer viewer)
	{
		UIPopupMail popup = Popup<UIPopupMail>(canvas);
		popup.mailViewer = viewer;
		popup.scrollView = ScrollList(popup.transform);
		popup.spMailRead = Blank("mail_read");
		popup.spMailUnread = Blank("mail_unread");
		Text empty = Txt(popup.transform, "Text Empty");
		// The empty-list text gets a TextLocalization keyed "UI.Mail.Empty".
		Add<TextLocalization>(empty.gameObject).key = "UI.Mail.Empty";
		Set(popup, "imgEmptyHint", empty);
		Set(popup, "btnContent", Txt(Btn(popup.transform, "Button All", popup.OnClickBtn).transform, "Text"));
		CloseButton(popup);
		return popup;
	}

	static UIPopupCoupon Coupon(Transform canvas)
	{
		UIPopupCoupon popup = Popup<UIPopupCoupon>(canvas);
		Set(popup, "textField", Field(popup.transform, "Input Code"));
		Btn(popup.transform, "Button OK", popup.OnAcceptButton);
		CloseButton(popup);
		return popup;
	}

	static UIPopupFeedback Feedback(Transform canvas)
	{
		UIPopupFeedback popup = Popup<UIPopupFeedback>(canvas);
		Set(popup, "contactField", Field(popup.transform, "Input Contact"));
		Set(popup, "contentField", Field(popup.transform, "Input Content"));
		Btn(popup.transform, "Button OK", popup.OnAcceptButton);
		CloseButton(popup);
		return popup;
	}

	static UIPopupOption Option(Transform canvas, UIPopupNickname nickname)
	{
		UIPopupOption popup = Popup<UIPopupOption>(canvas);
		Transform p = popup.transform;
		Set(popup, "guestWarning", UI(p, "Guest Warning"));
		Set(popup, "socialStatus", UI(p, "Social Status"));
		Set(popup, "nickName", Txt(Btn(p, "Button Nickname", nickname.OpenAction).transform, "Text"));
		Set(popup, "versionInfoText", Txt(Btn(p, "Button Version", popup.OutLogSwitch).transform, "Text"));
		Set(popup, "userID", Field(p, "Input User ID"));
		Btn(p, "Button User ID", popup.OnClickBtnID);
		Btn(p, "Button Bind", popup.BindAccount);
		Toggle sound = Tgl(p, "Toggle Sound"), bgm = Tgl(p, "Toggle BGM"), vibration = Tgl(p, "Toggle Vibration");
		// The toggles' new value is dropped, because the popup's handlers take no argument.
		sound.onValueChanged.AddListener(on => popup.OnSoundToggle());
		bgm.onValueChanged.AddListener(on => popup.OnBGMToggle());
		vibration.onValueChanged.AddListener(on => popup.OnVibrationToggle());
		Set(popup, "soundToggle", sound);
		Set(popup, "bgmToggle", bgm);
		Set(popup, "vibrationToggle", vibration);
		Dropdown language = UI<Dropdown>(p, "Dropdown Language");
		language.captionText = Txt(language.transform, "Label");
		// Dropdown listeners receive the selected option index.
		language.onValueChanged.AddListener(popup.OnLangguageDropDown);
		Set(popup, "langugateDropDown", language);
		Dropdown server = UI<Dropdown>(p, "Dropdown Server");
		server.captionText = Txt(server.transform, "Label");
		// One option per name of OptionManager.ServerModeType, in the order Enum.GetNames returns
		// them. The language dropdown gets no options here.
		server.AddOptions(System.Enum.GetNames(typeof(OptionManager.ServerModeType)).ToList());
		server.onValueChanged.AddListener(popup.OnServerDropDown);
		Set(popup, "serverDropDown", server);
		CloseButton(popup);
		return popup;
	}

	/// <summary>The tutorial overlay (a plain MonoBehaviour on its own canvas above the popups): the highlight mask, one arrow rect per
	/// step and the button each points at.</summary>
	static UIPopupTutorial Tutorial(Transform canvas, Transform inventory, Transform openBox, Transform useHero, Transform battleSelect, Transform modeSelect, Transform heroSkinArrow)
	{
		// Its own canvas with order 20 draws it above Popup Canvas (10) and below Fade Canvas
		// (50).
		GameObject go = UI(canvas, "UIPopupTutorial");
		go.AddComponent<Canvas>().sortingOrder = 20;
		UIPopupTutorial tutorial = Add<UIPopupTutorial>(go);
		GuideHighlightMask mask = UI<GuideHighlightMask>(go.transform, "Mask");
		Set(tutorial, "mask", mask);
		// Field names are built from these strings. For example "openBox" sets openBoxRef and
		// openBoxRect, and Set throws if the tutorial declares no such field. steps and targets
		// must stay the same length and in the same order.
		string[] steps = { "inventory", "openBox", "useHero", "battleSelect", "modeSelect", "heroSkinArrow" };
		Transform[] targets = { inventory, openBox, useHero, battleSelect, modeSelect, heroSkinArrow };
		for (int i = 0; i < steps.Length; i++)
		{
			Set(tutorial, steps[i] + "Ref", targets[i]);
			Set(tutorial, steps[i] + "Rect", UI(go.transform, "Arrow " + steps[i]));
		}
		// The mask's arrow starts on the first step's rect, "Arrow inventory", which the loop
		// above created.
		mask.arrow = go.transform.Find("Arrow inventory").GetComponent<RectTransform>();
		Set(tutorial, "guideSymbol", UI(mask.arrow, "Guide Symbol"));
		// Deactivated last, once all its references are set, so the tutorial starts hidden.
		go.SetActive(false);
		return tutorial;
	}
}
