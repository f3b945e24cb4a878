/// <summary>
/// Extends the room and Player class from PUN so we can write cleaner code in the actual game scripts.
/// We dont add fields or methods to Room and Player, as they could conflict with game logic/code.
/// </summary>

public static class HPExtensions
{
    /// <summary>
    /// Each key is a prefix followed by the character ID, so character 7's HP is stored under
    /// "hp7". This lets one player hold separate values for several characters.
    /// </summary>
    public const string hpKey = "hp";
    /// <summary>
    /// Character IDs print as digits or a minus sign, so keys such as "hp_additional7" never clash
    /// with keys built from the plain "hp" prefix.
    /// </summary>
    public const string additionalHPKey = "hp_additional";
    public static void SetHP(this PhotonPlayer player, int characterID, int newHP)
    {
        // Publishes the value as a player custom property under the per-character key, so other
        // clients in the room can read it through the matching getter.
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { hpKey + characterID.ToString(), newHP } });
    }

    public static int GetHP(this PhotonPlayer player, int characterID)
    {
        object hp;
        // The lookup fails when the key was never set, and the getter then returns 0.
        if (player.CustomProperties.TryGetValue(hpKey + characterID.ToString(), out hp))
        {
            // This unboxing cast needs the stored value to be an int, as the setter writes it; any
            // other stored type throws InvalidCastException.
            return ((int)hp);
        }

        return 0;
    }

    public static void SetAdditionalHP(this PhotonPlayer player, int characterID, int newAdditionalHP)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { additionalHPKey + characterID.ToString(), newAdditionalHP } });
    }

    public static int GetAdditionalHP(this PhotonPlayer player, int characterID)
    {
        object hp;
        if (player.CustomProperties.TryGetValue(additionalHPKey + characterID.ToString(), out hp))
        {
            return ((int)hp);
        }

        return 0;
    }

}

/// <summary>
/// Stores the experience a character has gained in the match under "exp_in_battle" plus the
/// character ID. A missing value reads as 0.
/// </summary>
public static class ExpInBattleExtension
{
    public const string expKey = "exp_in_battle";
    public static void SetExpInBattle(this PhotonPlayer player, int characterID, int newExp)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { expKey + characterID.ToString(), newExp } });
    }

    public static int GetExpInBattle(this PhotonPlayer player, int characterID)
    {
        object exp;
        if (player.CustomProperties.TryGetValue(expKey + characterID.ToString(), out exp))
        {
            return ((int)exp);
        }

        return 0;
    }

}

/// <summary>
/// Stores a character's current weapon ID under "inventory" plus the character ID, and returns 0
/// when none is set.
/// </summary>
public static class InventoryExtensions
{
    public const string inventoryKey = "inventory";
    public static void SetCurrentWeapon(this PhotonPlayer player, int characterID, int weaponId)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { inventoryKey + characterID.ToString(), weaponId } });
    }

    public static int GetCurrentWeapon(this PhotonPlayer player, int characterID)
    {
        object weaponId;
        if (player.CustomProperties.TryGetValue(inventoryKey + characterID.ToString(), out weaponId))
        {
            return ((int)weaponId);
        }

        return 0;
    }

}

/// <summary>
/// Stores each character's team under "team" plus the character ID.
/// </summary>
public static class TeamExtension
{
    public const string teamKey = "team";
    public const string team1ScoreKey = "team_1_score";
    public const string team2ScoreKey = "team_2_score";
    public static void SetTeam(this PhotonPlayer player, int characterID, CharacterTeamType team)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { teamKey + characterID.ToString(), team } });
    }

    public static CharacterTeamType GetTeam(this PhotonPlayer player, int characterID)
    {
        object team;
        if (player.CustomProperties.TryGetValue(teamKey + characterID.ToString(), out team))
        {
            return (CharacterTeamType)team;
        }

        // A character with no team entry reads as NONE.
        return CharacterTeamType.NONE;
    }

}

