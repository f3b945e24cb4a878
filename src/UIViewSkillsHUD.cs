/*
 * Drives a skill bar that is shown only in team arena mode, made of a row of carried-skill icons,
 * a row of skills offered for selection and a level-up tip. Start switches the bar on or off by
 * mode, and Update then keeps it visible only while the timer is in FIGHTING. ShowSelectingPart
 * fills the offer slots from skill IDs. OnClickSelectSkill forwards a tapped slot index to the
 * local player's experience HUD target. ShowSelectedSkill copies an offer slot's sprite into the
 * carried slot for a level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIViewSkillsHUD : MonoBehaviour
{
    #region Settings
    [SerializeField]
    RectTransform           skillsHUD;
    [SerializeField]
    GridLayoutGroup         layoutCarriedSkills;
    [SerializeField]
    GridLayoutGroup         layoutSelectingSkills;
    
    [SerializeField]
    Image[]                 carriedSkills;
    [SerializeField]
    Image[]                 selectingSkills;
    [SerializeField]
    Text[]                  selectingSkillsName;

    [SerializeField]
    Text                    levelupTips;
    #endregion

    #region Others
    UIViewFloatingHUD       uiViewFloatingHUD;
    TimeController          timeController;
    #endregion

    #region Overrides.
    void Start()
    {
        // In any other mode the bar is hidden here and Update returns early, so it stays hidden
        // for the whole match.
        if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            skillsHUD.gameObject.SetActive(true);
            levelupTips.gameObject.SetActive(true);
            layoutSelectingSkills.gameObject.SetActive(false);
        }
        else // FFA
            skillsHUD.gameObject.SetActive(false);

        uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();
        timeController = FindObjectOfType<TimeController>();
    }

    void Update()
    {
        // Only care in Team Arena
        if (RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_ARENA)
            return;

        if ((timeController.timerMode == TimeController.TimerModeType.WAITING_OTHERS) || (timeController.timerMode == TimeController.TimerModeType.READY_FOR_FIGHT))
        {
            // Hide when waiting others or ready for fight
            skillsHUD.gameObject.SetActive(false);
        }
        else if (timeController.timerMode == TimeController.TimerModeType.FIGHTING)
        {
            // Show HUD when fighting
            skillsHUD.gameObject.SetActive(true);
        }
        else // Ending, Finished and Waiting for next game
        {
            // Hide the skill HUD
            skillsHUD.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Local functions.
    public void ShowSelectingPart(List<string> _skills)
    {
        // Loops over the IDs given, not the slots, so _skills must be no longer than
        // selectingSkills and selectingSkillsName. Slots past the list's end keep their earlier
        // icon and name.
        for (int i = 0; i < _skills.Count; i++)
        {
            // IDs are compared as strings against SkillId.ToString(), and an unknown ID leaves the
            // slot with no sprite and an empty name. The icon comes from Resources at SkillIcon/
            // plus SkillIconId, so icon id 12 loads SkillIcon/12.
            SkillModel skill = ServerNetworkManager.Instance.SkillBundleList.Find(s => s.SkillId.ToString() == _skills[i]);
            Sprite img = skill == null ? null : Resources.Load<Sprite>(string.Format("SkillIcon/{0}", skill.SkillIconId.ToString()));
            selectingSkills[i].sprite = img;
            selectingSkillsName[i].text = skill == null ? string.Empty : skill.SkillName;
        }

        // Show selecting skills in HUD
        layoutSelectingSkills.gameObject.SetActive(true);

        // Hide TIPS if not hide yet
        if (levelupTips.gameObject.activeSelf)
            levelupTips.gameObject.SetActive(false);
    }

    public void OnClickSelectSkill(int index)
    {
        // When no HUD item is found for the local player, the tap does nothing.
        FloatingHUDItemExpInBattle hudForLocalPlayer = uiViewFloatingHUD.GetHUDExpInBattle(PhotonNetwork.player, 0);
        if (hudForLocalPlayer != null)
        {
            // Send the selected skill via HUD item
            hudForLocalPlayer.Target.SelectedSkill(index);
        }
    }

    /// <summary>
    /// _level indexes carriedSkills and _index indexes selectingSkills. This must run before
    /// ShowSelectingPart overwrites the offer sprites, or the newer icon is copied.
    /// </summary>
    public void ShowSelectedSkill(int _level, int _index)
    {
        // Show the skill icon in the carried skills part.
        carriedSkills[_level].sprite = selectingSkills[_index].sprite;
        // White shows the copied sprite with no tint.
        carriedSkills[_level].color = Color.white;
    }

    public void SetSelectingPartStatus(bool _isVisible)
    {
        layoutSelectingSkills.gameObject.SetActive(_isVisible);
    }
    #endregion
}
