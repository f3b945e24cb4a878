/*
 * Holds a hero's skill loadout. ParseData splits HoldingSkills on commas and copies ArrangeNum
 * onto the matching hero in ServerNetworkManager's hero list.
 */
using UnityEngine;
using LitJson;

public class HeroSkillModel {
    public string HeroId;
    public string HoldingSkills;
    public string SkillPack1;
    public string SkillPack2;
    public int ArrangeNum;

    public string[] parseHoldingSkills;
    public void ParseData()
    {
        parseHoldingSkills = HoldingSkills.Split(',');

        // 更新 heroList 中對應英雄的 ArrangeNum
        HeroModel tmpHero = ServerNetworkManager.Instance.HeroList.Find((h) => h.heroID == HeroId);
        // When no hero matches, the list is left unchanged.
        if (tmpHero != null)
        {
            tmpHero.ArrangeNum = ArrangeNum;
        }
    }
}