/// <summary>
/// Keeps per-character match stats (score, kills, deaths, assists and an Elo rating), each under
/// its own prefix plus the character ID. The get/set pairs all follow the same pattern as the HP
/// accessors.
/// </summary>
public static class ScoreExtensions
{
    public const string scoreKey = "score";
    /// <summary>
    /// The kill, death and assist prefixes all start with "score", but their next character is an
    /// underscore, never a digit. So "score_kill3" can never equal a plain score key such as
    /// "score3".
    /// </summary>
    public const string killCountKey = "score_kill";
    public const string dieCountKey = "score_die";
    public const string assistCountKey = "score_assist";
    public const string eloKey = "mmr_elo";
    public static void SetScore(this PhotonPlayer player, int characterID, int newScore)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { scoreKey + characterID.ToString(), newScore } });
    }

    public static int GetScore(this PhotonPlayer player, int characterID)
    {
        object score;
        if (player.CustomProperties.TryGetValue(scoreKey + characterID.ToString(), out score))
        {
            return ((int)score);
        }

        return 0;
    }

    public static void SetKillCount(this PhotonPlayer player, int characterID, int newKills)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { killCountKey + characterID.ToString(), newKills } });
    }

    public static int GetKillCount(this PhotonPlayer player, int characterID)
    {
        object score;
        if (player.CustomProperties.TryGetValue(killCountKey + characterID.ToString(), out score))
        {
            return ((int)score);
        }

        return 0;
    }

    public static void SetDieCount(this PhotonPlayer player, int characterID, int newDies)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { dieCountKey + characterID.ToString(), newDies } });
    }

    public static int GetDieCount(this PhotonPlayer player, int characterID)
    {
        object score;
        if (player.CustomProperties.TryGetValue(dieCountKey + characterID.ToString(), out score))
        {
            return ((int)score);
        }

        return 0;
    }

    public static void SetAssistCount(this PhotonPlayer player, int characterID, int newAssists)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { assistCountKey + characterID.ToString(), newAssists } });
    }

    public static int GetAssistCount(this PhotonPlayer player, int characterID)
    {
        object score;
        if (player.CustomProperties.TryGetValue(assistCountKey + characterID.ToString(), out score))
        {
            return ((int)score);
        }

        return 0;
    }

    public static void SetElo(this PhotonPlayer player, int characterID, int newElo)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { eloKey + characterID.ToString(), newElo } });
    }

    public static int GetElo(this PhotonPlayer player, int characterID)
    {
        object elo;
        if (player.CustomProperties.TryGetValue(eloKey + characterID.ToString(), out elo))
        {
            return ((int)elo);
        }

        // Unlike the other getters, a missing Elo defaults to 1500 rather than 0, so a character
        // without a stored rating is treated as rated 1500.
        return 1500;
    }
}

/// <summary>
/// Stores per-character state and ping. Both setters pass explicit extra arguments to
/// SetCustomProperties.
/// </summary>
public static class StateExtensions
{
    public const string stateKey = "state";

    public const string pingValueKey = "ping_value";

    public static void SetState(this PhotonPlayer player, int characterID, CharacterStateType newState)
    {
        // Passing null for the expected values makes the write unconditional: it does not depend
        // on the property's current value.
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { stateKey + characterID.ToString(), newState } }, null, false);
    }

    public static CharacterStateType GetState(this PhotonPlayer player, int characterID)
    {
        object state;
        if (player.CustomProperties.TryGetValue(stateKey + characterID.ToString(), out state))
        {
            return (CharacterStateType)state;
        }

        // A character with no stored state reads as RESPAWNED, so it counts as respawned until a
        // state is first written.
        return CharacterStateType.RESPAWNED;
    }

    public static void SetPingValue(this PhotonPlayer player, int characterID, int ping)
    {
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { pingValueKey + characterID.ToString(), ping } }, null, false);
    }

    public static int GetPingValue(this PhotonPlayer player, int characterID)
    {
        object ping;
        if (player.CustomProperties.TryGetValue(pingValueKey + characterID.ToString(), out ping))
        {
            return ((int)ping);
        }

        // A missing ping reads as 0.
        return 0;
    }

}
