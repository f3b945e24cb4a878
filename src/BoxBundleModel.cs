/*
 * Serializable box bundle with its amount given, bonus amount and price.
 */
using UnityEngine;

[System.Serializable]
public class BoxBundleModel  {
	public string id;
	public int givingAmount;
	public int bonusAmount;
	public int price;
}
