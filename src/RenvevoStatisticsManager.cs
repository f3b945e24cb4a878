/// <summary>
/// Enumerates analytics action names and the data types they record, such as logins, purchases, and
/// room creation or joining.
/// </summary>
public enum RenvevoStatisticsAction
{
	cw_login,
	cw_logout,
	cw_combat,
	cw_buybox,
	cw_buycoin,
	cw_tutorial,
	cw_combat_result
}

public enum RenvevoStatisticsDataType
{
	LoginType,
	Boxes,
	Heroes,
	Coins,
	CreateTeamRoom,
	CreateRumbleRoom,
	CreateArenaRoom,
	JoinTeamBattle,
	JoinRumbleBattle,
	JoinArenaBattle,
	JoinToRoom
}
