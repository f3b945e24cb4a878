/*
 * Holds the last battle's results, mode and time in public fields. It also builds skin and stat
 * dictionaries for the hero that ServerNetworkManager has selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInfoManager : MonoBehaviour {
	
	public List<BattleResult> lastBattleResult;
	public GameplayModeType lastBattleGameplayMode;
	public float lastBattleTime;


	static PlayerInfoManager instance = null;
	public static PlayerInfoManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<PlayerInfoManager>();
			}
			return instance;
		}
	}

	public Dictionary<string, string> GetPhotonCharacterSkin()
	{
		Dictionary<string, string> skin = new Dictionary<string, string>();
		// Skin ID 0 gives an empty name; any other ID is padded to three digits, so 7 becomes
		// skin_007_01.
		if (ServerNetworkManager.Instance.SelectedHero.skinID == 0)
			skin["skinName"] = string.Empty;
		else
			skin["skinName"] = "skin_" + ServerNetworkManager.Instance.SelectedHero.skinID.ToString("D3") + "_01";

		return skin;
	}

    public Dictionary<string, int> GetPhotonCharacterStat() {
        // Returns the hero's own bonusList object, not a copy, so changes made by the caller alter
        // the hero's data.
        Dictionary<string, int> stat = ServerNetworkManager.Instance.SelectedHero.bonusList;

        return stat;
    }
}
