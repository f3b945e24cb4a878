/*
 * Lets the player set or change their nickname. OpenAction fills the field with the current
 * nickname, or with a random name from the server when there is none yet, before opening.
 * OnChangeButton checks the text locally, asks the rename cost and asks for confirmation when it
 * isn't free. RenameAction then sends the name, refreshes the views and runs the optional callback
 * once. Close does nothing while the stored nickname is the empty string.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopupNickname : UIPopup
{
    [SerializeField]
    private InputField textField;

    /// <summary>
    /// The text Open puts in the field; it is read on every Open, so it has to be set first, as
    /// OpenAction does.
    /// </summary>
    private string defaultName;
    private System.Action callback;

    public void OpenWithCallback(System.Action _callback)
    {
        this.callback = _callback;
        OpenAction();
    }

    public void OpenAction()
    {
        // Without a nickname, a random name is requested; if that request fails, the popup still
        // opens with an empty field.
        if (string.IsNullOrEmpty(ServerNetworkManager.Instance.NickNameWithoutTail))
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestRandomName(delegate (string name)
            {
                this.defaultName = name;
                UIManager.Instance.HideCanvas("Loading Canvas");
                Open();
            }, delegate (string error)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                defaultName = string.Empty;
                Open();
            });
        }
        else
        {
            defaultName = ServerNetworkManager.Instance.NickNameWithoutTail;
            Open();
        }
    }

    public override void Open()
    {
        base.Open();
        textField.text = defaultName;
    }

    public override void Close()
    {
        if (ServerNetworkManager.Instance.NickNameWithoutTail != string.Empty)
        {
            base.Close();
        }
    }

    public void OnClickBtnRandomName()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestRandomName(delegate (string name)
        {
            textField.text = name;
            UIManager.Instance.HideCanvas("Loading Canvas");
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    public void OnChangeButton()
    {
        bool input_error = false;

        // Every character must be a letter, digit or whitespace, and the length must be 2 to 8. So
        // "ab 1" passes, while "a" and "abc_d" fail.
        foreach (char c in textField.text)
            if (!char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c))
            {
                input_error = true;
            }

        if (textField.text.Length < 2 || textField.text.Length > 8)
        {
            input_error = true;
        }

        if (textField.text == string.Empty)
        {
            input_error = true;
        }

        if (input_error)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.nickname_limit");
        }
        else
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            WebRequestManager.Instance.RequestRenameCost(delegate (int cost)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                // A zero cost renames at once. Otherwise an alert shows the cost, and RenameAction
                // runs only if the player confirms; the other choice does nothing.
                if (cost == 0)
                    RenameAction();
                else
                    UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Cost_Gold"), cost), RenameAction, delegate ()
                    {
                    });
            }, delegate (string error)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            });
        }
    }

    void RenameAction()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.SetPlayerName(textField.text, delegate ()
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            // The inventory is fetched again so the main view refreshes after the rename; an
            // option popup, if one exists, is refreshed too.
            ServerNetworkManager.Instance.GetInventory(FindObjectOfType<UIViewOutgameMain>().Refresh, delegate ()
            {

            });
            if (FindObjectOfType<UIPopupOption>() != null)
            {
                FindObjectOfType<UIPopupOption>().Refresh();
            }
            // The callback is cleared after it runs, so a later rename doesn't run it again.
            this.Close();
            if (callback != null)
            {
                callback();
                callback = null;
            }
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");

            // The error code is the text before the first '|'. Codes 1 and 4 become the localized
            // input error, and code 2 hands over to the outgame controller's short-of-coin notice
            // with no alert here. Any other code, or non-numeric text, shows the raw error.
            string[] results = error.Split('|');
            if (results.Length > 0)
            {
                int errorCode = 0;
                int.TryParse(results[0], out errorCode);
                switch (errorCode)
                {
                    case 1:
                    case 4:
                        error = LanguageManager.Instance.GetTextValue("UI.Message.Input_Error");
                        break;
                    case 2:
                        FindObjectOfType<OutgameController>().NoticeShortOfCoin();
                        return;
                    default:
                        break;
                }
            }

            UIManager.Instance.ShowAlert(error);
        });
    }
}
