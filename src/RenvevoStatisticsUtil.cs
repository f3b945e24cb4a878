/*
 * Builds and posts analytics events. Each access to Instance rebuilds a shared record of app,
 * device, channel and network data, so the record reflects the network state at call time.
 * PostBattleResult and PostAction each build a JSON object with an ActionType and a TimeStamp,
 * base64-encode its text into the record's others field and call SendToServer. SendToServer
 * base64-encodes the whole record as JSON and posts it as a form through WebRequestManager.
 * Because others is overwritten on each post, the record only ever holds the latest event.
 */
using System;
using System.Text;
using LitJson;
using UnityEngine;

public class RenvevoStatisticsUtil
{
    /// <summary>
    /// Created on first access to Instance and kept from then on.
    /// </summary>
    private static RenvevoStatisticsUtil instance = null;
    private RenvevoStatisticsData renvevoStatistics;

    public static string url = "http://state.renvevo.com/bilog";

    public static RenvevoStatisticsUtil Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new RenvevoStatisticsUtil();
            }
            // Runs on every access, not only the first, so others is cleared and the device,
            // channel and network data are read again.
            instance.Init();
            return instance;
        }
    }

    private void Init()
    {
        renvevoStatistics = new RenvevoStatisticsData();
        PlayerDeviceInfo playerInfo = DeviceInfoManager.GetDeviceInfo();

        renvevoStatistics.appid = OneSDKDataUtils.getInstance().GetAppID();
        renvevoStatistics.deviceid = playerInfo.uuid;
        renvevoStatistics.sdkver = OneSDKDataUtils.getInstance().GetAppVersion();
        renvevoStatistics.channelid = OneSDKDataUtils.getInstance().GetAppChannel();

        string networkString = string.Empty;
        // Carrier data maps to mobile and a local network to wifi; anything else, including no
        // connection, maps to nonet.
        if(UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            networkString = "mobile";
        }
        else if(UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            networkString = "wifi";
        }
        else
        {
            networkString = "nonet";
        }

        renvevoStatistics.net_status = networkString;

        renvevoStatistics.platform = playerInfo.platform;

        // Pipe-separated device name, model and OS, in the form name|model|os.
        string ua = string.Empty;
        ua += (playerInfo.device_name + "|");
        ua += (playerInfo.device_model + "|");
        ua += playerInfo.os;
        renvevoStatistics.ua = ua;
        renvevoStatistics.others = string.Empty;
        renvevoStatistics.action = "citywatch_statistics";
    }



    public void PostBattleResult(GameplayModeType type, int k, int d, int a, string skills)
    {
        JsonData json = new JsonData();
        json["ActionType"] = RenvevoStatisticsAction.cw_combat_result.ToString();
        json["combat_result_mode"] = type.ToString();
        json["combat_result_kill"] = k.ToString();
        json["combat_result_death"] = d.ToString();
        json["combat_result_assist"] = a.ToString();
        json["combat_result_skills"] = skills;
        // Local-time ticks written as a decimal string.
        json["TimeStamp"] = DateTime.Now.Ticks.ToString();
        // The JSON text becomes bytes through Encoding.Default and then base64, so others carries
        // an encoded string rather than nested JSON.
        byte[] others = Encoding.Default.GetBytes(JsonMapper.ToJson(json));
        renvevoStatistics.others = Convert.ToBase64String(others);

        SendToServer();
    }


    public void PostAction(RenvevoStatisticsAction _action, string _data = "")
    {
        JsonData json = new JsonData();
        json["ActionType"] = _action.ToString();

        // Each action adds its own fields. Login and logout add profile data only when the manager
        // and its profile exist; otherwise only ActionType and TimeStamp are sent.
        if (_action == RenvevoStatisticsAction.cw_login)
        {
            if (ServerNetworkManager.Instance != null && ServerNetworkManager.Instance.PlayerProfileInfo != null)
            {
                json[RenvevoStatisticsDataType.LoginType.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.loginType;
                json[RenvevoStatisticsDataType.Boxes.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.boxes;
                json[RenvevoStatisticsDataType.Heroes.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.avatars.Count;
                json[RenvevoStatisticsDataType.Coins.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.coins;
            }
        }
        else if (_action == RenvevoStatisticsAction.cw_logout)
        {
            if (ServerNetworkManager.Instance != null && ServerNetworkManager.Instance.PlayerProfileInfo != null)
            {
                json[RenvevoStatisticsDataType.Boxes.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.boxes;
                json[RenvevoStatisticsDataType.Heroes.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.avatars.Count;
                json[RenvevoStatisticsDataType.Coins.ToString()] = ServerNetworkManager.Instance.PlayerProfileInfo.coins;
            }
        }
        else if (_action == RenvevoStatisticsAction.cw_combat)
        {
            json[RenvevoStatisticsAction.cw_combat.ToString()] = _data;
        }
        else if (_action == RenvevoStatisticsAction.cw_buybox)
        {
            // _data must be an integer string here: int.Parse throws on the default empty _data or
            // on any non-numeric text, and then nothing is sent.
            json["Amount"] = int.Parse(_data);
        }
        else if (_action == RenvevoStatisticsAction.cw_buycoin)
        {
            json["ProductID"] = _data;
        }
        else if (_action == RenvevoStatisticsAction.cw_tutorial)
        {
            // finish is true when inTutorial is false; progress is the local tutorial step.
            json["finish"] = !ServerNetworkManager.Instance.inTutorial;
            json["progress"] = ServerNetworkManager.Instance.LocalTutorialStep;
        }
        else
        {
            // Any other action is still sent, marked with an error field.
            json["error"] = "Action Undefined";
        }
        json["TimeStamp"] = DateTime.Now.Ticks.ToString();
        byte[] others = Encoding.Default.GetBytes(JsonMapper.ToJson(json));
        renvevoStatistics.others = Convert.ToBase64String(others);

        SendToServer();
    }

    /// <summary>
    /// The payload is base64-encoded twice: others inside the record, then the record's whole JSON.
    /// A receiver decodes data, parses the record, then decodes others to read the event.
    /// </summary>
    void SendToServer()
    {
        OutLog.LogNormal("====>RenvevoStatistics action:" + JsonUtility.ToJson(renvevoStatistics));
        // Encode the http data.
        byte[] recordBytes = Encoding.Default.GetBytes(JsonMapper.ToJson(renvevoStatistics));
        WWWForm wForm = new WWWForm();
        // The form's action field repeats the record's own action value.
        wForm.AddField("action", "citywatch_statistics");
        wForm.AddField("data", Convert.ToBase64String(recordBytes));
        
        // Send http post request.
        WebRequestManager.Instance.SendRenvevoStatistics(url, wForm);
    }
}

/// <summary>
/// Public fields that JsonMapper and JsonUtility serialize by name; others holds the base64 event
/// payload.
/// </summary>
public class RenvevoStatisticsData
{
    public string appid;
    public string deviceid;
    public string  sdkver;
    public string channelid;
    public string platform;
    public string ua;
    public string action = "citywatch_statistics";
    public string net_status = string.Empty;
    public string others = string.Empty;
}
