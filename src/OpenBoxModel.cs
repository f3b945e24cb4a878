/*
 * Serializable result of opening a box: status, message, type, coins and an avatar.
 */
using UnityEngine;
using LitJson;

[System.Serializable]
public class OpenBoxModel {
	public int status;
	public string message;
	public int type;
	public int coins;
	public AvatarModel avatar;
}
