/*
 * Serializable real-money shop bundle that grants coins or a hero.
 */
using UnityEngine;

[System.Serializable]
public class CoinBundleModel {
	public string id;
	public int givingAmount;
    public string priceInRealMoney;
	public bool isRemovingAds;
	public string channel;
	public string heroID;
	public bool isHero;
}
