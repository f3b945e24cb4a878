/*
 * Confirmation pop-up whose text and accept and cancel actions come from OpenWithValues, while the
 * plain Open only logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class UIPopupAlert : UIPopup
{
    [SerializeField]
    private Text contentText;

    private Action OnAcceptAction;
    private Action OnCancelAction;

    public override void Open()
    {
        Debug.LogWarning("UIPopupAlert shouldn't be open without parameters");
    }

    public void OpenWithValues(string textToUse, Action OnAccept, Action OnCancel)
    {
        // Calling base.Open directly runs the open animation and skips this class's warning
        // override.
        base.Open();

        contentText.text = textToUse;
        OnAcceptAction = OnAccept;
        OnCancelAction = OnCancel;
    }

    public void OnAcceptButton()
    {
        // Each action runs before Close, and Close still runs when no action was given.
        if (OnAcceptAction != null)
        {
            OnAcceptAction();
        }

        Close();
    }

    public void OnCancelButton()
    {
        if (OnCancelAction != null)
        {
            OnCancelAction();
        }

        Close();
    }
}
