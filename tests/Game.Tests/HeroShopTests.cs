/*
 * Drives the out-of-battle screens through Host steps and checks what they leave behind: the
 * screen dump, PlayerPrefs, the server's players.json, scene objects and the static AndroidPlugin
 * payment log. Most tests reach the main screen as Ann through StartNamed and then tap through
 * popups in the order the screens allow. Screen strips carriage returns so that expected text
 * joined with "\n" matches, Shown tests whether a path is active, and Private reads non-public
 * fields by reflection. Dispose stops the host and restores the shared payCode so that each test
 * starts from the same payment answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Helpers;

// The out-of-battle jobs on heroes, skins, boxes, the shop, purchases and the way into a battle, run as the
// example runs them: a new player (no tutorial) against the stand-in server in-process.
public class HeroShopTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own empty folder and with it
	/// a fresh save and server state.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "heroshop-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// payCode is static and some tests set it to 42 or 31. Restoring 33 here keeps the
		// "payment not made(33)" alert true whatever order the tests run in.
		AndroidPlugin.payCode = 33;
		Host.Stop();
	}

	static string Screen() { return Host.Screen().Replace("\r", ""); }

	/// <summary>
	/// GameObject.Find returns only active objects, so this tells whether that path is shown right
	/// now.
	/// </summary>
	static bool Shown(string path) { return GameObject.Find(path) != null; }

	static T Private<T>(object owner, string field)
	{
		// Looks the field up on the runtime type with Instance | NonPublic. A missing name makes
		// GetValue throw instead of returning a default.
		return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
	}

	[Fact]
	public void HeroesAreListedSkinsBoughtAndSelectedAndTheMainScreenFollows()
	{
		StartNamed(data);
		// A new player starts with 300 coins, one box, level 1 at 0 of 100 exp, and the soldier
		// selected.
		Assert.Contains("Text Coin: 300\n  Text Box: 1\n  Text Nickname: Ann\n  Text Level: 1\n  Text Exp: (0/100)\n  News Image: [picture 2x2]\n  Text Name: Soldier\n", Screen());
		Assert.True(Shown("Main Canvas/Button Mail/Alert"));

		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		UIPopupInventory inventory = UnityEngine.Object.FindObjectOfType<UIPopupInventory>();
		// Sorting the widgets by sibling index gives their on-screen order, and only the hero ids
		// are kept.
		List<string> order = Private<Dictionary<string, UIHeroWidget>>(inventory, "allHeroWidgets")
			.OrderBy(w => w.Value.propObj.transform.GetSiblingIndex()).Select(w => w.Key).ToList();
		Assert.Equal(new[] { "hero_001_soldier", "hero_202_android", "hero_201_scientist" }, order.Take(3));
		Assert.Equal("hero_002_medic", order.Last());

		// The desert skin costs 800: too few coins leads to the shop's coin tab.
		Host.Step("ListItemHero.OnClickRightArrow");
		// Two right presses from the soldier: the arctic skin, then the desert skin.
		Host.Step("ListItemHero.OnClickRightArrow");
		Assert.Contains("Text Name: Soldier (Desert)", Screen());
		Host.Step("ListItemHero.OnClickPurchaseButton");
		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.True(Shown("Popup Canvas/UIPopupShop/Tab Coins"));
		Host.Step("UIPopupShop.Close");

		// The coupon adds 500 coins. The 500-coin arctic skin then leaves the balance at 300 + 500
		// - 500 = 300, as asserted below.
		Host.Step("UIPopupCoupon.Open");
		Host.Step("input UIPopupCoupon.textField WELCOMECOINS2024");
		Host.Step("UIPopupCoupon.OnAcceptButton");
		Host.Step("UIPopupAlert.OnAcceptButton");
		// One left press from the desert skin goes back to the arctic skin.
		Host.Step("ListItemHero.OnClickLeftArrow");
		Assert.Contains("Text: 500 coins", Screen());
		Host.Step("ListItemHero.OnClickPurchaseButton");
		Assert.Contains("ALERT: This costs 500 coins. Continue?", Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Contains("ALERT: You got a new hero Soldier (Arctic)", Screen());
		Assert.Contains("Text Coin: 300\n", Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");

		Host.Step("ListItemHero.OnSelectButton");
		Assert.Contains("Text Name: Soldier (Arctic)\n  Text Rank: Normal\n== Popup Canvas ==", Screen());
		Assert.Equal("hero_901_soldier_arctic", PlayerPrefs.GetString("hero_selected_hero"));
		Assert.Equal("skin_901_01", GameObject.Find("Character/Body").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);

		// The server is gone: selecting the soldier again fails and keeps the skin.
		Host.server.Stop();
		// Left from arctic returns to the plain soldier. The select needs the stopped server, so
		// it fails.
		Host.Step("ListItemHero.OnClickLeftArrow");
		Host.Step("ListItemHero.OnSelectButton");
		Assert.Contains("ALERT: Selected Hero Failed", Screen());
		// A failed select leaves the saved choice, and the skin, as they were.
		Assert.Equal("hero_901_soldier_arctic", PlayerPrefs.GetString("hero_selected_hero"));
	}

	[Fact]
	public void SkinsMissingFromTheListOrPastTheTogglesAreLeftOut()
	{
		StartNamed(data);
		// The list is changed in place, so the inventory opened below sees the added heroes and
		// skin ids.
		List<HeroModel> heroes = ServerNetworkManager.Instance.HeroList;
		HeroModel soldier = heroes.Find(h => h.heroID == "hero_001_soldier");
		List<string> skins = soldier.AllSkinId.ToList();
		skins.Add("hero_999_soldier_unknown");
		for (int i = 4; i <= 6; i++)
		{
			// hero_904 to hero_906, each a 500-coin skin with skinID 900 + i.
			heroes.Add(new HeroModel { heroID = "hero_90" + i + "_soldier_extra", rank = "hero_normal", skinID = 900 + i, HeroIsSkin = true, BuyTypeKey = 2, BuyTypeValue = "500" });
			skins.Add("hero_90" + i + "_soldier_extra");
		}
		soldier.AllSkinId = skins.ToArray();

		// Five toggles: the soldier, its two skins and the first two extra skins; the unknown skin is left out.
		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		ListItemHero card = UnityEngine.Object.FindObjectOfType<ListItemHero>();
		Assert.Contains("Text Name: Soldier\n", Screen());
		// The card is built and loading has finished even though one skin id has no hero.
		Assert.False(UIManager.Instance.IsCanvasShowing("Loading Canvas"));
		// Five presses end on hero_905, the last of the five toggles. Neither hero_906 nor the
		// unknown id is reached.
		for (int i = 0; i < 5; i++) Host.Step("ListItemHero.OnClickRightArrow");
		Assert.Equal("hero_905_soldier_extra", Private<HeroModel>(card, "referencedHero").heroID);
	}

	[Fact]
	public void BoxesAreBoughtWithCoinsAndOpenedOneOrSeveral()
	{
		StartNamed(data);
		Host.Step("UIViewOutgameMain.OpenInventoryWithTabID:1");
		Assert.Contains("Text Box Count: Boxes: 1", Screen());
		Host.Step("UIPopupInventory.OnBoxOpenButton");
		string screen = Screen();
		int coins = ServerNetworkManager.Instance.Coin;
		// A new hero leaves the coins at 300. A duplicate is paid out instead, so any coins above
		// 300 are that payout.
		if (screen.Contains("Text Info: New hero!"))
			Assert.Equal(300, coins);
		else
			Assert.Contains("Text Amount: You received " + (coins - 300) + " coins instead.", screen);
		Assert.Contains("Text Box: 0\n", screen);
		Host.Step("UIPopupBoxOpen.OnClickBtnOK");

		// No box left: the shop opens on its box tab, built from the server's store lists.
		Host.Step("UIPopupInventory.OnBoxOpenButton");
		Assert.True(Shown("Popup Canvas/UIPopupShop/Tab Boxes"));
		Assert.False(Shown("Popup Canvas/UIPopupInventory"));
		// Three box items on the box tab and three coin items on the coin tab.
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ListItemBox>().Length);
		Host.Step("UIPopupShop.OpenWithValues:0");
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ListItemCoin>().Length);

		Host.Step("UIPopupShop.OpenWithValues:1");
		// box10 costs more than the player has, so only the shop prompt appears.
		Host.Step("UIPopupShop.OnPurchaseBox:box10");
		Assert.Contains("ALERT: Not enough coins. Go to the shop?", Screen());
		Host.Step("UIPopupAlert.OnCancelButton");
		// Each pass buys one box. Coins down by 200 after two passes means 100 a box, and the
		// count goes from 0 to 2.
		for (int i = 0; i < 2; i++)
		{
			Host.Step("UIPopupShop.OpenWithValues:1");
			Host.Step("ListItemBox.OnPurchaseButton");
			Assert.Contains("ALERT: Buy 1 box?", Screen());
			Host.Step("UIPopupAlert.OnAcceptButton");
			Assert.Contains("ALERT: Purchase complete! You received 1 boxes.", Screen());
			Host.Step("UIPopupAlert.OnAcceptButton");
		}
		Assert.Contains("Text Coin: " + (coins - 200) + "\n  Text Box: 2\n", Screen());
		Assert.True(Shown("Popup Canvas/UIPopupInventory/Tab Boxes"));
		Assert.False(Shown("Popup Canvas/UIPopupShop"));

		// Opening both boxes at once shows one active hero icon per box.
		Host.Step("UIPopupInventory.OnClickButtonOpenMultiBoxes");
		UIPopupMultiBoxesRewards rewards = UnityEngine.Object.FindObjectOfType<UIPopupMultiBoxesRewards>();
		Transform icons = rewards.transform.Find("Vertical/Heroes");
		Assert.Equal(2, icons.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		// Coins gained beyond the post-purchase balance. This is positive only when a duplicate
		// hero was converted.
		int paid = ServerNetworkManager.Instance.Coin - (coins - 200);
		Assert.Equal(paid > 0, Screen().Contains("Text Coin: Duplicate heroes converted to " + paid + " coins."));
		List<Transform> shown = icons.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
		// Each icon shows exactly one of its two marks, coin or new.
		Assert.All(shown, t => Assert.NotEqual(t.Find("MarkCoin").gameObject.activeSelf, t.Find("MarkNew").gameObject.activeSelf));
		Assert.Equal(paid > 0, shown.Any(t => t.Find("MarkCoin").gameObject.activeSelf));
		Assert.Contains("Text Box Count: Boxes: 0", Screen());
	}

	[Fact]
	public void RealMoneyPurchasesOnAndroidAreAnsweredUnpaidAndAFailedCheckKeepsTheOrder()
	{
		StartNamed(data);
		Host.Step("UIPopupShop.OpenWithValues:0");
		System.Threading.Thread.Sleep(1000); // the shop takes taps a second (of the clock) after it is made
		Host.Step("ListItemCoin.OnPurchaseButton");
		// The plugin records the attempt: product coins60 for "600".
		Assert.Contains("ALERT: payment not made(33)", Screen());
		Assert.Equal("coins60", AndroidPlugin.payments.Last()["productId"]);
		Assert.Equal("600", AndroidPlugin.payments.Last()["money"]);
		Host.Step("UIPopupAlert.OnAcceptButton");
		Host.Step("UIPopupShop.Close");

		Host.Step("UIViewOutgameMain.OnClickInventoryButton");
		// The second widget in the inventory's order is the Android hero, priced in real money.
		Host.Step("click HeroWidget_1");
		Assert.Contains("Text Name: Android", Screen());
		Assert.Contains("Text: ￥30.00", Screen());
		// With 42 the purchase ends with no alert at all.
		AndroidPlugin.payCode = 42;
		Host.Step("ListItemHero.OnClickPurchaseButton");
		Assert.Equal("pack_hero_202_android", AndroidPlugin.payments.Last()["productId"]);
		Assert.DoesNotContain("ALERT", Screen());

		// Paid on the device but not on the server: the check fails, the order is kept, then reported.
		AndroidPlugin.payCode = 31;
		Host.Step("ListItemHero.OnClickPurchaseButton");
		string order = AndroidPlugin.payments.Last()["orderNo"];
		Assert.Contains("ALERT: We could not verify your purchase (order " + order + ")", Screen());
		// The unverified order number is kept under LostOrder. Accepting the alert reports it to
		// the server, clears the key and leaves the hero unowned.
		Assert.Equal(order, PlayerPrefs.GetString("LostOrder"));
		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
		Assert.Contains("\"reported\": true", File.ReadAllText(Path.Combine(data, "server", "players.json")));
		Assert.False(ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == "hero_202_android").isPossessed);
	}

	[Fact]
	public void OnIPhoneTheStoreIsUnityIapAndAdsWaitForTheirCoolDown()
	{
		StartNamed(data, RuntimePlatform.IPhonePlayer);
		// On iPhone the purchase manager is already set up by the time the main screen shows.
		Assert.True(PurchaseManager.Instance.IsInited);
		Host.Step("UIPopupShop.OpenWithValues:0");
		Assert.True(Shown("Popup Canvas/UIPopupShop/Button Restore"));
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ListItemCoin>().Length);
		System.Threading.Thread.Sleep(1000);
		Host.Step("ListItemCoin.OnPurchaseButton");
		Assert.Contains("ALERT: Purchase of coins60 failed: UserCancelled", Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Host.Step("UIPopupShop.OnClickRestore");
		Assert.Contains("ALERT: Could not restore your purchases.", Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Host.Step("UIPopupShop.Close");

		Assert.True(Shown("Main Canvas/Button Free Coin"));
		// Stores the current time as the last ad view and makes the main view read it again before
		// the free-coin tap.
		PlayerPrefs.SetString("ViewAdsTimestamp", DateTime.Now.ToString());
		Host.Step("UIViewOutgameMain.RefreshViewAdsTimestamp");
		Host.Step("UIViewOutgameMain.OnFreeCoinButton");
		Assert.Contains("ALERT: No videos are available right now. Please try again later.", Screen());
	}

	[Fact]
	public void TheEditorCarriesOnAsLoggedInAndReadsItsConfigFromResources()
	{
		// Started as the editor, the game still asks for a nickname, and the hero list comes out
		// at nine entries.
		Host.Start(RuntimePlatform.WindowsEditor, null, data, false);
		Assert.Contains("[UIPopupNickname]", Screen());
		Assert.Equal(9, ServerNetworkManager.Instance.HeroList.Count);
	}

	[Fact]
	public void BattleEntryHandsTheRoomJoinModeAndModeToTheIngameScene()
	{
		List<string> loads = new List<string>();
		// Wraps the Ingame builder registered at that moment so each load logs "room joinMode
		// mode" before the scene is built. It is called again after each Host.Start.
		Action watch = () =>
		{
			Action ingame = Engine.sceneBuilders["Ingame"];
			Engine.sceneBuilders["Ingame"] = () =>
			{
				RealtimeNetworkManager n = RealtimeNetworkManager.Instance;
				loads.Add((n.CurrentRoomName ?? "null") + " " + n.JoinMode + " " + n.GameplayMode);
				ingame();
			};
		};
		StartNamed(data);
		watch();
		Host.Step("UIViewOutgameMain.OnBattleButton");
		// A new player's first Battle tap shows the start popup with the tutorial, its arrow on
		// the battle choice.
		Assert.Contains("[UIPopupStart]\n    Text: Ranked Match\n    Text: Play with Friends\n  [UIPopupTutorial]", Screen());
		Assert.Equal("Arrow battleSelect", UnityEngine.Object.FindObjectOfType<GuideHighlightMask>().arrow.name);
		Host.Step("UIPopupModeSelect.OpenWithValues:False");
		Assert.Equal("Arrow modeSelect", UnityEngine.Object.FindObjectOfType<GuideHighlightMask>().arrow.name);
		// Opening mode select moves the saved tutorial step to 1.
		Assert.Equal(1, PlayerPrefs.GetInt("BattleSelectTutorialStep"));
		// A ranked match logs no room name, JoinMode True and TEAM_ARENA.
		Host.Step("UIPopupModeSelect.OnCultivateMatchButton");
		Assert.Equal("Ingame", SceneManager.GetActiveScene().name);

		Host.Start(RuntimePlatform.Android, null, data, false);
		watch();
		// Play-with-friends with a mode logs a six-digit server room name and JoinMode False.
		Host.Step("UIPopupModeSelect.OpenWithValues:True");
		Host.Step("UIPopupModeSelect.OnF4ADeathmatchButton");

		Host.Start(RuntimePlatform.Android, null, data, false);
		watch();
		Host.Step("UIPopupFriendJoin.Open");
		// An empty nickname is rejected with no scene load. Wolf7 is then used as the room name
		// with mode UNSET.
		Host.Step("UIPopupFriendJoin.OnJoinButton");
		Assert.Contains("ALERT: Please enter a nickname of at least 2 letters or digits.", Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Host.Step("input UIPopupFriendJoin.nicknameField Wolf7");
		Host.Step("UIPopupFriendJoin.OnJoinButton");

		// Three loads in all, so the rejected join loaded nothing.
		Assert.Equal(3, loads.Count);
		Assert.Equal("null True TEAM_ARENA", loads[0]);
		Assert.Matches("^\\d{6} False F4A_DEATHMATCH$", loads[1]);
		Assert.Equal("Wolf7 True UNSET", loads[2]);
	}
}
