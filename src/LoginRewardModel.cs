/*
 * Serializable daily login reward: status, day, reward key and value, and a timestamp.
 */
using UnityEngine;
using LitJson;

[System.Serializable]
public class LoginRewardModel {
	public int status;
    public int Day;
    public string RewardKey;
    public string RewardValue;
    public long timestamp;
}
