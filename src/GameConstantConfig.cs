/*
 * Plain holder for game tuning values such as experience gain, revive timing, round lengths,
 * health, explosion and turret ranges. It has no methods, only public fields that other code sets
 * and reads.
 */
using UnityEngine;

public class GameConstantConfig {

    public int add_exp_per_x_seconds;

    public int add_x_exp_every_time;

    public int add_exp_from_expbox;

    public int revive_per_x_seconds;

    public int round_time_team;

    public int round_time_rumble;

    public int round_time_cultivate;

    public int reward_score_cultivate;

    public float move_speed_multiplier;

    public float dead_zone_y;

    public int max_hp;

    public float shield_duration;

    public float additional_hp_duration;

    public int explosion_damage;

    public float explosion_range;

    public int medical_kit_heal_ammount;

    public float turret_lockon_enemy_sight;

    public int forbid_player_create_room_ping;

    public string fisrt_recharge_prize_hero_id;
}
