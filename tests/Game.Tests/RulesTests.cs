/*
 * Checks two rules in plain game code: PhotonPlayer keeps HP, extra HP and battle experience per
 * character index, and SkillModel.ParseData splits comma-separated fields into arrays. The
 * assembly attribute below makes the assembly's tests run one at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Rules of the game's own code that need no running scene.
public class RulesTests
{
	[Fact]
	public void PlayerPropertiesKeepEachCharactersValuesApart()
	{
		PhotonPlayer player = new PhotonPlayer(true, 1, "me");
		player.SetHP(0, 80);
		player.SetHP(7, 35);
		player.SetAdditionalHP(7, 12);
		player.SetExpInBattle(7, 40);

		Assert.Equal(80, player.GetHP(0));
		Assert.Equal(35, player.GetHP(7));
		Assert.Equal(12, player.GetAdditionalHP(7));
		Assert.Equal(40, player.GetExpInBattle(7));
		// Values never set for a character read as 0.
		Assert.Equal(0, player.GetAdditionalHP(0));
		Assert.Equal(0, player.GetHP(3));
	}

	[Fact]
	public void SkillValuesParseWithBadEntriesAsZeroAndEmptyAsNull()
	{
		// A device whose decimal mark is a comma reads the data's dots the same.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German formatting uses a comma as the decimal mark, so "0.2" still reading as 0.2 shows
		// the parse does not follow the current culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		SkillModel skill = new SkillModel { OtherForbidedSkillsWhenHolding = "3,,5", SkillActiveTypeValue = "2,0.2,x" };
		skill.ParseData();
		Assert.Equal(new[] { "3", "", "5" }, skill.ParseOtherForbidedSkillsWhenHolding);
		Assert.Equal(new[] { 2f, 0.2f, 0f }, skill.ParseSkillActiveTypeValue);
		CultureInfo.CurrentCulture = culture;

		SkillModel empty = new SkillModel { OtherForbidedSkillsWhenHolding = "", SkillActiveTypeValue = null };
		empty.ParseData();
		Assert.Null(empty.ParseOtherForbidedSkillsWhenHolding);
		Assert.Null(empty.ParseSkillActiveTypeValue);
	}
}
