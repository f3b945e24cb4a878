/*
 * Lazily created singleton that runs in-app purchases through an Android payment bridge. Purchase
 * looks up the coin bundle, asks the server for an order ID, then calls OneSDKManager.instance.Pay
 * with Java maps for the product and the role. PurchaseEnd takes the payment result and either
 * validates it with the server and credits coins, or records the order as lost.
 * currentPurchaseData carries the pending order between these calls, so a result is matched to the
 * latest Purchase. The remaining getters report app ID, channel, version and SKU strings.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections.Generic;
using System;

/// <summary>
/// OneSDK数据操作类
/// </summary>
public class OneSDKDataUtils
{
	private AndroidJavaObject mRoleInfo;
	private AndroidJavaObject mProductionInfo;

	private Dictionary<string, string> productionInfoTemplate;

	public static OneSDKDataUtils getInstance()
	{
		if (instance == null)
		{
			instance = new OneSDKDataUtils();
		}
		return instance;
	}

	private static OneSDKDataUtils instance;

	private PurchaseData currentPurchaseData;

    public bool checkFirstPurchase;

    public OneSDKDataUtils()
    {
        checkFirstPurchase = false;
        // The Java maps can only be built on Android, so elsewhere the role map and product
        // template stay null and the payment path needs Android.
        if (Application.platform == RuntimePlatform.Android)
        {
            initData();
        }
    }

    /// <summary>
    /// 对接第三方充值
    /// </summary>
    public void Purchase(string id)
    {

        // Bundles come from the server's cached list, and an unknown id logs an error and stops
        // before any loading UI or order request.
        CoinBundleModel _coinModel = ServerNetworkManager.Instance.CoinBundleList.Find((CoinBundleModel s) => { return s.id == id; });
        if (_coinModel == null)
        {
            Debug.LogError("Coin Bundle is missing.");
            return;
        }

        Debug.Log("OneSDKDataUtils.Purchase: " + id);
        // Each purchase replaces the stored pending order, which PurchaseEnd and the lost-order
        // handling read later.
        currentPurchaseData = new PurchaseData();
        currentPurchaseData.productID = id;
        currentPurchaseData.type = 1;
        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestServerOrderID(currentPurchaseData,
            //Successful request orderID.
            delegate (string orderID) {
                UIManager.Instance.HideCanvas("Loading Canvas");
                // An empty order ID only hides the loading canvas, so no payment starts and no
                // alert shows.
                if (string.IsNullOrEmpty(orderID))
                {
                    return;
                }
                currentPurchaseData.orderID = orderID;
                Debug.Log(string.Format("PurchaseManager.Purchase: '{0}'", id));
                //Pause game BGM when buying item(BEGIN).
                SoundManager.Instance.StopBGM();

                // Pay receives the real-money price, the product map filled from this bundle and
                // order ID, and the role map built in initData.
                OneSDKManager.instance.Pay(_coinModel.priceInRealMoney,getProductionInfo(_coinModel),getRoleInfo());
            },
            //Failed request orderID.
            delegate (string error) {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error, null, null, false);
            }
        );
    }

    /// <summary>
    /// OneSDK支付回调函数
    /// </summary>
    /// <param name="_code">支付状态.0：成功，42：支付取消，-1：支付失败</param>
    /// <param name="_msg">支付结果说明</param>
    public void PurchaseEnd(bool _success, int _code, string _msg)
    {
        //Resume game BGM after buying has done(END).
        SoundManager.Instance.RecoverFromPause();

        // Failures show the message with its code in brackets, except code 42, which closes
        // without an alert.
        if (!_success)
        {
            if (_code != 42)
                UIManager.Instance.ShowAlert(_msg + "(" + _code + ")", null, null, false);
        }
        else
        {
            UIManager.Instance.ShowCanvas("Loading Canvas");
            // A success reported by the SDK is checked with the server using the stored order
            // before any coins are granted.
            ServerNetworkManager.Instance.ValidateAndroidPurchase(currentPurchaseData,
                //Success
                delegate (int result) {
                    // The validation result goes to ChangePlayerCoins, and the bundle is looked up
                    // again by product ID so OutgameController can react to the purchase.
                    ServerNetworkManager.Instance.ChangePlayerCoins(result);
                    UIManager.Instance.HideCanvas("Loading Canvas");

                    CoinBundleModel coinData = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.id == currentPurchaseData.productID);
                    GameObject.FindObjectOfType<OutgameController>().OnPurchaseIAP(coinData);
                },
                //failed
                delegate (string error) {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    string errMsg = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.buy_fail_check_fail"), currentPurchaseData.orderID) + "\n" + error;
                    // The order is stored as lost, and HandleLostOrder runs with the same order ID
                    // whichever alert button is pressed.
                    ServerNetworkManager.Instance.AddLostOrder(currentPurchaseData.orderID);
                    System.Action onOk = () =>
                    {
                        ServerNetworkManager.Instance.HandleLostOrder(currentPurchaseData.orderID);
                    };
                    UIManager.Instance.ShowAlert(errMsg, onOk, onOk, false);
                }
            );
        }
    }

    private void DeleteLostOrder()
    {
        PlayerPrefs.DeleteKey("LostOrder");
    }

    private void initData()
    {

        // 设置角色信息,以Key-Value格式记录
        Dictionary<string, string> roleInfo = new Dictionary<string, string>();
        roleInfo.Add("roleId", "123456");// 角色ID
        roleInfo.Add("roleName", "角色名称"); // 角色名
        roleInfo.Add("roleLevel", "10"); //角色当前等级
        roleInfo.Add("roleCTimeroleCTime", "1382542569"); // 单位为s的时间戳
        roleInfo.Add("serverId", "0"); // 区服Id
        roleInfo.Add("serverName", "服务器名称"); // 区服名称
        roleInfo.Add("type", "enterServer"); // 事件类型 目前支持 enterServer（进入服务器）,levelUp（玩家升级）,createRole（创建角色）

        // Each pair is copied into a java.util.HashMap through JNI put calls so the Java side can
        // read it.
        mRoleInfo = new AndroidJavaObject("java.util.HashMap");

        foreach (KeyValuePair<string, string> info in roleInfo)
        {
            mRoleInfo.Call<string>("put", info.Key, info.Value);
        }

        
        // For each purchase, getProductionInfo overwrites orderNo, productId, productName,
        // productDesc and extendInfo, while count and productUnit keep the values set here.
        productionInfoTemplate = new Dictionary<string, string>();
        string authKey = ServerNetworkManager.Instance.AuthKey;
        productionInfoTemplate.Add("orderNo", authKey);// 订单
        productionInfoTemplate.Add("productId", "1234567890");// 商品id
        productionInfoTemplate.Add("productName", "商品名称");
        productionInfoTemplate.Add("productDesc", "productdesc支付描述");
        productionInfoTemplate.Add("count", 1 + "");
        productionInfoTemplate.Add("productUnit", "个"); // 单位
        productionInfoTemplate.Add("extendInfo", ServerNetworkManager.Instance.AuthKey);// 透传的参数
    }

    public AndroidJavaObject getProductionInfo(CoinBundleModel _coinModel)
    {
        // This reads currentPurchaseData, so it must run after Purchase has stored the order ID.
        productionInfoTemplate["orderNo"] = currentPurchaseData.orderID;
        productionInfoTemplate["productId"] = _coinModel.id;
        productionInfoTemplate["extendInfo"] = ServerNetworkManager.Instance.AuthKey;


        // Hero bundles use the hero's localized name, and coin bundles format the localized coin
        // text with the amount given.
        string contentTxt = _coinModel.isHero ? LanguageManager.Instance.GetTextValue("Hero." + _coinModel.heroID) : string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Coin"), _coinModel.givingAmount);
        productionInfoTemplate["productName"] = contentTxt;
        productionInfoTemplate["productDesc"] = contentTxt;

        // A new Java map is built on every call from the template's current values.
        mProductionInfo = new AndroidJavaObject("java.util.HashMap");

        foreach (KeyValuePair<string, string> info in productionInfoTemplate)
        {
            mProductionInfo.Call<string>("put", info.Key, info.Value);
        }
        return mProductionInfo;
    }


    public AndroidJavaObject getRoleInfo()
    {
        return mRoleInfo;
    }

    /// <summary>
    /// 获取应用的唯一标识
    /// </summary>
    public string GetAppID()
    {
        return Application.identifier;
    }

    /// <summary>
    /// 获取渠道标识
    /// </summary>
    public string GetAppChannel()
    {
        string mChannle = string.Empty;
        mChannle = OneSDKManager.instance.GetSdkChannel();

        string customParam = OneSDKManager.instance.GetCustomParam();

        // An empty channel falls back to a fixed label, and a non-empty custom parameter is
        // appended after "|", e.g. channel "abc" with parameter "x" gives "abc|x".
        if (string.IsNullOrEmpty(mChannle))
            mChannle = "OneSDK Channel";

        if (!string.IsNullOrEmpty(customParam))
            mChannle = mChannle + "|" + customParam;

        OutLog.LogError("====>>Channel:" + mChannle);
        return mChannle;
    }

    /// <summary>
    /// 获取应用的版本号
    /// </summary>
    public string GetAppVersion()
    {
        //机内版本号
        int mVersionNo = 0;
        mVersionNo = 45;

        // The build number is appended to the app version, e.g. version 1.2 gives "1.2.45".
        return Application.version + "." + mVersionNo;
    }

    /// <summary>
    /// 获取产品的SKU ID
    /// </summary>
    public string GetSKUID()
    {
        string mKey = string.Empty;

        mKey = "OneSDK_V2";

        return mKey;
    }

}
