using System;

/// <summary>
/// 戰鬥中升等資訊
/// </summary>
public class ExpInBattleLevelUpModel
{
    /// <summary>
    /// 等級
    /// </summary>
    public Int32 level;
    /// <summary>
    /// 經驗值(升等需求)
    /// </summary>
    public Int32 levelup_exp;
    /// <summary>
    /// 經驗值(殺敵獲得)
    /// </summary>
    public Int32 killed_exp;
    /// <summary>
    /// 技能紙箱Id
    /// </summary>
    public string skillRandomBox_id;
}
