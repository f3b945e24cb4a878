using UnityEngine;
using Object = UnityEngine.Object;

// The steps and reads that more than one test class uses.
static class Helpers
{
	/// <summary>A new player named Ann on the main screen, the first login's popups closed.</summary>
	public static void StartNamed(string data, RuntimePlatform platform = RuntimePlatform.Android)
	{
		Host.Start(platform, null, data, false);
		Host.Step("input UIPopupNickname.textField Ann");
		Host.Step("UIPopupNickname.OnChangeButton");
		Host.Step("UIPopupNews.Close");
		Host.Step("UIPopupNotice.Close");
	}

	/// <summary>A player (named Ann if new) taps Battle, Ranked Match and a mode; the fight lasts fightTime.</summary>
	public static void StartMatch(string data, string modeButton, int fightTime = 0)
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

	/// <summary>Stops the bots' brains, ends their mechs and takes up the mines they laid, so that a rule is seen without
	/// their shots; with calm, until whoever they killed (a shot still flying included) is back and unshielded.</summary>
	public static void StopBots(bool calm = false)
	{
		foreach (CharacterAI ai in Object.FindObjectsOfType<CharacterAI>())
		{
			ai.StopNav();
			ai.enabled = false;
			PhotonNetwork.player.SetAdditionalHP(ai.GetComponent<CharacterState>().characterID, 0);
		}
		foreach (Mine mine in Object.FindObjectsOfType<Mine>()) PhotonNetwork.Destroy(mine.gameObject);
		if (calm) Host.Wait(9);
	}

	public static int Hp(Component c) { return c.GetComponent<CharacterHealth>().Hp; }
}
