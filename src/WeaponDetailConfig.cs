/// <summary>
/// Holds one weapon's timing, damage, ammo, mine-limit and knockback settings as plain fields.
/// </summary>
public class WeaponDetailConfig
{
	public string weapon_name;
	public float pre_delay;
	public float post_delay;
	public float cool_time;
	public int damage;
	public int max_ammo;
	public int allowed_mine_count;
    public bool knockback_type;
	public float knockback_horizontal_power;
	public float knockback_vertical_power;
    public bool auto_followed_bullet;
}
