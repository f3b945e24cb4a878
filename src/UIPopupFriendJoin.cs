/*
 * Asks for a nickname, checks it and starts an in-game session with it, recording a join-to-room
 * statistic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupFriendJoin : UIPopup
{
    [SerializeField]
    private InputField nicknameField;

    [SerializeField]
    private InputField numberField;

    public override void Open()
    {
        base.Open();
        // The nickname box is emptied each time the pop-up opens.
        nicknameField.text = string.Empty;
    }

    public void OnJoinButton()
    {
        bool isInvalid = false;
        // Only letters, digits and whitespace are accepted, and there must be at least two
        // characters: "ab" passes, while "a!" and "a" fail.
        foreach (char c in nicknameField.text)
        {
            if (!Char.IsLetterOrDigit(c) && !Char.IsWhiteSpace(c))
            {
                isInvalid = true;
                break;
            }
        }

        if (nicknameField.text.Length < 2)
        {
            isInvalid = true;
        }

        if (nicknameField.text == string.Empty)
        {
            isInvalid = true;
        }

        if (isInvalid)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Join.Invalid");
        }
        else
        {
            // Both of these run only for a valid nickname, and the pop-up is not closed here.
            FindObjectOfType<OutgameController>().StartIngame(nicknameField.text, true, GameplayModeType.UNSET);
            RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_combat, RenvevoStatisticsDataType.JoinToRoom.ToString());
        }
    }
}
