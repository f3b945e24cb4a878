/*
 * Describes one skill, and ParseData turns its two comma-separated text fields into arrays.
 * Callers must run ParseData after the text fields are filled and before they read either Parse
 * array.
 */
using System.Globalization;
using UnityEngine;

public class SkillModel {
    public enum SkillGroupType { ACTIVE = 1 }

    public int SkillId;
    public string SkillNameForUse;  // ex: HealCure , ForceField , BasicTrap1 , BasicTrap2
    public string SkillName;
    public int SkillIconId;
    public int SkillType;
    public int PreSkillId;
    public string OtherForbidedSkillsWhenHolding;
    public int CooldownSecond;
    public int SkillActiveTypeKey;  	
    public string SkillActiveTypeValue;  	

    public string[] ParseOtherForbidedSkillsWhenHolding;
    public float[] ParseSkillActiveTypeValue;

    public void ParseData()
    {
        // A null or empty source leaves the array null, not empty, so readers must check for null.
        if (string.IsNullOrEmpty(OtherForbidedSkillsWhenHolding))
        {
            ParseOtherForbidedSkillsWhenHolding = null;
        }
        else
        {
            // Split keeps empty entries, so "a,,b" gives three items with an empty middle one.
            string[] tmpStringArray = OtherForbidedSkillsWhenHolding.Split(',');
            ParseOtherForbidedSkillsWhenHolding = new string[tmpStringArray.Length];
            for (int i = 0; i < tmpStringArray.Length; i++)
            {
                ParseOtherForbidedSkillsWhenHolding[i] = tmpStringArray[i];
            }
        }

        if (string.IsNullOrEmpty(SkillActiveTypeValue))
        {
            ParseSkillActiveTypeValue = null;
        }
        else
        {
            string[] tmpStringArray = SkillActiveTypeValue.Split(',');
            ParseSkillActiveTypeValue = new float[tmpStringArray.Length];
            for (int i = 0; i < tmpStringArray.Length; i++)
            {
                float tmpValue = 0;
                // Entries that fail to parse become 0, so "1.5,x" yields [1.5, 0].
                float.TryParse(tmpStringArray[i], NumberStyles.Float, CultureInfo.InvariantCulture, out tmpValue);
                ParseSkillActiveTypeValue[i] = tmpValue;
            }
        }
    }
}
