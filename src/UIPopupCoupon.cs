/*
 * Redeems a typed coupon code. Codes shorter than 15 characters are refused locally, and others go
 * to the server while the loading canvas shows. A reply with a "type" field starts an inventory
 * reload, after which the main view is refreshed, the reward described by ParseResponse is shown,
 * the field is cleared and the pop-up closes. Every failure path hides the loading canvas and
 * leaves the pop-up open.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using LitJson;
using System;
using System.Collections;

public class UIPopupCoupon : UIPopup
{
    [SerializeField]
    private InputField textField;

    public void OnAcceptButton()
    {
        bool isTooShort = false;

        if (textField.text.Length < 15)
        {
            isTooShort = true;
        }

        if (isTooShort)
        {
            UIManager.Instance.ShowAlertLocalized("UI.Message.coupon_failed");
        }
        else
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            ServerNetworkManager.Instance.RedeemCoupon(textField.text, delegate(string response)
            {
                JsonData _responseData = JsonMapper.ToObject(response);
                // A reply without "type" cannot be described, so it is reported and the inventory
                // is not reloaded.
                if (((IDictionary)_responseData).Contains("type"))
                {
                    ServerNetworkManager.Instance.GetInventory(
                        delegate ()
                        {
                            UIManager.Instance.HideCanvas("Loading Canvas");
                            FindObjectOfType<UIViewOutgameMain>().Refresh();
                            UIManager.Instance.ShowAlert(ParseResponse(_responseData));
                            textField.text = string.Empty;
                            Close();
                        },
                        delegate ()
                        {
                            // If the inventory reload fails, only the loading canvas is hidden: no
                            // message is shown and the code stays in the field.
                            UIManager.Instance.HideCanvas("Loading Canvas");
                        });
                }
                else
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    UIManager.Instance.ShowAlertLocalized("Response data need type");
                }
            }, delegate(string error)
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            });
        }
    }

    private string ParseResponse(JsonData _responseData)
    {
        string _result = string.Empty;
        int _type = (int)_responseData["type"];
        // Type 0 is a coin reward of "count". When an "avatar" is present, the coins make up for a
        // hero the player already had, and the message names that hero.
        if(_type == 0)
        {
            int _amount = (int)_responseData["count"];
            if (((IDictionary)_responseData).Contains("avatar"))
            {
                JsonData _avatar = _responseData["avatar"];
                string _name = LanguageManager.Instance.GetTextValue("Hero." + _avatar["name"].ToString());
                _result = LanguageManager.Instance.GetTextValue("UI.Message.character_possessed") + _name + " - " + string.Format(LanguageManager.Instance.GetTextValue("UI.Message.coin_compensation"), _amount);
            }
            else
            {
                _result = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.thank_you_with_rewards"), _amount);
            }
        }
        else if (_type == 1)
        {
            int _amount = (int)_responseData["count"];
            // For a reply of {"type":1,"count":50}, 50 fills the level-up reward template.
            _result = string.Format(LanguageManager.Instance.GetTextValue("UI.Levelup.Reward"), _amount);
        }
        else
        {
            // Every other type is read as a new hero, named through its "Hero." localization key.
            JsonData _avatar = _responseData["avatar"];
            string _name = LanguageManager.Instance.GetTextValue("Hero." + _avatar["name"].ToString());
            _result = LanguageManager.Instance.GetTextValue("UI.Message.ObtainNewHero") + ":" + _name;
        }
        return _result;
    }
}
