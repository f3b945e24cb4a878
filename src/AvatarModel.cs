/*
 * Serializable record of one avatar's id, name, status and probability.
 */
using UnityEngine;

[System.Serializable]
public class AvatarModel {
	public int id;
    public string name;
	public int status;
	public int probability;
}
