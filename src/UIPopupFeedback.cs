/*
 * Checks a contact and a feedback message locally, then sends both to the server with the player's
 * auth key. On success it thanks the player and closes the pop-up; on failure it shows the error
 * and keeps the entered text.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using LitJson;
using System;

public class UIPopupFeedback : UIPopup
{
    [SerializeField]
    private InputField contactField;

    [SerializeField]
    private InputField contentField;

    public void OnAcceptButton()
    {
        bool isInvalid = false;

        string contact = contactField.text.Trim();
        string content = contentField.text.Trim();

        int contactLength = contactField.text.Length;
        int contentLength = contentField.text.Length;

        // Lengths are measured before trimming, so surrounding spaces count toward the 100 and 200
        // limits, while emptiness is judged on the trimmed text.
        if (contactLength > 100 || contentLength > 200 || string.IsNullOrEmpty(contact) || string.IsNullOrEmpty(content))
        {
            isInvalid = true;
        }

        if (isInvalid)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.feedback_failed");
        }
        else
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");

            // Only the trimmed values are sent.
            JsonData _postData = new JsonData();
            _postData["uuid"] = ServerNetworkManager.Instance.AuthKey;
            _postData["contact"] = contact;
            _postData["content"] = content;

            WebRequestManager.Instance.RequestSendFeedback(_postData.ToJson(),
                    delegate
                    {
                        UIManager.Instance.HideCanvas("Loading Canvas");
                        UIManager.Instance.ShowAlertLocalized("UI.Message.thank_you");
                        Close();
                    },
                    delegate (string error)
                    {
                        UIManager.Instance.HideCanvas("Loading Canvas");
                        // The error string is passed on as a localization key.
                        UIManager.Instance.ShowAlertLocalized(error);
                    });
        }
    }
}
