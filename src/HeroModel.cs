/*
 * Serializable record of one hero's ownership, faction, rank, skin, display order and purchase
 * data.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HeroModel {
    public bool isPossessed = false;
    public string heroID;
    public string factionID;
    public string rank;                 // ex:ss,ss+, s-,s, a, b etc.
    public int skinID;
    public bool isNew;
    public bool isHidden;                  // Hidden 
    public int ArrangeNum;
    public string[] AllSkinId;          // "3,100000|4,100000|5,100000|6,100000"

	public int BuyTypeKey;
	public string BuyTypeValue;
    public bool HeroIsSkin = false;

    public int InitialLimitedEditionCount;

    /// <summary>
    /// Starts as an empty dictionary rather than null, so callers can add bonuses at once.
    /// </summary>
    public Dictionary<string, int> bonusList = new Dictionary<string,int>();
}
