/*
 * Drives the out-of-game screens step by step through Host, which starts a player, runs named UI
 * actions and input, and prints the scene as text that each test matches against expected lines.
 * Some tests read or rewrite the server's players.json in their own data folder, either to set up
 * state or to check what was saved. Some restart Host to check what survives a relaunch. Static
 * values that tests change are put back in Dispose: the platform account, channel, pay order and
 * app version. Coin amounts in the asserts start from a new player's 300 coins.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Helpers;

// The out-of-battle jobs of the account, options, mail, notices, news, rewards, coupon, feedback and debug console,
// run as the example runs them: a named player on a phone against the stand-in server in-process.
public class AccountTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own empty folder and no
	/// saved server or player state leaks between tests.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "account-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Stops the host first, then restores the statics that some tests overwrite. Without this, a
	/// later test could start with no platform account, the other channel, a pay order or the old
	/// app version.
	/// </summary>
	public void Dispose()
	{
		Host.Stop();
		Social.account = "standin-player";
		AndroidPlugin.channel = "standin";
		AndroidPlugin.payOrder = null;
		Application.version = "1.0.0";
	}

	/// <summary>
	/// Runs the steps in order and stops at the first one that throws, so a failing step never lets
	/// later steps act on a half-changed screen.
	/// </summary>
	static void Steps(params string[] steps) { foreach (string step in steps) Host.Step(step); }

	static AudioMixer Mixer()
	{
		// The mixer is a private instance field, so it is read by reflection from the first
		// SoundManager that Find returns. Renaming that field breaks every volume check here.
		return (AudioMixer)typeof(SoundManager).GetField("mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Find<SoundManager>());
	}

	/// <summary>
	/// FindObjectsOfTypeAll also returns inactive objects, so closed popups are found too. First
	/// throws when the scene has none of the type.
	/// </summary>
	static T Find<T>() where T : Component { return Resources.FindObjectsOfTypeAll(typeof(T)).Cast<T>().First(); }

	[Fact]
	public void RenameAsksTheCostRefusesBadNamesAndSendsThePoorToTheShop()
	{
		StartNamed(data);
		Steps("UIPopupNickname.OpenAction", "UIPopupNickname.OnClickBtnRandomName");
		// The random name must be one capital letter, then lower-case letters, then digits.
		// Carriage returns are stripped so the pattern's \n matches on any platform.
		Assert.Matches("\\[UIPopupNickname\\]\n    Text: [A-Z][a-z]+[0-9]+\n", Host.Screen().Replace("\r", ""));

		// One name for each way to fail the 2-to-8 letters-or-digits rule: a symbol, too short
		// (1), and too long (9).
		foreach (string bad in new[] { "Bo!", "Z", "Abcdefghi" })
		{
			Steps("input UIPopupNickname.textField " + bad, "UIPopupNickname.OnChangeButton");
			Assert.Contains("ALERT: Nicknames must be 2 to 8 letters or digits.", Host.Screen());
			Host.Step("UIPopupAlert.OnAcceptButton");
		}

		Steps("input UIPopupNickname.textField Zed", "UIPopupNickname.OnChangeButton");
		// The cost is asked for only after the name passes the check. Accepting takes 300 − 100 =
		// 200 coins and closes the popup.
		Assert.Contains("ALERT: This costs 100 coins. Continue?", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		string screen = Host.Screen();
		Assert.Contains("Text Coin: 200\n", screen.Replace("\r", ""));
		Assert.Contains("Text Nickname: Zed", screen);
		Assert.DoesNotContain("[UIPopupNickname]", screen);

		// Two more renames spend the rest; the next one is refused for coins and its alert leads to the shop.
		foreach (string name in new[] { "Kim", "Lee", "Max" })
			Steps("UIPopupNickname.OpenAction", "input UIPopupNickname.textField " + name, "UIPopupNickname.OnChangeButton", "UIPopupAlert.OnAcceptButton");
		// Kim takes the coins from 200 to 100 and Lee takes them to 0. Max fails for coins, so the
		// nickname stays Lee.
		Assert.Contains("ALERT: Not enough coins. Go to the shop?", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		screen = Host.Screen();
		Assert.Contains("[UIPopupShop]", screen);
		Assert.Contains("Text Nickname: Lee", screen);
	}

	[Fact]
	public void OptionsAreKeptAppliedToTheMixerAndTheLanguageReloadsTheTexts()
	{
		StartNamed(data);
		Assert.True(OptionManager.Instance.IsBGMOn);
		// Sound is turned off before BGM, and both mixer groups end at −80. Turning sound back on
		// sets only the effect group to 0, so sound and BGM are kept as separate settings.
		Steps("UIPopupOption.Open", "set UIPopupOption.soundToggle off", "set UIPopupOption.bgmToggle off", "set UIPopupOption.vibrationToggle off");
		float volume;
		AudioMixer mixer = Mixer();
		Assert.True(mixer.GetFloat("volume_bgm", out volume) && volume == -80);
		Assert.True(mixer.GetFloat("volume_effect", out volume) && volume == -80);
		Host.Step("set UIPopupOption.soundToggle on");
		Assert.True(mixer.GetFloat("volume_effect", out volume) && volume == 0);

		// Dropdown index 2 selects AMERICA. The ID button then shows the auth key on screen.
		Steps("set UIPopupOption.serverDropDown 2", "UIPopupOption.OnClickBtnID");
		Assert.Equal(OptionManager.ServerModeType.AMERICA, OptionManager.Instance.Server);
		Assert.Contains("Text: " + ServerNetworkManager.Instance.AuthKey, Host.Screen());

		// The field name is used exactly as the popup declares it. Changing the language asks
		// first; accepting reloads the texts, so the hero name comes back in Korean and the popup
		// is gone.
		Host.Step("set UIPopupOption.langugateDropDown 1");
		Assert.Contains("ALERT: Change the language? The game will reload.", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		string screen = Host.Screen();
		Assert.Contains("Text Name: 솔저", screen);
		Assert.DoesNotContain("[UIPopupOption]", screen);

		// After the restart, the saved toggles and language label must match what was set. The
		// mixer must get its BGM volume back from the saved option.
		Host.Stop();
		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("UIPopupOption.Open");
		screen = Host.Screen().Replace("\r", "");
		Assert.Contains("Toggle Sound: on\n    Toggle BGM: off\n    Toggle Vibration: off\n    Label: 한국어\n", screen);
		Assert.Contains("Text Name: 솔저", screen);
		Assert.True(Mixer().GetFloat("volume_bgm", out volume) && volume == -80);
	}

	[Fact]
	public void BindingSignsInThroughThePlatformAccountOrShowsTheFailure()
	{
		StartNamed(data);
		Steps("UIPopupOption.Open", "UIPopupOption.BindAccount");
		// The login mode switches to the platform default. The player still reaches the main
		// screen under the same nickname, without any alert.
		Assert.Equal(OptionManager.LoginModeType.PLATFORM_DEFAULT, OptionManager.Instance.LoginMode);
		string screen = Host.Screen();
		Assert.DoesNotContain("[UIPopupOption]", screen);
		Assert.DoesNotContain("ALERT", screen);
		Assert.Contains("Text Nickname: Ann", screen);

		// With no platform account, binding shows its failure alert. The loading canvas it raised
		// must be hidden again, or the screen would stay blocked.
		Social.account = null;
		Steps("UIPopupOption.Open", "UIPopupOption.BindAccount");
		Assert.Contains("ALERT: Binding Failed! You are not logged in.", Host.Screen());
		Assert.False(UIManager.Instance.IsCanvasShowing("Loading Canvas"));
	}

	[Fact]
	public void ResumeRefreshesTheMainScreenAndTheExitMessageAsksBeforeQuitting()
	{
		StartNamed(data);
		// While the game is in the background the player's coins change on the server.
		string body = "{\"uuid\":\"" + ServerNetworkManager.Instance.AuthKey + "\",\"code\":\"WELCOMECOINS2024\"}";
		using (HttpClient http = new HttpClient())
			http.PostAsync(Host.server.Url + "v1/coupon/verify", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
		Assert.Contains("Text Coin: 300", Host.Screen());
		Steps("pause", "resume");
		Assert.Contains("Text Coin: 800", Host.Screen());

		// With a popup open the exit message is ignored; on the main screen it asks, and only OK quits.
		Steps("UIPopupOption.Open", "OneSDKManager.ExitSDK");
		Assert.DoesNotContain("ALERT", Host.Screen());
		Steps("UIPopupOption.Close", "OneSDKManager.ExitSDK");
		Assert.Contains("ALERT: Do you want to quit the game?", Host.Screen());
		Host.Step("UIPopupAlert.OnCancelButton");
		Assert.False(Application.quitRequested);
		string posted = null;
		// Only the statistics log line is kept. The handler is removed right after the quit, so it
		// never sees other tests' logs.
		Application.LogCallback seen = (message, stack, type) => { if (message.Contains("RenvevoStatistics action:")) posted = message; };
		Application.logMessageReceived += seen;
		Steps("OneSDKManager.ExitSDK", "UIPopupAlert.OnAcceptButton");
		Application.logMessageReceived -= seen;
		Assert.Contains("APPLICATION QUIT", Host.Screen());
		// Quitting on Android posts the logout statistic.
		Assert.NotNull(posted);
		// The JSON starts at the first '{' in the logged line. Its "others" field is Base64, and
		// decoding it shows the action type.
		string others = (string)System.Text.Json.Nodes.JsonNode.Parse(posted.Substring(posted.IndexOf('{')))["others"];
		Assert.Contains("\"ActionType\":\"cw_logout\"", Encoding.Default.GetString(Convert.FromBase64String(others)));
	}

	[Fact]
	public void MailIsListedNewestFirstReadClaimedAndDeleted()
	{
		StartNamed(data);
		Host.Step("UIPopupMail.OpenMailPopup");
		string screen = Host.Screen().Replace("\r", "");
		// Newest first: the mail sent just now is listed before the one from an hour ago. The
		// oldest mail shows no time line in this match.
		Assert.Contains("[UIPopupMail]\n    Title: Launch gift\n    Time: Just now\n    Title: How boxes work\n    Time: 1 hr ago\n    Title: Welcome, recruit!\n", screen);
		Assert.Contains("Text: Claim All", screen);

		// Opening mail index 2 (the welcome mail) marks it read, with status 1, before anything is
		// claimed.
		Host.Step("UIPopupMail.OpenMailViewer:2");
		Assert.Equal(1, ServerNetworkManager.Instance.GetSpecificMailByIndex(2).status);
		Assert.Contains("Text Content: Glad to have you on the team. / Here are some coins", Host.Screen());
		Host.Step("UIPopupMailViewer.OnClickBtn");
		screen = Host.Screen();
		// Claiming adds 300 + 200 = 500 coins and 1 + 2 = 3 boxes. The separators are the
		// full-width characters the game prints.
		Assert.Contains("ALERT: You received: Coin x200，Box x2！", screen);
		Assert.Contains("Text Coin: 500", screen);
		Assert.Contains("Text Box: 3", screen);
		Steps("UIPopupAlert.OnAcceptButton", "UIPopupMailViewer.Close");

		// While unclaimed mail is left, the list button is Claim All. It collects the remaining
		// 100 coins (600) and then turns into Delete All.
		Host.Step("UIPopupMail.OnClickBtn");
		Assert.Contains("ALERT: You received: Coin x100", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Contains("Text Coin: 600", Host.Screen());
		Assert.Contains("Text: Delete All", Host.Screen());

		// On a mail already claimed, the viewer button deletes that mail from the list.
		Steps("UIPopupMail.OpenMailViewer:1", "UIPopupMailViewer.OnClickBtn");
		screen = Host.Screen();
		Assert.DoesNotContain("How boxes work", screen);
		Assert.Contains("Title: Welcome, recruit!", screen);

		Host.Step("UIPopupMail.OnClickBtn");
		Assert.Contains("ALERT: Delete all mails?", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		screen = Host.Screen();
		Assert.DoesNotContain("Title:", screen);
		Assert.Contains("Text Empty: There is no mail.", screen);
		// The host is stopped so the server writes its state to disk. The deleted mail must be
		// gone from the saved file.
		Host.Stop();
		Assert.DoesNotContain("Welcome, recruit!", File.ReadAllText(Path.Combine(data, "server", "players.json")));
	}

	[Fact]
	public void MailScrolledBackPastItsTopFillsEveryRowInView()
	{
		StartNamed(data);
		// The player is created once, then the server is stopped, so its saved file can be edited
		// before the next start reads it.
		Host.Stop();
		string players = Path.Combine(data, "server", "players.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(players));
		// Single throws if the file holds any number of players other than one.
		JsonArray mails = state["players"].AsObject().Single().Value["mails"].AsArray();
		for (int i = 0; i < 5; i++)
		{
			// Copies the first mail with new ids 100 to 104. Three mails plus five copies make
			// eight, more than the five rows in view.
			JsonNode mail = mails[0].DeepClone();
			mail["id"] = 100 + i;
			mails.Add(mail);
		}
		File.WriteAllText(players, state.ToJsonString());
		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("UIPopupMail.OpenMailPopup");

		// Eight mails, five rows in view: scrolled down three rows, then quickly back past the top.
		DynamicScrollView list = Find<UIPopupMail>().scrollView;
		// Moves the content down three rows, then sets the normalized position so the scroll view
		// updates. It then jumps to −50, past the top, and back to 1. Every data row from 0 to 4
		// must then have a row item bound, with none left empty.
		list.content.anchoredPosition = new Vector2(0, 3 * list.cellHeight);
		list.scrollRect.verticalNormalizedPosition = 0.5f;
		list.content.anchoredPosition = new Vector2(0, -50);
		list.scrollRect.verticalNormalizedPosition = 1;
		Assert.All(Enumerable.Range(0, 5), row => Assert.NotNull(list.GetItemByDataIndex(row)));
	}

	[Fact]
	public void NoticesShowAtLoginAndOpenTextImageAndLink()
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		// Entering a name finishes the first login, and the notice popup opens on its own with the
		// first notice shown.
		Steps("input UIPopupNickname.textField Ann", "UIPopupNickname.OnChangeButton");
		string screen = Host.Screen();
		Assert.Contains("Title: Weekend event", screen);
		Assert.Contains("Text Content: The server is open.", screen);

		// Notice 2 is an image notice: it shows a picture and no text. Its URL button opens the
		// event link.
		Host.Step("UIPopupNotice.OpenNotice:2");
		screen = Host.Screen();
		Assert.Contains("Image: [picture 800x400]", screen);
		Assert.DoesNotContain("Text Content:", screen);
		Host.Step("press UIPopupNotice.btnUrl");
		Assert.Contains("URL OPENED: https://example.com/events/weekend", Host.Screen());

		Steps("UIPopupNotice.Close", "UIPopupNotice.OpenNoticePopup", "UIPopupNotice.OpenNotice:1");
		Assert.Contains("Text Content: Sign in on eight days to collect eight gifts. / The last one is the best!", Host.Screen());
		// A text-only notice hides the URL button.
		Assert.False(Find<UIPopupNotice>().transform.Find("Button Url").gameObject.activeSelf);
	}

	[Fact]
	public void NewsShowsOncePerVersionAndItsBannerLinkHidesIt()
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		Steps("input UIPopupNickname.textField Ann", "UIPopupNickname.OnChangeButton");
		// The news popup opens on the first login for this version. Its link opens the news page.
		Assert.Contains("[UIPopupNews]\n    News Image: [picture", Host.Screen().Replace("\r", ""));
		Host.Step("UIPopupNews.OnLinkButton");
		Assert.Contains("URL OPENED: https://example.com/news/1", Host.Screen());

		Host.Stop();
		Host.Start(RuntimePlatform.Android, null, data, false);
		string screen = Host.Screen();
		Assert.DoesNotContain("[UIPopupNews]", screen);
		// On the next start the popup doesn't open again, but the main screen still shows the news
		// banner.
		Assert.Contains("  News Image: [picture", screen);
		Host.Step("UIViewOutgameMain.OnNewsLinkButton");
		screen = Host.Screen();
		Assert.Contains("URL OPENED: https://example.com/news/1", screen);
		Assert.DoesNotContain("News Image", screen);
		// Tapping the banner's link hides the banner and saves a flag keyed by the news id, here
		// 1.
		Assert.Equal(1, PlayerPrefs.GetInt("is_news_link_clicked_1"));
	}

	[Fact]
	public void LoginRewardClaimsTodayAndRefusesALaterDay()
	{
		StartNamed(data);
		Host.Step("click Button Login Reward");
		Transform day1 = Find<UIPopupLoginReward>().transform.Find("Reward 1");
		// Day 1 is today's reward: it shows the guide mark and no mask, because it has not been
		// claimed yet.
		Assert.True(day1.Find("Guide Mark").gameObject.activeSelf);
		Assert.False(day1.Find("Mask").gameObject.activeSelf);
		Assert.Contains("    Text Name: Coin x100\n    Text Day: Day 1\n", Host.Screen().Replace("\r", ""));

		Host.Step("UIPopupLoginReward.OnClickReward:0");
		Assert.Contains("ALERT: You received: Coin x100", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		// 300 + 100 = 400. After claiming, the day's mask is shown.
		Assert.Contains("Text Coin: 400", Host.Screen());
		Assert.True(day1.Find("Mask").gameObject.activeSelf);

		// Tapping a claimed day shows nothing. Day 2 (index 1) is refused, and the coins stay at
		// 400.
		Host.Step("UIPopupLoginReward.OnClickReward:0");
		Assert.DoesNotContain("ALERT", Host.Screen());
		Host.Step("UIPopupLoginReward.OnClickReward:1");
		Assert.Contains("ALERT: You can't claim this reward yet. Keep logging in every day!", Host.Screen());
		Assert.Contains("Text Coin: 400", Host.Screen());
	}

	[Fact]
	public void FirstPurchaseRewardLeadsToTheShopThenIsClaimedOncePaid()
	{
		StartNamed(data);
		// A player who has not paid yet sees the purchase reward button. Its popup offers Top Up,
		// which closes the popup and opens the shop.
		Assert.True(Find<UIViewOutgameMain>().transform.Find("Button Purchase Reward").gameObject.activeSelf);
		Host.Step("UIPopupPurchaseReward.OpenWithValues");
		Assert.Contains("Text: Top Up", Host.Screen());
		Host.Step("UIPopupPurchaseReward.OnClick");
		Assert.Contains("[UIPopupShop]", Host.Screen());
		Assert.DoesNotContain("[UIPopupPurchaseReward]", Host.Screen());

		// The plugin's purchase calls go to the server's pay order handler, so the purchase
		// completes in-process.
		AndroidPlugin.payOrder = Host.server.PayOrder;
		System.Threading.Thread.Sleep(1100);	// the shop takes a tap within a second (real time) of its making as a double tap
		Host.Step("ListItemCoin.OnPurchaseButton");
		Assert.Contains("ALERT: Thank you! You received 60 coins.", Host.Screen());
		// The purchase adds 300 + 60 = 360 coins. After the alert, status becomes 2 and the reward
		// popup offers Claim.
		Assert.Contains("Text Coin: 360", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Equal(2, ServerNetworkManager.Instance.purchaseRewardStatus);
		Assert.Contains("[UIPopupPurchaseReward]", Host.Screen());
		Assert.Contains("Text: Claim", Host.Screen());
		// Claiming opens a box-opening popup and sets the status to 3.
		Host.Step("UIPopupPurchaseReward.OnClick");
		Assert.Contains("[UIPopupBoxOpen]", Host.Screen());
		Assert.Equal(3, ServerNetworkManager.Instance.purchaseRewardStatus);
	}

	[Fact]
	public void CouponGrantsItsRewardAndRefusesShortOrUnknownCodes()
	{
		StartNamed(data);
		// FIVEBOXES fails the length check before any request is sent. The unknown code passes
		// that check, so its refusal message comes from the server.
		Steps("UIPopupCoupon.Open", "input UIPopupCoupon.textField FIVEBOXES", "UIPopupCoupon.OnAcceptButton");
		Assert.Contains("ALERT: Please enter a valid coupon code.", Host.Screen());
		Steps("UIPopupAlert.OnAcceptButton", "input UIPopupCoupon.textField NOSUCHCOUPON000", "UIPopupCoupon.OnAcceptButton");
		Assert.Contains("ALERT: Unknown coupon code", Host.Screen());
		Steps("UIPopupAlert.OnAcceptButton", "input UIPopupCoupon.textField FIVEBOXESFORYOU1", "UIPopupCoupon.OnAcceptButton");
		string screen = Host.Screen();
		// The valid code adds five boxes to the one a new player has (1 + 5 = 6), and the popup
		// closes.
		Assert.Contains("Text Box: 6", screen);
		Assert.DoesNotContain("[UIPopupCoupon]", screen);
	}

	[Fact]
	public void FeedbackIsSentWithBothFieldsWithinTheirLengths()
	{
		StartNamed(data);
		string refused = "ALERT: Please fill in your contact (up to 100 characters) and your message (up to 200 characters).";
		// The first try has a contact but an empty message. The second has a message of 201
		// characters, one past the limit. Both get the same refusal.
		Steps("UIPopupFeedback.Open", "input UIPopupFeedback.contactField ann@example.com", "UIPopupFeedback.OnAcceptButton");
		Assert.Contains(refused, Host.Screen());
		Steps("UIPopupAlert.OnAcceptButton", "input UIPopupFeedback.contentField " + new string('x', 201), "UIPopupFeedback.OnAcceptButton");
		Assert.Contains(refused, Host.Screen());
		Steps("UIPopupAlert.OnAcceptButton", "input UIPopupFeedback.contentField Great game", "UIPopupFeedback.OnAcceptButton");
		Assert.Contains("ALERT: Thank you!", Host.Screen());
		Assert.DoesNotContain("[UIPopupFeedback]", Host.Screen());
	}

	[Fact]
	public void DebugConsoleOpensOnTheTenthTapAndItsTabsAct()
	{
		StartNamed(data);
		Host.Step("UIPopupOption.Open");
		// Nine taps are not enough; the console opens on the tenth, showing its log view, which
		// holds the login call.
		for (int i = 0; i < 9; i++) Host.Step("UIPopupOption.OutLogSwitch");
		Assert.DoesNotContain("View Log", Host.Screen());
		Host.Step("UIPopupOption.OutLogSwitch");
		Assert.Contains("== View Log ==", Host.Screen());
		Assert.Contains("\nServerNetworkManager.OnLogin\n", Host.Screen().Replace("\r", ""));

		// The test steps pick GUI buttons by their label. Loading a reward ad and then forcing an
		// error logs the no-fill line.
		Steps("gui Ads", "gui LoadRewardAd", "gui Error");
		Assert.Contains("\n====>>Ads:NoFill\n", Host.Screen().Replace("\r", ""));

		// Picking a hero in the console changes the hero shown on the main screen.
		Steps("gui Heroes", "gui Cop");
		Assert.Contains("Text Name: Cop", Host.Screen());

		string url = Host.server.Url;
		// A custom config points both the API URL and the login URL at the same server, then
		// applies them. The player must still be logged in as Ann after that.
		Steps("gui Config", "gui Custom", "guiinput API URL=" + url, "guiinput Login URL=" + url, "gui Apply");
		Assert.Equal(url, WebRequestManager.apiUrl);
		Assert.Equal(url, WebRequestManager.loginUrl);
		Assert.Contains("Text Nickname: Ann", Host.Screen());

		// Resetting the tutorial sets it to 0 in the server's saved state. Clearing local data
		// removes the uuid preference, yet the screen stays logged in.
		Steps("gui Reset Tutorial", "gui Clear All Local Data");
		Assert.Contains("\"tutorial\": 0,", File.ReadAllText(Path.Combine(data, "server", "players.json")));
		Assert.False(PlayerPrefs.HasKey("uuid"));
		Assert.Contains("Text Nickname: Ann", Host.Screen());
		// The phone keeps its id: the next start logs in to the same account.
		Host.Start(RuntimePlatform.Android, null, data, false);
		Assert.Contains("Text Nickname: Ann", Host.Screen());
	}

	[Fact]
	public void CommunityButtonShowsOnlyOnTaptapAndOpensItsLink()
	{
		StartNamed(data);
		// On the default channel the main screen has no Community button. Only after a restart on
		// the other channel does it appear and open its link.
		Assert.DoesNotContain("Community", Host.Screen());
		Host.Stop();
		AndroidPlugin.channel = "taptap";
		Host.Start(RuntimePlatform.Android, null, data, false);
		Assert.Contains("Text: Community", Host.Screen());
		Host.Step("UIViewOutgameMain.SkipToTieba");
		Assert.Contains("URL OPENED: https://tieba.baidu.com/", Host.Screen());
	}

	[Fact]
	public void AnAppBelowTheMinimumVersionOpensTheUpdatePageAndQuits()
	{
		// A version below the server's minimum stops at a blocking alert. Accepting it opens the
		// download page and then quits. Dispose sets the version back.
		Application.version = "0.9.0";
		Host.Start(RuntimePlatform.Android, null, data, false);
		Assert.Contains("ALERT: A new version is available. Please update the game to keep playing.", Host.Screen());
		Assert.False(Application.quitRequested);
		Host.Step("UIPopupAlert.OnAcceptButton");
		string screen = Host.Screen();
		Assert.Contains("URL OPENED: https://example.com/download", screen);
		Assert.Contains("APPLICATION QUIT", screen);
	}
}
