/// <summary>
/// Enumerates gameplay modes, teams, character life states and attack methods, each with explicit
/// numeric values.
/// </summary>
public enum GameplayModeType 
{
	UNSET = 0,
	F4A_DEATHMATCH = 1,
	TEAM_DEATHMATCH = 2,
	TEAM_ARENA = 3,
};

public enum CharacterTeamType {
	NONE = 0,
	TEAM_1 = 1,
	TEAM_2 = 2,
};

public enum CharacterStateType {
	RESPAWNING = 0,
	RESPAWNED = 1,
	ALIVE = 2,
	ON_MECH = 3,
	DYING = 4,
	DEAD = 5,
	NONE = 6
}

public enum AttackMethod
{
	DEFAULT		=0,
	FALL		=1,
	EXPLOSION	=2,
	MINE		=3,
	TURRET		=4,
};
