/*
 * Drives the game's start through the static Host. Start builds the scenes for a platform, a
 * server address and a data folder. Step performs a named input or button call, and Screen returns
 * the visible text the asserts check. The tests cover the nickname check, a relaunch with saved
 * data, and retrying a failed resource load.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The jobs of the start, run as the example runs them: the game's scenes built by the host, the stand-in
// server in-process, the player on a phone.
public class StartTests : IDisposable
{
	/// <summary>
	/// A new folder per test instance keeps each test's saved server data apart.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Runs after every test, so the next test starts with a fresh host.
	/// </summary>
	public void Dispose() { Host.Stop(); }

	[Fact]
	public void NewPlayerPicksANicknameThenGoesToTheTutorialBattle()
	{
		Host.Start(RuntimePlatform.Android, null, data);
		Assert.Contains("[UIPopupNickname]", Host.Screen());

		Host.Step("input UIPopupNickname.textField A");
		Host.Step("UIPopupNickname.OnChangeButton");
		Assert.Contains("ALERT: Nicknames must be 2 to 8 letters or digits.", Host.Screen());
		Host.Step("UIPopupAlert.OnAcceptButton");

		Host.Step("input UIPopupNickname.textField Ann");
		Host.Step("UIPopupNickname.OnChangeButton");
		Assert.StartsWith("Ann#", ServerNetworkManager.Instance.NickName);
		Assert.Contains("\"Ann#", File.ReadAllText(Path.Combine(data, "server", "players.json")));
		Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ReturningPlayerReachesTheMainScreenWithTheirProfile()
	{
		Host.Start(RuntimePlatform.Android, null, data, false);
		Host.Step("input UIPopupNickname.textField Bob");
		Host.Step("UIPopupNickname.OnChangeButton");
		// Stopping and starting again on the same folder acts as a relaunch, and the saved profile
		// skips the nickname popup.
		Host.Stop();

		Host.Start(RuntimePlatform.Android, null, data, false);
		string screen = Host.Screen();
		Assert.DoesNotContain("[UIPopupNickname]", screen);
		Assert.Contains("== Main Canvas ==\n  Text Coin: 300\n  Text Box: 1\n  Text Nickname: Bob\n  Text Level: 1\n  Text Exp: (0/100)\n  News Image: [picture 2x2]\n  Text Name: Soldier\n", screen.Replace("\r", ""));
		Assert.Equal("Outgame", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void FailedConnectionAlertRetriesUntilTheServerAnswers()
	{
		// Binding to port 0 takes a free port, and stopping the listener leaves nothing answering
		// there.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Host.Start(RuntimePlatform.Android, "http://127.0.0.1:" + port + "/", data);
		Assert.Contains("ALERT: Failed to load game resources. Tap OK to try again.", Host.Screen());

		Host.Step("UIPopupAlert.OnAcceptButton");
		Assert.Contains("ALERT: Failed to load game resources. Tap OK to try again.", Host.Screen());

		// A stub server now listens on that port, so the next OK loads the resources.
		Host.server = new GameServer.StubServer(Path.Combine(data, "server"), Resources.folder, port);
		Host.server.Start();
		Host.Step("UIPopupAlert.OnAcceptButton");
		string screen = Host.Screen();
		Assert.DoesNotContain("ALERT", screen);
		Assert.Contains("[UIPopupNickname]", screen);
	}
}
