/*
 * Fills a hero card from a HeroModel. It sets a localized name, a bulleted list of bonuses and a
 * rank label whose plate and text are tinted by rank, and it takes a thumbnail from the asset
 * bundle manager. All text comes from SmartLocalization's LanguageManager by key.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIWidgetForHero : MonoBehaviour
{
    #region setting
    [SerializeField]
    Text heroNameText;

    [SerializeField]
    Image heroRankPlate;
    [SerializeField]
    Text heroRankText;

    [SerializeField]
    Color normalColor;
    [SerializeField]
    Color rareColor;
    [SerializeField]
    Color heroicColor;
    [SerializeField]
    Color legendaryColor;

    [SerializeField]
    Image heroThumbnail;

    [SerializeField]
    Text heroDescText;
    #endregion


    #region Public APIs
    public void UpdateEntity(HeroModel heroModel)
    {
        heroNameText.text = LanguageManager.Instance.GetTextValue("Hero." + heroModel.heroID);

        string descStr = string.Empty;
        // Each bonus key K selects the localized format string Bonus.K, which receives the bonus
        // value as {0}; every line starts with a bullet and ends with a newline.
        foreach (var bonus in heroModel.bonusList)
        {
            descStr += ("◎ " + string.Format(LanguageManager.Instance.GetTextValue("Bonus." + bonus.Key), bonus.Value) + "\n");
        }
        // An empty bonus list gives a single Bonus.None line with no trailing newline.
        if (heroModel.bonusList.Count == 0)
            descStr += ("◎ " + LanguageManager.Instance.GetTextValue("Bonus.None"));

        heroDescText.text = descStr;

        // Only these four rank strings are handled; any other rank leaves the plate color, text
        // color and rank text from the previous card.
        switch (heroModel.rank)
        {
            case "hero_normal":
                heroRankPlate.color = normalColor;
                heroRankText.color = normalColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_normal");
                break;
            case "hero_rare":
                heroRankPlate.color = rareColor;
                heroRankText.color = rareColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_rare");
                break;
            case "hero_heroic":
                heroRankPlate.color = heroicColor;
                heroRankText.color = heroicColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_heroic");
                break;
            case "hero_legendary":
                heroRankPlate.color = legendaryColor;
                heroRankText.color = legendaryColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank.hero_legendary");
                break;
        }

        // The skin ID is padded to three digits, so skin 7 gives thumb_007_01.
        heroThumbnail.sprite = AssetBundleManager.Instance.GetPreviewIcon("thumb_" + heroModel.skinID.ToString("D3") + "_01");
    }
    #endregion
}
