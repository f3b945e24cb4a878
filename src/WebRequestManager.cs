/*
 * Wraps each game server call in a coroutine on one MonoBehaviour. A public method logs and starts
 * a private IEnumerator, which builds a URL from the static base and path fields, usually with the
 * player's AuthKey from ServerNetworkManager. It then sends a UnityWebRequest and waits for it.
 * Transport errors and non-200 codes go through ResponseError to the failure callback. Other
 * bodies are read by ParseResponseData into a status/message/data envelope, and CheckResponse
 * accepts only status 0. Profile responses also update ServerNetworkManager through
 * ParsePlayerProfileInfo, and Android purchase checks share a flag that allows one delayed retry.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;
using UnityEngine.Networking;

/// <summary>
///  伺服器request控制器
///  處理驗證及與Network Manager互動
/// </summary>
public class WebRequestManager : MonoBehaviour 
{
    /// <summary>
    /// Base used only by the login verification and new player calls; every other endpoint here
    /// starts from apiUrl. Path segments are joined by plain string concatenation, so the base has
    /// to end with a slash for the segments below to form a path.
    /// </summary>
    public static string loginUrl = "https://login.service.example/";
    /// <summary>
    /// Base for all calls except the two login ones and the statistics post, which takes its URL
    /// from the caller. It is public static and not readonly, so it can be reassigned, and each
    /// coroutine reads it at the moment it builds its URL.
    /// </summary>
    public static string apiUrl = "https://api.service.example/";

    /// <summary>
    /// Player path segment. It ends in a slash, so an enum name or the AuthKey can follow directly:
    /// apiUrl + nav + RequestType.coin_store gives the base followed by v1/player/coin_store.
    /// </summary>
    public static string nav = "v1/player/";
    /// <summary>
    /// Mail calls append the AuthKey and, for a single mail, its numeric id to this segment; the
    /// HTTP method then selects list, claim or delete.
    /// </summary>
    public static string navMail = "v1/mail/";
    /// <summary>
    /// Feedback posts go to this segment alone, with no AuthKey or id after it.
    /// </summary>
    public static string navFeedback = "v1/feedback/";
    /// <summary>
    /// Only the coupon verification uses this segment, followed by the word verify.
    /// </summary>
    public static string navCoupon = "v1/coupon/";
    /// <summary>
    /// Announcement calls use a v2 segment, unlike the v1 player, mail, feedback, coupon, tutorial
    /// and first purchase segments.
    /// </summary>
    public static string navNotice = "v2/announcement/";
    /// <summary>
    /// Tutorial GET and PUT both use this segment followed directly by the AuthKey, with no
    /// trailing slash.
    /// </summary>
    public static string navTutorial = "v1/tutorial/";
    public static string navAssetBundle = "static/unityhotfix/";
    /// <summary>
    /// The first purchase status GET and the reward claim PUT share this segment plus AuthKey and a
    /// trailing slash.
    /// </summary>
    public static string navPurchaseReward = "v1/first_purchase/";

    private static WebRequestManager instance;
    /// <summary>
    /// Lazy lookup. A read with nothing cached searches the loaded scenes with FindObjectOfType and
    /// caches what it finds. If no WebRequestManager exists, the getter returns null and searches
    /// again on the next read, so callers need one placed in a scene.
    /// </summary>
    public static WebRequestManager Instance {
        get {
            // Uses Unity's overloaded null test, so a cached component whose GameObject was
            // destroyed also counts as null and triggers a new search.
            if (instance == null)
            {
                instance = FindObjectOfType<WebRequestManager>();
            }
            return instance;
        }
    }
    
    /// <summary>
    /// Set as UnityWebRequest.timeout, which Unity reads in seconds, on every server request built
    /// in this class except the statistics post. When it expires, the request finishes as an error
    /// and takes the ResponseError branch, or the retry branch for Android purchase checks.
    /// </summary>
    private const int timeout = 10;

    /// <summary>
    /// get player info coroutine 物件
    /// </summary>
    private Coroutine requestInventoryData;
    /// <summary>
    /// 是否要重新驗證購買android
    /// </summary>
    private bool retryVerifyPurchaseAndroid;

    /// <summary>
    /// 伺服器回應資料
    /// </summary>
    public class ResponseData
    {
        /// <summary>
        /// Server status code. CheckResponse treats 0 as success and any other value as a
        /// rejection, whatever data holds.
        /// </summary>
        public int status;
        /// <summary>
        /// Envelope text passed to onFailure when a response is rejected. For the two player login
        /// flows, it is also copied into PlayerProfileInfo.loginType on success.
        /// </summary>
        public string message;
        /// <summary>
        /// Payload under the data key, or null when the body has no such key. Many handlers require
        /// it to be non-null before they call onSuccess, even when they pass nothing on.
        /// </summary>
        public JsonData data;
    }

    /// <summary>
    /// request的type
    /// </summary>
    private enum RequestType
    {
        /// <summary>
        /// The member names are what the code uses. Each member is concatenated or turned into a
        /// string as a URL segment or an error label, so renaming one changes the endpoint it
        /// reaches and the prefix of its failure text.
        /// </summary>
        add_coins = 0,
        box_store,
        buy_boxes,
        open_box,
        coin_store,
        avatars,
        verify_purchase,
        rename,
        battle_result,
        configs,
        verify_login,
        pay_check_onesdk,
        verify_coupon,
        feedback,
        mails,
        record_ads,
        create_order,
        random_room,
        random_name,
        rename_cost,
        open_boxes,
        force_update_url,
        signin_gift,
        report_bad_order,
    }

    /// <summary>
    /// 驗證登入
    /// </summary>
    /// <param name="_msg">驗證的json string</param>
    /// <param name="onSuccess">成功後要作的事</param>
    /// <param name="onFailure">驗證失敗要做的事</param>
    public void RequestVerifyLogin(string _msg, Action onSuccess, Action<string> onFailure)
    {
        // Returns at once. The result arrives later through exactly one of the callbacks, on the
        // main thread, once the coroutine sees the response, unless a parse step throws first.
        OutLog.LogNormal("Begin to verify login.");
        StartCoroutine(VerifyLoginAction(_msg, onSuccess, onFailure));
    }

    /// <summary>
    /// 驗證登入(Coroutine)
    /// </summary>
    /// <param name="_msg"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator VerifyLoginAction(string _msg, Action onSuccess, Action<string> onFailure)
    {
        // Posted to loginUrl rather than apiUrl: loginUrl + v1/player/ + verify_login.
        string _url = loginUrl + nav + RequestType.verify_login;
        // The caller's string is sent unchanged as the raw body. No AuthKey or other field is
        // added here, so the caller builds the whole JSON.
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_msg);

        // Built by hand rather than with UnityWebRequest.Post. This sends the bytes as a raw JSON
        // body with the content type set below instead of form-encoding them. The same pattern is
        // repeated by every JSON POST and PUT below.
        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        OutLog.LogNormal("Verify Login:" + _url);
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.verify_login.ToString(), _request, onFailure);
        else
        {
            // Parsing only happens after a transport success with code 200. A 200 body that is not
            // the expected envelope is handled inside ParseResponseData, not by the failure branch
            // above.
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Verify Login succeed.");

                // No payload is handed on. Success only means the envelope status was 0.
                if (onSuccess != null) onSuccess();
            }
            else
            {
                // Rejected envelopes pass the server's message. Transport failures pass the
                // "action - code / error" text built by ResponseError, so callers can receive
                // either form.
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        //Dispose
        _request.Dispose();
    }

    /// <summary>
    /// 請求成為新玩家
    /// </summary>
    /// <param name="_deviceInfo"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestAsNewPlayer(PlayerDeviceInfo _deviceInfo, Action<PlayerProfileInfo> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request as new player.");
        // Like the other public entry points, this only logs and starts the coroutine. It does not
        // check whether the device info is null.
        StartCoroutine(PlayAsNewPlayer(_deviceInfo, onSuccess, onFailure));
    }

    /// <summary>
    /// 成為新玩家(Coroutine)
    /// </summary>
    /// <param name="_deviceInfo"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator PlayAsNewPlayer(PlayerDeviceInfo _deviceInfo, Action<PlayerProfileInfo> onSuccess, Action<string> onFailure)
    {
        // Logging only. It compares the AuthKey in ServerNetworkManager with the uuid in the
        // supplied device info and with a freshly read device info.
        OutLog.LogNormal("Compare UUID:" + ServerNetworkManager.Instance.AuthKey + " | " + _deviceInfo.uuid + " | " + DeviceInfoManager.GetDeviceInfo().uuid);

        // New players are created by posting to the bare player path on loginUrl, with no AuthKey
        // or request type segment after it.
        string _url = loginUrl + nav;
        // The whole PlayerDeviceInfo is serialized by LitJson's JsonMapper, so its serializable
        // members become the keys of the JSON body.
        string _playerInfo = JsonMapper.ToJson(_deviceInfo);
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_playerInfo);

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        OutLog.LogNormal("Create New Player:" + _url + " | post value:" + _playerInfo);
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Create New Player", _request, onFailure);
        else
        {
            // The envelope is parsed before the success log, so the logged text is the raw body
            // whether or not the status turns out to be 0.
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Create New Player succeed."+_request.downloadHandler.text);

            if (CheckResponse(_responseData))
            {
                // ParsePlayerProfileInfo also pushes the profile into ServerNetworkManager through
                // RefreshPlayerInfo. The shared player state is updated before onSuccess runs, and
                // even when onSuccess is null.
                PlayerProfileInfo _profileInfo = ParsePlayerProfileInfo(_responseData.data);
                // For this endpoint the envelope message is kept as loginType on the profile
                // instead of being discarded.
                _profileInfo.loginType = _responseData.message;
                if (_profileInfo != null && onSuccess != null)
                    onSuccess(_profileInfo);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        //Dispose
        _request.Dispose();
    }

    /// <summary>
    /// 成為一般玩家
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestAsCommonPlayer(Action<PlayerProfileInfo> onSuccess, Action<string> onFailure)
    {
        string _authKey = ServerNetworkManager.Instance.AuthKey;
        // With no AuthKey the call stops here with only an error log. No coroutine starts and
        // neither callback is invoked, so a caller waiting for a callback gets no reply.
        if (string.IsNullOrEmpty(_authKey)) { Debug.LogError("uuid is null"); return; }

        OutLog.LogNormal("Begin to request as common player");
        StartCoroutine(PlayAsCommonPlayer(onSuccess, onFailure));
    }

    /// <summary>
    /// 成為一般玩家(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator PlayAsCommonPlayer(Action<PlayerProfileInfo> onSuccess, Action<string> onFailure)
    {
        // Logging only, comparing the stored AuthKey with the uuid from a fresh device info read.
        OutLog.LogNormal("Compare UUID:" + ServerNetworkManager.Instance.AuthKey + " | " + DeviceInfoManager.GetDeviceInfo().uuid);

        // Device info supplies the three query parameters appended below. The AuthKey is the last
        // path segment.
        PlayerDeviceInfo _deviceInfo = DeviceInfoManager.GetDeviceInfo();
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey;
        // The three placeholders are filled in order with appID, channel and appVersion. For
        // example, 10, 2 and 1.3 produce base +
        // v1/player/<AuthKey>?appid=10&channel=2&version=1.3. The values are inserted as they are,
        // without URL escaping.
        _url = string.Format(_url + "?appid={0}&channel={1}&version={2}", _deviceInfo.appID, _deviceInfo.channel, _deviceInfo.appVersion);

        OutLog.LogNormal("Get Player Info:" + _url);


        // A plain GET. UnityWebRequest.Get attaches a buffer download handler, which is what the
        // success branch reads through downloadHandler.text.
        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Play as regular player", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Get Player Info succeed."+ _request.downloadHandler.text);

            if (CheckResponse(_responseData))
            {
                // Same profile parsing as the new player flow, with the same RefreshPlayerInfo
                // side effect before onSuccess.
                PlayerProfileInfo _playerProfileInfo = ParsePlayerProfileInfo(_responseData.data);
                // The message is again copied into loginType, so both login flows give callers a
                // profile carrying the server's message.
                _playerProfileInfo.loginType = _responseData.message;
                if (_playerProfileInfo != null && onSuccess != null) onSuccess(_playerProfileInfo);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        //Dispose
        _request.Dispose();
    }

    /// <summary>
    /// 取得玩家資料
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestInventoryData(Action<PlayerProfileInfo> onSuccess, Action<string> onFailure) {
        // Only one inventory fetch is allowed to run. A new call stops the coroutine still in
        // flight, so only the latest caller's callbacks can fire. The stop happens before the
        // AuthKey check, so a call made without an AuthKey still cancels a pending fetch and
        // starts nothing.
        if (requestInventoryData != null) {
            StopCoroutine(requestInventoryData);
        }

        string _authKey = ServerNetworkManager.Instance.AuthKey;
        if (string.IsNullOrEmpty(_authKey)) { Debug.LogError("uuid is null"); return; }

        OutLog.LogNormal("Begin to Get Inventory.");
        // The handle is kept so the next call can stop this coroutine. The coroutine clears it
        // again when it reaches its end.
        requestInventoryData = StartCoroutine(RequestInventoryDataAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得玩家資料(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestInventoryDataAction(Action<PlayerProfileInfo> onSuccess, Action<string> onFailure)
    {
        // Same endpoint as PlayAsCommonPlayer but without the appid, channel and version query
        // string.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey;

        OutLog.LogNormal("Get Inventory:" + _url);


        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Get Inventory", _request, onFailure);
        else
        {
            OutLog.LogNormal("Get Inventory succeed.");

            // Unlike the login flows, this does not copy the message into loginType.
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // Parsing already stores the profile in ServerNetworkManager, even if no success
                // callback was given.
                PlayerProfileInfo _playerProfileInfo = ParsePlayerProfileInfo(_responseData.data);
                if (_playerProfileInfo != null && onSuccess != null)
                {
                    // The refresh event is raised only when onSuccess is present, after the
                    // profile has been stored and before the caller's callback. With a null
                    // onSuccess the data changes but no event is raised.
                    ServerNetworkManager.Instance.RefreshPlayerInfoEvent();
                    onSuccess(_playerProfileInfo);
                }
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        // Cleared only when the coroutine runs to this point. A coroutine stopped by a newer
        // RequestInventoryData call never gets here, and that newer call has already replaced the
        // handle with its own.
        requestInventoryData = null;

        _request.Dispose();
    }

    #region Coins Request Functions
    /// <summary>
    /// 取得金幣商店資料
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    public void RequestCoinStoreData(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request coin store data");
        // The coin store data is fetched on each call. Nothing is cached in this class.
        StartCoroutine(RequestCoinStoreDataAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得金幣商店資料(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestCoinStoreDataAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Catalogue path with no AuthKey: base + v1/player/coin_store.
        string _url = apiUrl + nav + RequestType.coin_store;

        OutLog.LogNormal("Get Coin Store data:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.coin_store.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Get Coin Store data succeed:" + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // The raw data node is handed on. Reading the bundle entries is done by the
                // caller.
                if (onSuccess != null) onSuccess(_responseData.data);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }
        _request.Dispose();
    }
    #endregion

    #region Box Request Functions

    /// <summary>
    /// 取得箱子商店資料
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    public void RequestBoxStoreData(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request box store data");
        // The box store data is fetched on each call. Nothing is cached in this class.
        StartCoroutine(RequestBoxStoreDataAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得箱子商店資料(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestBoxStoreDataAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Also without AuthKey: base + v1/player/box_store.
        string _url = apiUrl + nav + RequestType.box_store;

        OutLog.LogNormal("Get Box Store data:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.box_store.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Get Box Store data succeed.");
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                if (onSuccess != null) onSuccess(_responseData.data);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    
    /// <summary>
    /// 買箱子
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestBuyBox(string id, Action<int> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to buy box");
        // The bundle id is passed through to the path. No local check is made that it names a
        // known bundle.
        StartCoroutine(RequestBuyBoxAction(id, onSuccess, onFailure));
    }

    /// <summary>
    /// 買箱子 (Coroutine)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestBuyBoxAction(string id, Action<int> onSuccess, Action<string> onFailure)
    {
        // The bundle id is the final path segment: base + v1/player/<AuthKey>/buy_boxes/<id>.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.buy_boxes + "/" + id;

        OutLog.LogNormal("Buy Box:" + _url);

        // UnityWebRequest.Post with an empty string sends a POST with an empty form body.
        // Everything the server needs travels in the path.
        UnityWebRequest _request = UnityWebRequest.Post(_url, string.Empty);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.buy_boxes.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Buy Box succeed."+ _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // The amount given to the caller is not read from the response. It is looked up
                // locally in ServerNetworkManager.BoxBundleList by matching the bundle id. For
                // example, if the list holds a bundle with that id and givingAmount 5, onSuccess
                // receives 5. An id missing from the list gives 0, even though the server accepted
                // the purchase.
                BoxBundleModel boxBundle = ServerNetworkManager.Instance.BoxBundleList.Find(delegate(BoxBundleModel box) { return box.id == id; });
                if (onSuccess != null) onSuccess(boxBundle == null ? 0 : boxBundle.givingAmount);

                // The statistics call receives the same amount as text, or "0" when no bundle
                // matched. It is posted even when onSuccess is null.
                RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_buybox,boxBundle == null ? "0" : boxBundle.givingAmount.ToString());
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }
        _request.Dispose();
    }
    
    /// <summary>
    /// 開除一個箱子
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestBoxOpen(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to open box.");
        StartCoroutine(RequestBoxOpenAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 開除一個箱子 (Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestBoxOpenAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Opening one box needs no id: base + v1/player/<AuthKey>/open_box.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.open_box;

        OutLog.LogNormal("Box Open:" + _url);

        UnityWebRequest _request = UnityWebRequest.Post(_url, string.Empty);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.open_box.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Box Open succeed:" + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // Unlike most handlers here, this re-parses the whole body and passes the root
                // object, including status and message, rather than only the data node.
                if (onSuccess != null) onSuccess(JsonMapper.ToObject(_request.downloadHandler.text));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }


    /// <summary>
    /// 開多個箱子
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestOpenMultiBoxes(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to open multi boxes.");
        StartCoroutine(RequestOpenMultiBoxesAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 開多個箱子 (Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestOpenMultiBoxesAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Same shape as the single box call, but with the open_boxes segment.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.open_boxes;

        OutLog.LogNormal("Open multi boxes:" + _url);

        UnityWebRequest _request = UnityWebRequest.Post(_url, string.Empty);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.open_boxes.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Open multi boxes succeed:" + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // Only the data node is passed here. Callers of the single and multi open calls
                // therefore receive JSON rooted at different levels.
                if (onSuccess != null)
                    onSuccess(_responseData.data);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Buy Coin Request Functions

    /// <summary>
    /// 增加金幣
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestBuyCoin(int amount, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to buy coins");
        // The amount is forwarded as given. No range check is made before the request is built.
        StartCoroutine(RequestBuyCoinAction(amount, onSuccess, onFailure));
    }

    /// <summary>
    /// 增加金幣(Coroutine)
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestBuyCoinAction(int amount, Action onSuccess, Action<string> onFailure)
    {
        // Path: base + v1/player/<AuthKey>/add_coins.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.add_coins;

        OutLog.LogNormal("Buy Coin:" + _url);

        JsonData _json = new JsonData();
        // The body is a one-key object. For example, amount 50 is sent as {"coins":50}, and zero
        // or negative values are sent as given.
        _json["coins"] = amount;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        // Sent as PUT, built by hand so the raw JSON body and its content type are used.
        UnityWebRequest _request = new UnityWebRequest(_url, "PUT");//Put
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.add_coins.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Buy Coin succeed." + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // No new balance is passed on. The updated coin count has to be fetched
                // separately, for example through RequestInventoryData.
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Hero Request Functions

    /// <summary>
    /// 購買英雄造型
    /// </summary>
    /// <param name="_heroID"></param>
    /// <param name="_skinID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestBuyHeroSkin(string _heroID, string _skinID, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to buy hero skin");
        // Hero and skin ids go into the JSON body, not the path.
        StartCoroutine(RequestBuyHeroSkinAction(_heroID, _skinID, onSuccess, onFailure));
    }

    /// <summary>
    /// 購買英雄造型(Coroutine)
    /// </summary>
    /// <param name="_heroID"></param>
    /// <param name="_skinID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestBuyHeroSkinAction(string _heroID, string _skinID, Action onSuccess, Action<string> onFailure)
    {
        // Skin purchase uses its own v1/skin/buy/ path. The AuthKey goes in the body as uuid
        // rather than in the path.
        string _url = apiUrl + "v1/skin/buy/";
        OutLog.LogNormal("Buy Hero Skin:" + _url + "|" + _heroID + " - " + _skinID);

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        _json["avatar"] = _heroID;
        // Body keys: uuid from the AuthKey, avatar from the hero id, skinName from the skin id.
        _json["skinName"] = _skinID;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Buy Hero Skin", _request, onFailure);
        else
        {
            OutLog.LogNormal("Buy hero skin response :" + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Buy hero skin succeed." + _request.downloadHandler.text);
                // Success passes nothing on. The skins owned afterwards can be read through
                // RequestHeroSkins.
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得英雄的所有造型
    /// </summary>
    /// <param name="_heroID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestHeroSkins(string _heroID, Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request hero skins");
        StartCoroutine(RequestHeroSkinsAction(_heroID, onSuccess, onFailure));
    }

    /// <summary>
    /// 取得英雄的所有造型(Coroutine)
    /// </summary>
    /// <param name="_heroID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestHeroSkinsAction(string _heroID, Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Both the AuthKey and the hero id are path segments, with a trailing slash: base +
        // v1/skin/user_all/<AuthKey>/<heroID>/.
        string _url = apiUrl + "v1/skin/user_all/" + ServerNetworkManager.Instance.AuthKey + "/" + _heroID + "/";

        OutLog.LogNormal("Get hero skins:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Get hero skins", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Get hero skins succeed.");
                // Only the data node is given to the caller. Its layout is decided by the server.
                if (onSuccess != null) onSuccess(_responseData.data);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 選擇英雄
    /// </summary>
    /// <param name="heroID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestSelectHero(string heroID, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to select hero.");
        StartCoroutine(RequestSelectHeroAction(heroID, onSuccess, onFailure));
    }

    /// <summary>
    /// 選擇英雄(Coroutine)
    /// </summary>
    /// <param name="heroID"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestSelectHeroAction(string heroID, Action onSuccess, Action<string> onFailure)
    {
        // Selection goes to base + v1/player/<AuthKey>/avatars.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.avatars;
        OutLog.LogNormal("Select Hero:" + _url + " | " + heroID);

        JsonData _json = new JsonData();
        // The hero id is sent under the key name. For example, hero h1 gives {"name":"h1"}, sent
        // with PUT.
        _json["name"] = heroID;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "PUT");//Put
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.avatars.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Select Hero succeed." + _request.downloadHandler.text);
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Purchase Request Functions

    /// <summary>
    /// 向伺服器請求訂單編號
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestServerOrderID(PurchaseData _purchaseData, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request server order ID.");
        // The order id produced here is the one the purchase verification calls later send as
        // order_id.
        StartCoroutine(RequestServerOrderIDAction(_purchaseData, onSuccess, onFailure));
    }

    /// <summary>
    /// 向伺服器請求訂單編號(Coroutine)
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestServerOrderIDAction(PurchaseData _purchaseData, Action<string> onSuccess, Action<string> onFailure)
    {
        // create_order takes no AuthKey in the path. The player is identified by the uuid field
        // copied from the purchase data.
        string _url = apiUrl + nav + RequestType.create_order + "/";

        OutLog.LogNormal("Request Server OrderID:" + _url);

        JsonData _json = new JsonData();
        _json["type"] = _purchaseData.type;
        _json["uuid"] = _purchaseData.uuid;
        _json["product_id"] = _purchaseData.productID;
        _json["app_id"] = _purchaseData.appID;
        // The price is looked up locally in ServerNetworkManager.CoinBundleList by matching a
        // bundle id to the product id. When no bundle matches, the price field is sent as an empty
        // string.
        CoinBundleModel _coinModel = ServerNetworkManager.Instance.CoinBundleList.Find(delegate(CoinBundleModel c) { return c.id == _purchaseData.productID; });
        _json["price"] = _coinModel != null ? _coinModel.priceInRealMoney : string.Empty;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.create_order.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            // Besides status 0, the response must carry a data node. A status 0 reply without data
            // is reported as a failure with the server message.
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                OutLog.LogError("Request server orderID succeed.");
                // The order id is the data node's string form: for a JSON string that is its text,
                // and for a JSON number its digits.
                if (onSuccess != null) onSuccess(_responseData.data.ToString());
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 驗證購買收據
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void VerifyPurchaseReceipt(PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to verify purchase receipt.");
        // Callers pass a PurchaseData whose orderID, receipt and productID are already filled in.
        StartCoroutine(VerifyPurchaseReceiptAction(_purchaseData, onSuccess, onFailure));
    }

    /// <summary>
    /// 驗證購買收據(Coroutine)
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator VerifyPurchaseReceiptAction(PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
    {
        // Receipt checks go to base + v1/player/<AuthKey>/verify_purchase.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.verify_purchase;

        OutLog.LogNormal("Verify Purchase Receipt:" + _url);

        JsonData _json = new JsonData();
        _json["order_id"] = _purchaseData.orderID;
        _json["receipt"] = _purchaseData.receipt;
        CoinBundleModel _coinModel = ServerNetworkManager.Instance.CoinBundleList.Find(delegate(CoinBundleModel c) { return c.id == _purchaseData.productID; });
        // Same local price lookup as for order creation, giving an empty string for an unknown
        // product id.
        _json["price"] = _coinModel != null ? _coinModel.priceInRealMoney : string.Empty;
        // The app version is read from the current device info, not from the purchase data.
        _json["version"] = DeviceInfoManager.GetDeviceInfo().appVersion;

        OutLog.LogNormal("Verify Purchase Json:" + _json.ToJson());
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.verify_purchase.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Verify purchase receipt succeed.");
                // pid and coins are read from the top level of the body, beside status and
                // message, not from its data node. That is why the body is parsed a second time.
                JsonData _responseDataJson = JsonMapper.ToObject(_request.downloadHandler.text);
                // Missing either key turns a status 0 reply into a failure carrying the server
                // message.
                if (!_responseDataJson.ContainsKey("pid") || !_responseDataJson.ContainsKey("coins"))
                {
                    if (onFailure != null) onFailure(_responseData.message);
                }
                else if (onSuccess != null)
                {
                    // The statistics call, with the product id taken from pid, is posted only when
                    // a success callback exists.
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_buycoin, _responseDataJson["pid"].ToString());
                    // coins is cast to int, so it has to be a JSON integer. For example, a body
                    // with status 0, pid "p1" and coins 120 gives onSuccess(120).
                    onSuccess((int)_responseDataJson["coins"]);
                }
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 驗證android購買
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void VerifyPurchaseAndroid(PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to verify purchase for android.");
        // The retry flag is one field on this component, shared by every Android verification
        // running on it. Resetting it here gives this verification one retry.
        retryVerifyPurchaseAndroid = false;
        StartCoroutine(VerifyPurchaseAndroidAction(_purchaseData, onSuccess, onFailure));
    }

    /// <summary>
    /// 驗證android購買(Coroutine)
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator VerifyPurchaseAndroidAction(PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
    {
        // The verification path carries no AuthKey. The AuthKey goes in the body as uuid, together
        // with the order id.
        string _url = apiUrl + nav + RequestType.pay_check_onesdk + "/";

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        _json["order_id"] = _purchaseData.orderID;

        OutLog.LogNormal("Verify Purchase Android:" + _url + " | " + JsonMapper.ToJson(_json));
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
        {
            // On the first attempt, any failure schedules one retry instead of reporting: a
            // transport error, a non-200 code, a rejected status, or missing pid or coins. Only
            // after the retry has set the flag does a failure reach onFailure. Here that is
            // through ResponseError, with the code and error text.
            if (!retryVerifyPurchaseAndroid)
                StartCoroutine(RetryVerifyPurchaseAndroid(_purchaseData, onSuccess, onFailure));
            else if (onFailure != null)
                ResponseError(RequestType.pay_check_onesdk.ToString(), _request, onFailure);
        }
        else
        {
            // The body is parsed before it is logged, so the log line is written only for bodies
            // that ParseResponseData accepts.
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Receive verify purchase for android msg:" + _request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Verify purchase receipt succeed.");
                JsonData _responseDataJson = JsonMapper.ToObject(_request.downloadHandler.text);
                if (!_responseDataJson.ContainsKey("pid") || !_responseDataJson.ContainsKey("coins"))
                {
                    // A status 0 reply without pid and coins also counts as a failed first attempt
                    // and is retried. On the second attempt it passes the server message.
                    if (!retryVerifyPurchaseAndroid)
                        StartCoroutine(RetryVerifyPurchaseAndroid(_purchaseData, onSuccess, onFailure));
                    else if (onFailure != null)
                        onFailure(_responseData.message);
                }
                else if (onSuccess != null)
                {
                    RenvevoStatisticsUtil.Instance.PostAction(RenvevoStatisticsAction.cw_buycoin, _responseDataJson["pid"].ToString());
                    // Same success handling as the receipt check: statistics with pid, then the
                    // integer coins value.
                    onSuccess((int)_responseDataJson["coins"]);
                }
            }
            else
            {
                // A rejected status follows the same rule: retry once, then pass the server
                // message.
                if (!retryVerifyPurchaseAndroid)
                    StartCoroutine(RetryVerifyPurchaseAndroid(_purchaseData, onSuccess, onFailure));
                else if (onFailure != null)
                    onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 等待後重新驗證android購買(Coroutine)
    /// </summary>
    /// <param name="_purchaseData"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RetryVerifyPurchaseAndroid(PurchaseData _purchaseData, Action<int> onSuccess, Action<string> onFailure)
    {
        // Waits two seconds of scaled game time, since WaitForSeconds follows Time.timeScale. For
        // example, if attempt one fails at time t, attempt two starts at about t+2s with the flag
        // set, and its failure goes to onFailure.
        yield return new WaitForSeconds(2f);
        // Setting the flag before starting the second attempt is what stops that attempt from
        // scheduling a third.
        retryVerifyPurchaseAndroid = true;
        StartCoroutine(VerifyPurchaseAndroidAction(_purchaseData, onSuccess, onFailure));
    }
    #endregion

    #region Rename Request Functions

    /// <summary>
    /// 更改名稱
    /// </summary>
    /// <param name="_name"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestRename(string _name, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to rename.");
        // The name is passed through as given. No length or character check is made before
        // sending.
        StartCoroutine(RequestRenameAction(_name, onSuccess, onFailure));
    }

    /// <summary>
    /// 更改名稱(Coroutine)
    /// </summary>
    /// <param name="_name"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestRenameAction(string _name, Action onSuccess, Action<string> onFailure)
    {
        // Rename goes to base + v1/player/<AuthKey>/rename.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.rename;

        JsonData _json = new JsonData();
        // The body is {"new_name": name}.
        _json["new_name"] = _name;

        OutLog.LogNormal("Rename:" + _url + " | " + JsonMapper.ToJson(_json));
        // The name is encoded as UTF-8 bytes, so non-ASCII names reach the server as UTF-8 JSON.
        byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(_json));

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.rename.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Rename succeed.");
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得亂數名稱
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestRandomName(Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request random name.");
        // This only fetches a name. Applying it takes a separate RequestRename call.
        StartCoroutine(RequestRandomNameAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得亂數名稱(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestRandomNameAction(Action<string> onSuccess, Action<string> onFailure)
    {
        // The random name endpoint needs no AuthKey: base + v1/player/random_name/.
        string _url = apiUrl + nav + RequestType.random_name + "/";

        OutLog.LogNormal("Request random name:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.random_name.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Request random name succeed.");
                // The name is the data node's string form.
                if (onSuccess != null) onSuccess(_responseData.data.ToString());
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得更名花費
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestRenameCost(Action<int> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request rename cost.");
        StartCoroutine(RequestRenameCostAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得更名花費(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestRenameCostAction(Action<int> onSuccess, Action<string> onFailure)
    {
        // Here the request type comes before the AuthKey, the reverse of most player calls: base +
        // v1/player/rename_cost/<AuthKey>/.
        string _url = apiUrl + nav + RequestType.rename_cost + "/" + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request rename cost:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.rename_cost.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Request rename cost succeed." + _request.downloadHandler.text);
                // The cost is parsed with int.Parse from the data node's text. For example, data
                // 100 gives onSuccess(100), and a non-numeric value makes int.Parse throw.
                if (onSuccess != null) onSuccess(int.Parse(_responseData.data.ToString()));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Outgame Request Functions

    /// <summary>
    /// 通關結束報告遊戲獎勵及成績資料
    /// </summary>
    /// <param name="_battleResult"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void ReportBattleResult(string _battleResult, Action<OutgameController.GameCompleteResultData> onSuccess, Action onFailure)
    {
        OutLog.LogNormal("Begin to report battle result.");
        // The failure callback for this call carries no message, unlike the other requests here.
        StartCoroutine(ReportBattleResultAction(_battleResult, onSuccess, onFailure));
    }

    /// <summary>
    /// 通關結束報告遊戲獎勵及成績資料(Coroutine)
    /// </summary>
    /// <param name="_battleResult"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator ReportBattleResultAction(string _battleResult, Action<OutgameController.GameCompleteResultData> onSuccess, Action onFailure)
    {
        // Path: base + v1/player/<AuthKey>/battle_result. The caller supplies the whole JSON body
        // as a ready-made string.
        string _url = apiUrl + nav + ServerNetworkManager.Instance.AuthKey + "/" + RequestType.battle_result.ToString();
        OutLog.LogNormal("Report battle result:" + _url + " | " + _battleResult);

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_battleResult);

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
        {
            // A transport failure gives the callback no message. The code and error text only go
            // to the log.
            OutLog.LogNormal("Report battle result failed:" + _request.responseCode + " / " + _request.error);
            if (onFailure != null) onFailure();
        }
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            
            // The same no-message failure callback is used when the server rejects the status.
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Report battle result succeed."+ _request.downloadHandler.text);

                JsonData _responseDataJson = JsonMapper.ToObject(_request.downloadHandler.text);
                // Success needs all five level and experience keys at the top level of the body.
                // If any is missing, or onSuccess is null, neither callback runs.
                if (onSuccess != null &&
                    _responseDataJson.ContainsKey("prevLevel") &&
                    _responseDataJson.ContainsKey("currLevel") &&
                    _responseDataJson.ContainsKey("currExp") &&
                    _responseDataJson.ContainsKey("nextExp") &&
                    _responseDataJson.ContainsKey("rewardExp"))
                {
                    OutgameController.GameCompleteResultData _gameCompleteResultData = new OutgameController.GameCompleteResultData();
                    // Field mapping: prevLevel to previousLevel, currLevel to currentLevel,
                    // currExp to currentEXP, nextExp to requiredEXP, rewardExp to rewardExp. Each
                    // must be a JSON integer for the cast.
                    _gameCompleteResultData.previousLevel = (int)_responseDataJson["prevLevel"];
                    _gameCompleteResultData.currentLevel = (int)_responseDataJson["currLevel"];
                    _gameCompleteResultData.currentEXP = (int)_responseDataJson["currExp"];
                    _gameCompleteResultData.requiredEXP = (int)_responseDataJson["nextExp"];
                    _gameCompleteResultData.rewardExp = (int)_responseDataJson["rewardExp"];
                    // rewardCoins is optional. When it is absent, rewardCoin keeps the value a new
                    // GameCompleteResultData starts with.
                    if (_responseDataJson.ContainsKey("rewardCoins"))
                        _gameCompleteResultData.rewardCoin = (int)_responseDataJson["rewardCoins"];
                    onSuccess(_gameCompleteResultData);
                }
            }
            else
            {
                if (onFailure != null) onFailure();
            }
        }

        _request.Dispose();
    }
    #endregion


    #region Configs Request Functions

    /// <summary>
    /// 取得Server Config
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestConfig(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request config");
        // Config is fetched on each call. Nothing is cached here.
        StartCoroutine(RequestConfigAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得Server Config(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestConfigAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // The config is a static JSON file under the API base, not wrapped in the
        // status/message/data envelope. So neither ParseResponseData nor CheckResponse is used.
        string _url = apiUrl + "static/system_settings.json";

        OutLog.LogNormal("Get Config:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Get Config", _request, onFailure);
        else
        {
            string _responseData = _request.downloadHandler.text;
            // An empty body is the only failure this branch detects after a 200. Any other text
            // goes straight to parsing.
            if (!string.IsNullOrEmpty(_responseData))
            {
                if (onSuccess != null)
                {
                    // Every backslash is removed before parsing. A body written as {\"k\":1}
                    // becomes {"k":1}, and a backslash inside a string value is removed too.
                    _responseData = _responseData.Replace(@"\",string.Empty);
                    // Parsing happens only when a success callback exists. With onSuccess null the
                    // body is read and nothing more happens.
                    onSuccess(JsonMapper.ToObject(_responseData));
                }
            }
            else
            {
                if (onFailure != null) onFailure("config data is null");
            }
        }

        _request.Dispose();
    }
    #endregion

    /// <summary>
    /// 驗證優惠碼
    /// </summary>
    /// <param name="_coupon"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    public void RequestVerifyCoupon(string _coupon, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to verify coupon");
        StartCoroutine(RequestVerifyCouponAction(_coupon, onSuccess, onFailure));
    }

    /// <summary>
    /// 驗證優惠碼(Coroutine)
    /// </summary>
    /// <param name="_coupon"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestVerifyCouponAction(string _coupon, Action<string> onSuccess, Action<string> onFailure)
    {
        // The coupon path carries no AuthKey: base + v1/coupon/verify. The AuthKey and the code
        // travel in the body as uuid and code.
        string _url = apiUrl + navCoupon + "verify";

        OutLog.LogNormal("verify coupon:" + _url);

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        _json["code"] = _coupon;

        OutLog.LogNormal("Send coupon - " + _json.ToJson());
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.verify_coupon.ToString(), _request, onFailure);
        else
        {
            OutLog.LogNormal("Verify Coupon received - " + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // The caller gets the full response text, including status and message, and parses
                // it itself.
                if (onSuccess != null) onSuccess(_request.downloadHandler.text);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    #region Feed back Request Functions
    /// <summary>
    /// 發送意見反應
    /// </summary>
    /// <param name="_feedback"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestSendFeedback(string _feedback, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to send feedback");
        StartCoroutine(RequestSendFeedbackAction(_feedback, onSuccess, onFailure));
    }

    /// <summary>
    /// 發送意見反應(Coroutine)
    /// </summary>
    /// <param name="_feedback"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestSendFeedbackAction(string _feedback, Action onSuccess, Action<string> onFailure)
    {
        // Feedback posts to the bare v1/feedback/ segment.
        string _url = apiUrl + navFeedback;

        OutLog.LogNormal("Send Feedback:" + _url + " - " + _feedback);
        // The caller's string is sent unchanged as the JSON body. No AuthKey is added here.
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_feedback);

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.feedback.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Send Feedback succeed."+ _request.downloadHandler.text);
            // Only the status is checked. No data node is required for feedback.
            if (CheckResponse(_responseData))
            {
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Mail Request Functions

    /// <summary>
    /// 取得所有郵件
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestAllMails(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request all mails.");
        StartCoroutine(RequestAllMailsAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得所有郵件(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestAllMailsAction(Action<JsonData> onSuccess, Action<string> onFailure)
    {
        // Base + v1/mail/<AuthKey>/ is shared by the list, claim-all and delete-all calls. GET
        // lists, PUT claims and DELETE removes.
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request All Mails:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError(RequestType.mails.ToString(), _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request All Mails succeed." + _request.downloadHandler.text);

            // A status 0 reply without data is reported as a failure with the server message.
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                if (onSuccess != null) onSuccess(_responseData.data);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得郵件的所有獎勵
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void ClaimAllMailsRewards(Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to claim all mails rewards.");
        StartCoroutine(ClaimAllMailsRewardsAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得郵件的所有獎勵(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator ClaimAllMailsRewardsAction(Action<string> onSuccess, Action<string> onFailure)
    {
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Claim All Mails Rewards:" + _url);

        // PUT with the AuthKey text as body. UnityWebRequest.Put sends the string's bytes raw, and
        // no content type is set here.
        UnityWebRequest _request = UnityWebRequest.Put(_url, ServerNetworkManager.Instance.AuthKey);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Claim All Mails Rewards", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Claim All Mails Rewards succeed." + _request.downloadHandler.text);
            
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The data node is serialized back to a JSON string for the caller rather than
                // passed as a node.
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 刪除所有郵件
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void DeleteAllMails(Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to delete all mails.");
        StartCoroutine(DeleteAllMailsAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 刪除所有郵件(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator DeleteAllMailsAction(Action onSuccess, Action<string> onFailure)
    {
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Delete All Mails:" + _url);

        // Delete success is judged by the HTTP code alone. The body is never parsed, so a
        // rejection status inside a 200 reply still calls onSuccess.
        UnityWebRequest _request = UnityWebRequest.Delete(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
        {
            ResponseError("Delete All Mails", _request, onFailure);
        }
        else
        {
            if (onSuccess != null) onSuccess();
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得指定的郵件
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestSpecificMail(int id, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request specific mail.");
        StartCoroutine(RequestSpecificMailAction(id, onSuccess, onFailure));
    }

    /// <summary>
    /// 取得指定的郵件(Coroutine)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestSpecificMailAction(int id, Action<string> onSuccess, Action<string> onFailure)
    {
        // A single mail is addressed by appending its numeric id. For example, id 42 gives base +
        // v1/mail/<AuthKey>/42.
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/" + id;

        OutLog.LogNormal("Request Specific Mail:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Specific Mail", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Specific Mail succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The data node is passed on as serialized JSON text.
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得指定郵件的獎勵
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void ClaimSpecificMailRewards(int id, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request specific mail rewards.");
        StartCoroutine(ClaimSpecificMailRewardsAction(id, onSuccess, onFailure));
    }

    /// <summary>
    /// 取得指定郵件的獎勵(Coroutine)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator ClaimSpecificMailRewardsAction(int id, Action<string> onSuccess, Action<string> onFailure)
    {
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/" + id;

        OutLog.LogNormal("Request Specific Mail rewards:" + _url);

        // Claiming a single mail PUTs the id as text to the same URL the GET uses. For example, id
        // 42 sends the body 42.
        UnityWebRequest _request = UnityWebRequest.Put(_url, id.ToString());
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Specific Mail Rewards", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Specific Mail Rewards succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 刪除指定郵件
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void DeleteSpecificMail(int id, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to delete specific mail.");
        // The coroutine started here sends a DELETE for this mail id and calls onSuccess on any
        // 200 reply.
        StartCoroutine(DeleteSpecificMailRewardsAction(id, onSuccess, onFailure));
    }

    /// <summary>
    /// 刪除指定郵件(Coroutine)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator DeleteSpecificMailRewardsAction(int id, Action onSuccess, Action<string> onFailure)
    {
        // Same URL as the specific mail GET and PUT. The DELETE method selects removal.
        string _url = apiUrl + navMail + ServerNetworkManager.Instance.AuthKey + "/" + id;

        OutLog.LogNormal("Delete Specific Mail:" + _url);

        UnityWebRequest _request = UnityWebRequest.Delete(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Delete Specific Mail", _request, onFailure);
        else
        {
            OutLog.LogNormal("Delete Specific Mail succeed.");
            if (onSuccess != null) onSuccess();
        }

        _request.Dispose();
    }
    #endregion

    #region Announcement Request Functions

    /// <summary>
    /// 取得所有公告
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestAllNotices(Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request all notices.");
        StartCoroutine(RequestAllNoticesAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得所有公告(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestAllNoticesAction(Action<string> onSuccess, Action<string> onFailure)
    {
        // Notices use the v2 segment with the AuthKey and a trailing slash: base +
        // v2/announcement/<AuthKey>/.
        string _url = apiUrl + navNotice + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request All Notices:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Notices", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request All Notices succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The notice list is passed on as serialized JSON text of the data node.
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 取得指定的公告
    /// </summary>
    /// <param name="_id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestSpecificNotice(int _id, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request specific notice.");
        StartCoroutine(RequestSpecificNoticeAction(_id, onSuccess, onFailure));
    }

    /// <summary>
    /// 取得指定的公告(Coroutine)
    /// </summary>
    /// <param name="_id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestSpecificNoticeAction(int _id, Action<string> onSuccess, Action<string> onFailure)
    {
        // A single notice appends its id without a trailing slash. For example, id 7 gives base +
        // v2/announcement/<AuthKey>/7.
        string _url = apiUrl + navNotice + ServerNetworkManager.Instance.AuthKey + "/" + _id;

        OutLog.LogNormal("Request Specific Notice:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Specific Notice:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Specific Notice succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Ads Request Functions

    /// <summary>
    /// 請求廣告獎勵
    /// </summary>
    /// <param name="_id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestAdsRewards(int _id, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request ads rewards.");
        StartCoroutine(RequestAdsRewardsAction(_id, onSuccess, onFailure));
    }

    /// <summary>
    /// 請求廣告獎勵(Coroutine)
    /// </summary>
    /// <param name="_id"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestAdsRewardsAction(int _id, Action<string> onSuccess, Action<string> onFailure)
    {
        // Ad rewards post to base + v1/player/record_ads/, with the player in the body instead of
        // the path.
        string _url = apiUrl + nav + RequestType.record_ads + "/";

        OutLog.LogNormal("Request Ads Rewards:" + _url);

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        // For example, ad id 3 gives a body with uuid set to the AuthKey and adid 3 as a number.
        _json["adid"] = _id;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Ads Rewards:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Ads Rewards succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The reward data is passed on as serialized JSON text.
                if (onSuccess != null) onSuccess(JsonMapper.ToJson(_responseData.data));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Tutorial Request Functions

    /// <summary>
    /// 取得教學紀錄步驟
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestTutorialStep(Action<int> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request tutorial step.");
        StartCoroutine(RequestTutorialStepAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得教學紀錄步驟(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestTutorialStepAction(Action<int> onSuccess, Action<string> onFailure)
    {
        // Base + v1/tutorial/<AuthKey> with no trailing slash. ReportTutorialStepAction uses the
        // same URL with PUT.
        string _url = apiUrl + navTutorial + ServerNetworkManager.Instance.AuthKey;

        OutLog.LogNormal("Request Tutorial Step:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Tutorial Step:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Tutorial Step succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The step is parsed from the data node's JSON text, so data has to be a bare JSON
                // number. For example, data 3 serializes to 3 and gives onSuccess(3), while a
                // quoted "3" keeps its quotes and int.Parse throws.
                if (onSuccess != null) onSuccess(int.Parse(_responseData.data.ToJson()));
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 回報教學進度
    /// </summary>
    /// <param name="_step"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void ReportTutorialStep(int _step, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to report tutorial step.");
        StartCoroutine(ReportTutorialStepAction(_step, onSuccess, onFailure));
    }

    /// <summary>
    /// 回報教學進度(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator ReportTutorialStepAction(int _step, Action onSuccess, Action<string> onFailure)
    {
        string _url = apiUrl + navTutorial + ServerNetworkManager.Instance.AuthKey;
        JsonData _json = new JsonData();
        // For example, step 5 gives the body {"progress":5}.
        _json["progress"] = _step;

        OutLog.LogNormal("Report Tutorial Step:" + _url + " - " + JsonMapper.ToJson(_json));

        // UnityWebRequest.Put sends the JSON text as raw bytes. The content type is then set on
        // the next line.
        UnityWebRequest _request = UnityWebRequest.Put(_url, JsonMapper.ToJson(_json));
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;


        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Report Tutorial Step", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Report Tutorial Step succeed." + _request.downloadHandler.text);
            // Success also requires a data node, even though nothing is passed on.
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Room Request Functions

    /// <summary>
    /// 取得亂數房間名稱
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestRandomRoomName(Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request random room name.");
        StartCoroutine(RequestRandomRoomNameAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得亂數房間名稱(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestRandomRoomNameAction(Action<string> onSuccess, Action<string> onFailure)
    {
        // Path puts the type before the AuthKey: base + v1/player/random_room/<AuthKey>/.
        string _url = apiUrl + nav + RequestType.random_room + "/" + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request Random Room Name:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Random Room Name error:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Random Room Name succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The room name is the data node's string form.
                if (onSuccess != null) onSuccess(_responseData.data.ToString());
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Force Update Request Functions

    /// <summary>
    /// get force update URL from server
    /// </summary>
    /// <param name="_channel"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestForceUpdateURL(string _channel, Action<string> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request force update url.");
        StartCoroutine(RequestForceUpdateURLAction(_channel, onSuccess, onFailure));
    }

    /// <summary>
    /// get force update URL from server(Coroutine)
    /// </summary>
    /// <param name="_channel"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestForceUpdateURLAction(string _channel, Action<string> onSuccess, Action<string> onFailure)
    {
        // The channel becomes a path segment. For example, channel c1 gives base +
        // v1/player/force_update_url/c1/.
        string _url = apiUrl + nav + RequestType.force_update_url + "/" + _channel + "/";

        OutLog.LogNormal("Request Force Update URL:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Force Update URL error:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Force Update URL succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // The update URL is the data node's string form, passed on unchanged.
                if (onSuccess != null) onSuccess(_responseData.data.ToString());
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region Login Reward Request Functions

    /// <summary>
    /// 取得登入禮物資訊
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestLoginReward(Action<JsonData, bool> onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request login reward.");
        StartCoroutine(RequestLoginRewardAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 取得登入禮物資訊(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestLoginRewardAction(Action<JsonData, bool> onSuccess, Action<string> onFailure)
    {
        // Login gifts use their own segment after v1/: base + v1/signin_gift/all/<AuthKey>/.
        string _url = apiUrl + "v1/" + RequestType.signin_gift + "/all/" + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request Login RewardL:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Login Reward error:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Login Reward succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData) && _responseData.data != null)
            {
                // enable is read from the top level of the body, beside data, so the body is
                // parsed a second time.
                JsonData _rootJson = JsonMapper.ToObject(_request.downloadHandler.text);
                bool _enable = true;
                // When the key is missing, enable stays true. Otherwise its text goes through
                // bool.Parse, so a JSON true or false works, while 1 or 0 would throw.
                if (_rootJson.ContainsKey("enable"))
                    _enable = bool.Parse(_rootJson["enable"].ToString());

                if (onSuccess != null) onSuccess(_responseData.data, _enable);
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// redeem 指定第幾天的登入禮物
    /// </summary>
    /// <param name="_index"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestLoginRewardRedeem(int _index, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request login reward redeem.");
        // The index is forwarded as given. No range check is made here.
        StartCoroutine(RequestLoginRewardRedeemAction(_index, onSuccess, onFailure));
    }

    /// <summary>
    /// redeem 指定第幾天的登入禮物(Coroutine)
    /// </summary>
    /// <param name="_index"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestLoginRewardRedeemAction(int _index, Action onSuccess, Action<string> onFailure)
    {
        // Redemption posts to base + v1/signin_gift/redeem/, with the player in the body.
        string _url = apiUrl + "v1/" + RequestType.signin_gift + "/redeem/";

        OutLog.LogNormal("Request Login Reward Redeem:" + _url);

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        // For example, index 2 gives a body with uuid set to the AuthKey and index 2.
        _json["index"] = _index;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Login Reward Redeem:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Login Reward Redeem succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion


    #region Report Bad Purchase Order

    /// <summary>
    /// Starts a coroutine that posts the order id together with the AuthKey to report_bad_order.
    /// onSuccess receives no payload, and onFailure gets either the ResponseError text or the
    /// server message.
    /// </summary>
    public void RequestReportBadOrder(string _orderID, Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to report bad order");
        StartCoroutine(RequestReportBadOrderAction(_orderID, onSuccess, onFailure));
    }

    /// <summary>
    /// 回報錯誤訂單(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestReportBadOrderAction(string _orderID, Action onSuccess, Action<string> onFailure)
    {
        // Path without AuthKey: base + v1/player/report_bad_order/.
        string _url = apiUrl + nav + RequestType.report_bad_order + "/";
        OutLog.LogNormal("Report bad order:" + _url + "|" + _orderID);

        JsonData _json = new JsonData();
        _json["uuid"] = ServerNetworkManager.Instance.AuthKey;
        // This body uses the key orderId, while the purchase verification bodies use order_id.
        _json["orderId"] = _orderID;

        byte[] postBytes = System.Text.Encoding.Default.GetBytes(_json.ToJson());

        UnityWebRequest _request = new UnityWebRequest(_url, "POST");//Post
        _request.uploadHandler = new UploadHandlerRaw(postBytes);
        _request.downloadHandler = new DownloadHandlerBuffer();
        _request.SetRequestHeader("Content-Type", "application/json");
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Report bad order", _request, onFailure);
        else
        {
            OutLog.LogNormal("Report bad order response :" + _request.downloadHandler.text);
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                OutLog.LogNormal("Report bad order succeed.");
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }
    #endregion

    #region First Purchase Gift
    /// <summary>
    /// 請求首購禮物狀態
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestPurchaseRewardStatus(Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request purchase reward status.");
        StartCoroutine(RequestPurchaseRewardStatusAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 請求首購禮物狀態(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestPurchaseRewardStatusAction(Action onSuccess, Action<string> onFailure)
    {
        // Status GET on base + v1/first_purchase/<AuthKey>/. RequestPurchaseRewardAction uses the
        // same URL with PUT.
        string _url = apiUrl + navPurchaseReward + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request Purchase Reward Status:" + _url);

        UnityWebRequest _request = UnityWebRequest.Get(_url);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Purchase Reward Status:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Purchase Reward Status succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                if (onSuccess != null)
                {
                    // The status is stored in ServerNetworkManager.purchaseRewardStatus, not
                    // passed to the callback, and only when onSuccess is non-null. It is read from
                    // data.giftStatus with int.Parse. For example, giftStatus 1 sets
                    // purchaseRewardStatus to 1 before onSuccess runs.
                    ServerNetworkManager.Instance.purchaseRewardStatus = int.Parse(_responseData.data["giftStatus"].ToString());
                    onSuccess();
                }
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    /// <summary>
    /// 請求玩家的首購禮物
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void RequestPurchaseReward(Action onSuccess, Action<string> onFailure)
    {
        OutLog.LogNormal("Begin to request purchase reward.");
        StartCoroutine(RequestPurchaseRewardAction(onSuccess, onFailure));
    }

    /// <summary>
    /// 請求玩家的首購禮物(Coroutine)
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    /// <returns></returns>
    private IEnumerator RequestPurchaseRewardAction(Action onSuccess, Action<string> onFailure)
    {
        string _url = apiUrl + navPurchaseReward + ServerNetworkManager.Instance.AuthKey + "/";

        OutLog.LogNormal("Request Purchase Reward:" + _url);

        // Claiming the gift PUTs the AuthKey text as body to the same URL the status GET uses.
        UnityWebRequest _request = UnityWebRequest.Put(_url, ServerNetworkManager.Instance.AuthKey);
        _request.timeout = timeout;

        //Send
        yield return _request.Send();

        //Done
        if (_request.isError || _request.responseCode != 200)
            ResponseError("Request Purchase Reward:", _request, onFailure);
        else
        {
            ResponseData _responseData = ParseResponseData(_request.downloadHandler.text);
            OutLog.LogNormal("Request Purchase Reward succeed." + _request.downloadHandler.text);
            if (CheckResponse(_responseData))
            {
                // Success passes nothing on. An updated status can be read with
                // RequestPurchaseRewardStatus.
                if (onSuccess != null) onSuccess();
            }
            else
            {
                if (onFailure != null) onFailure(_responseData.message);
            }
        }

        _request.Dispose();
    }

    #endregion

    /// <summary>
    /// Shared transport failure reporting. For example, action coin_store with response code 404
    /// yields "coin_store - 404 / " followed by the request's error text, logged and then given to
    /// onFailure. For a connection error, the code part is whatever responseCode holds then.
    /// </summary>
    private void ResponseError(string action, UnityWebRequest _request, Action<string> onFailure)
    {
        OutLog.LogNormal(action + " - " + _request.responseCode + " / " + _request.error);
        if (onFailure != null) onFailure(action + " - " + _request.responseCode + " / " + _request.error);
    }

    /// <summary>
    /// 檢查接收到的的資料
    /// </summary>
    /// <param name="_data"></param>
    /// <returns></returns>
    private bool CheckResponse(ResponseData _data)
    { 
        // A null envelope counts as a failure. Callers then use its message.
        if (_data == null) return false;

        // Any non-zero status is logged as an error and rejected. For example, status 1 gives
        // false, and status 0 gives true whether or not data is present.
        if (_data.status != 0)
        {
            Debug.LogError("status error:" + _data.message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 解析接收到的回應資料
    /// </summary>
    /// <param name="_data"></param>
    /// <returns></returns>
    private ResponseData ParseResponseData(string _data)
    { 
        // JsonMapper.ToObject throws on text that is not JSON. An exception here ends the calling
        // coroutine without invoking either callback.
        JsonData _responseJson = JsonMapper.ToObject(_data);
        ResponseData _responseData = new ResponseData();
        // status and message are read without a ContainsKey check, and status is cast to int, so
        // the body must contain both keys with an integer status.
        _responseData.status = (int)_responseJson["status"];
        _responseData.message = _responseJson["message"].ToString();
        if (_responseJson.ContainsKey("data"))
        {
            // Only data is optional. Its absence leaves the field null, which the handlers that
            // test data report as a failure.
            _responseData.data = _responseJson["data"];
        }
        else
        { 
            _responseData.data = null;
        }

        return _responseData;
    }


    /// <summary>
    /// 解析玩家個人帳號資訊
    /// </summary>
    /// <param name="_data"></param>
    /// <returns></returns>
    private PlayerProfileInfo ParsePlayerProfileInfo(JsonData _data)
    {
        // The node is serialized first only to log it and to return null when the text is empty.
        string _playerInfoJsonString = _data.ToJson();
        OutLog.LogNormal("PlayerInfo:" + _playerInfoJsonString);
        if (string.IsNullOrEmpty(_playerInfoJsonString)) return null;

        PlayerProfileInfo _playerProfileInfo = new PlayerProfileInfo();
        // id, uuid, level, experiences, coins, boxes and avatars are read without a check. The
        // integer fields must be JSON integers for their casts. nickname, maxExp and adCount are
        // optional.
        _playerProfileInfo.id = (int)_data["id"];
        _playerProfileInfo.uuid = _data["uuid"].ToString();
        if (_data.ContainsKey("nickname"))
        {
            _playerProfileInfo.nickname = _data["nickname"].ToString();
        }
        else
        { 
            // A missing nickname is stored as an empty string rather than null.
            _playerProfileInfo.nickname = string.Empty;
        }
        _playerProfileInfo.level = (int)_data["level"];
        _playerProfileInfo.experiences = (int)_data["experiences"];
        if (_data.ContainsKey("maxExp"))
        {
            _playerProfileInfo.maxExp = (int)_data["maxExp"];
        }
        else
        { 
            // A missing maxExp is stored as -1.
            _playerProfileInfo.maxExp = -1;
        }
        _playerProfileInfo.coins = (int)_data["coins"];
        _playerProfileInfo.boxes = (int)_data["boxes"];
        // A missing adCount leaves the field at whatever a new PlayerProfileInfo holds.
        if (_data.ContainsKey("adCount"))
        {
            _playerProfileInfo.adCount = (int)_data["adCount"];
        }

        _playerProfileInfo._avatarsJson = _data["avatars"];
        // ParseAvatars reads from _avatarsJson, so the JSON has to be assigned before this call.
        _playerProfileInfo.ParseAvatars();

        // Each successful parse replaces the player data held by ServerNetworkManager. The new
        // player, common player and inventory flows all update that shared state before their own
        // callbacks run.
        ServerNetworkManager.Instance.RefreshPlayerInfo(_playerProfileInfo);
        return _playerProfileInfo;
    }

    /// <summary>
    /// 發送Duoku統計資訊
    /// </summary>
    /// <param name="url"></param>
    /// <param name="_form"></param>
    public void SendRenvevoStatistics(string url,WWWForm _form)
    {
        OutLog.LogNormal("Begin to Send Renvevo Statistics.");
        // The caller supplies both the URL and the form. No base URL or AuthKey from this class is
        // added.
        StartCoroutine(SendRenvevoStatisticsAction(url,_form));

    }

    /// <summary>
    /// 發送Duoku統計資訊(Coroutine)
    /// </summary>
    /// <param name="url"></param>
    /// <param name="_form"></param>
    /// <returns></returns>
    private IEnumerator SendRenvevoStatisticsAction(string url,WWWForm _form)
    {
        // The using block disposes the request when the block ends, including after resuming from
        // the yield. No timeout is set on this request.
        using (UnityWebRequest www = UnityWebRequest.Post(url, _form))
        {
            OutLog.LogNormal("Send Renvevo Statistics:" + url + " | post value:" + www.uploadHandler);
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.Send();
            // Errors are only logged, and there are no callbacks. Callers cannot learn whether the
            // statistics were delivered.
            if (www.isError)
            {
                Debug.Log("====>>Send Renvevo Statistics error:" + www.error);
            }
            else
            {
                Debug.Log("Send Renvevo Statistics complete!" + www.responseCode);
            }
        }
    }
}
