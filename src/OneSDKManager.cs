/*
 * Wraps the Android OneSDK Java singleton for login, payment, account functions and ads, and
 * reports results to the game through the four callbacks given to Init. Init must run first,
 * because it stores the callbacks and publishes the static instance. OneSDKInit takes a message
 * string like the other handlers here; it fetches the Java instance and the current activity and
 * then calls OpenLogin, so every SDK call depends on it having run. Each SDK call is guarded by
 * CheckMethod, which asks the Java side whether the function is supported and always refuses in
 * the editor. Ad calls go straight to the activity object instead.
 */
using UnityEngine;
using LitJson;

public class OneSDKManager : MonoBehaviour
{
	/// <summary>
	/// Set in Init rather than Awake, so it stays null until Init runs.
	/// </summary>
	public static OneSDKManager instance;

	private AndroidJavaObject oneSDKJO;
	private AndroidJavaObject currentActivityJO;

	/// <summary>
	/// Becomes true on login success, or at once when login is unsupported.
	/// </summary>
	public bool isInit;
	
	private System.Action loginAction;
	private System.Action quitAction;
	private System.Action<string> alertAction;
	private System.Action<bool, int, string> purchaseEndAction;

	#region Params

	/// <summary>
	/// Result codes are grouped in tens per operation; within this class only PAYMENT_SUCCESS is
	/// compared.
	/// </summary>
	public const int PARAM_ERROR = -1;

	public const int INIT_SUCCESS = 1;
	public const int INIT_FAIL = 2;

	public const int LOGIN_SUCCESS = 11;
	public const int LOGIN_FAIL = 12;
	public const int LOGIN_CANCEL = 13;

	public const int LOGOUT_SUCCESS = 21;
	public const int LOGOUT_FAIL = 22;
	public const int LOGOUT_CANCEL = 23;

	public const int PAYMENT_SUCCESS = 31;
	public const int REPLACEMENT_SUCCESS = 32;
	public const int PAYMENT_FAIL = 33;
	public const int PAYMENT_FAIL_GET_ORDERNO = 34;
	public const int PAYMENT_FAIL_REPEAT = 35;
	public const int PAYMENT_FAIL_UNKNOWN = 36;
	public const int PAYMENT_WAITING = 41;
	public const int PAYMENT_CANCEL = 42;
	public const int PAYMENT_WANDOUJIA_MOBILE = 43;	// 使用豌豆荚移动OneSDK进行支付

	public const int REALNAME_REGISTER = 51;

	public const int ANTIADDICTION_QUERY = 52;

	public const int USERINFO_VALID = 61;
	public const int USERINFO_SUCCESS = 62;
	public const int USERINFO_FAIL = 63;

	public const int PLATFORM_ENTER = 71;
	public const int PLATFORM_ENTER_FAIL = 72;
	public const int PLATFORM_BACK = 73;

	public const int ACCOUNTSWITCH_SUCCESS = 81;
	public const int ACCOUNTSWITCH_FAIL = 82;
	public const int ACCOUNTSWITCH_CANCEL = 83;

	public const int EXIT_GAME = 91;

	public const int QUERY_ORDER_STATUS_SUCCESS = 101;
	public const int QUERY_ORDER_STATUS_FAIL = 102;
	public const int QUERY_ORDER_STATUS_DEALING = 103;
	public const int QUERY_ORDER_STATUS_UNKNOWN = 104;

	public const int SUBMITROLEINFO_SUCCESS = 110;
	public const int SUBMIRTOLEINFO_FAIL = 111;

	public const int EXITGAME_SUCCESS = 107;
	public const int EXITGAME_FAIL = 108;

	public const int PUSH_RECEIVED = 201;
	public const int PUSH_BIND = 202;
	#endregion
	
	/// <summary>
	/// Set by a Ready reward result and cleared by any other result or by a new load; ShowRewardAd
	/// acts only while it is true.
	/// </summary>
	private bool rewardAdReady;

	/// <summary>
	/// Because it is a public field it is serialized, so a value set on the component overrides
	/// this default.
	/// </summary>
	public string oneSDKClassName	= "com.baidu.mgame.onesdk.OneSDK";

	public void Init(System.Action _loginAction, System.Action _quitAction, System.Action<bool, int, string> _purchaseEndAction, System.Action<string> _alertAction)
	{
		isInit 				= false;
		loginAction 		= _loginAction;
		quitAction 			= _quitAction;
		purchaseEndAction 	= _purchaseEndAction;
		alertAction 		= _alertAction;
		instance = this;
	}

	/// <summary>
	/// Pay the specified _price, _productInfo and _roleInfo.
	/// </summary>
	/// <param name="_price">Price.</param>
	/// <param name="_productInfo">_product info.</param>
	/// <param name="_roleInfo">_role info.</param>
	public void Pay(string _price, AndroidJavaObject _productInfo, AndroidJavaObject _roleInfo)
	{
		if(!CheckMethod("pay"))
			return;
		OutLog.LogNormal("====>>OneSDK request payment.");
		
		AndroidJavaObject _hashMap = new AndroidJavaObject("java.util.HashMap");
		// The price is whole units times 100; for example, 6 becomes 600. int.Parse throws on a
		// decimal such as 6.00. Call<string> returns the map's previous value for the key, which
		// is null for a new key.
		_hashMap.Call<string>("put", "money", (int.Parse(_price) * 100).ToString());
		// Later putAll and put calls overwrite earlier keys, so role info wins over product info
		// and over money, and serverId always ends as 1.
		_hashMap.Call("putAll", _productInfo);
		_hashMap.Call("putAll", _roleInfo);
		_hashMap.Call<string>("put", "serverId" , "1");
		
		oneSDKJO.Call("callFunction", "pay", _hashMap);
		
	}
	
	/// <summary>
	/// Opens the login.
	/// </summary>
	public void OpenLogin()
	{
		// In the editor, or when the channel lacks openLogin, the game carries on as if logged in.
		if(!CheckMethod("openLogin"))
		{
			//如果没有调用登录SDK也继续做游戏
			isInit = true;
			if(loginAction != null) 
				loginAction();
			return;
		}
		
		OutLog.LogNormal("====>>OneSDK openLogin");
		oneSDKJO.Call("callFunction", "openLogin");
	}
	
	/// <summary>
	/// Opens the member center.
	/// </summary>
	public void OpenMemberCenter()
	{
		if(!CheckMethod("openMemberCenter"))
			return;
		OutLog.LogNormal("====>>OneSDK openMemberCenter");
		oneSDKJO.Call("callFunction", "openMemberCenter");
	}
	
	/// <summary>
	/// Gets the user info.
	/// </summary>
	public void GetUserInfo()
	{
		if(!CheckMethod("getUserInfo"))
			return;
		OutLog.LogNormal("====>>OneSDK getUserInfo");
		oneSDKJO.Call("callFunction", "getUserInfo");
	}
	
	/// <summary>
	/// Gets the user info success.
	/// </summary>
	public void GetUserInfoSuccess(string msg)
	{
		OutLog.LogNormal("====>>GetUserInfoSuccess:" + msg);
	}
	
	/// <summary>
	/// Ones the SDK logout.
	/// </summary>
	public void OneSDKLogout()
	{
		if(!CheckMethod("logout"))
			return;
		OutLog.LogNormal("====>>OneSDKLogout");
		oneSDKJO.Call("callFunction", "logout");
	}
	
	/// <summary>
	/// Creates the float button.
	/// </summary>
	public void CreateFloatButton()
	{
		if(!CheckMethod("createFloatButton"))
			return;
		OutLog.LogNormal("====>>OneSDK createFloatButton");
		oneSDKJO.Call("callFunction", "createFloatButton");
	}
	
	/// <summary>
	/// Destories the float button.
	/// </summary>
	public void DestoryFloatButton()
	{
		if(!CheckMethod("destoryFloatButton"))
			return;
		OutLog.LogNormal("====>>OneSDK destoryFloatButton");
		oneSDKJO.Call("callFunction", "destoryFloatButton");
	}
	
	/// <summary>
	/// Switchs the account.
	/// </summary>
	public void SwitchAccount()
	{
		if(!CheckMethod("switchAccount"))
			return;
		OutLog.LogNormal("====>>OneSDK switchAccount");
		oneSDKJO.Call("callFunction", "switchAccount");
	}
	
	/// <summary>
	/// Extended the info submit.
	/// </summary>
	public void ExtendInfoSubmit()
	{
		
	}
	
	/// <summary>
	/// 用户是否已经登录
	/// </summary>
	public bool IsLogined()
	{
		if(!CheckMethod("isLogined"))
			return false;
		OutLog.LogNormal("====>>OneSDK isLogined");
		return oneSDKJO.Call<bool>("callBooleanFunction", "isLogined");
	}
	
	/// <summary>
	/// 获取渠道标识
	/// </summary>
	public string GetSdkChannel()
	{
		if(!CheckMethod("getSdkChannel"))
			return "OneSDK Channel";
		OutLog.LogNormal("====>>OneSDK getSdkChannel");
		return oneSDKJO.Call<string>("callStringFunction", "getSdkChannel");
	}
	
	/// <summary>
	/// 获取三方渠道自定义参数
	/// </summary>
	public string GetCustomParam()
	{
		if(!CheckMethod("getCustomParam"))
			return string.Empty;
		
		OutLog.LogNormal("====>>OneSDK getCustomParam");
		return oneSDKJO.Call<string>("callStringFunction", "getCustomParam");
	}
	
	private bool CheckMethod(string _method)
	{
		// Checked first, so the editor never touches oneSDKJO; on a device, oneSDKJO must already
		// have been set by OneSDKInit.
		if(Application.isEditor)
			return false;
		
		bool isSupport = oneSDKJO.Call<bool>("isSupportFunction", _method);
		if(!isSupport)
			OutLog.LogNormal(string.Format("nonsupport {0}", _method));
		
		return isSupport;
	}
	
	public void PayEnd(string paymentResult)
	{
		OutLog.LogNormal("====>>Payment Result:" + paymentResult);
		// Expects JSON with an integer code and a msg field; for example, code 31 reports success,
		// while 32 (REPLACEMENT_SUCCESS) or any other code reports false along with the code and
		// message.
		JsonData _data = JsonMapper.ToObject(paymentResult);
		int _errorCode = (int)_data["code"];
		string _msg = _data["msg"].ToString();
		if(purchaseEndAction != null)
			purchaseEndAction(_errorCode == PAYMENT_SUCCESS, _errorCode, _msg);
	}
	
	/// <summary>
	/// Ons the SDK init.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void OneSDKInit(string msg)
	{
		OutLog.LogNormal("====>>OneSDKInit:" + msg);
		
		// The Java objects are obtained here rather than in Init, so SDK calls only work after
		// this handler has run.
		oneSDKJO = new AndroidJavaClass(oneSDKClassName).CallStatic<AndroidJavaObject>("getInstance");
		AndroidJavaClass _jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivityJO = _jc.GetStatic<AndroidJavaObject>("currentActivity");

		// Login is attempted only when both Java objects were obtained; otherwise the game is
		// alerted and nothing further happens.
		if(oneSDKJO == null || currentActivityJO == null)
		{
			OutLog.LogNormal("OneSDK Instance is null.");
			if(alertAction != null)
				alertAction("OneSDK Instance is null!!!");
		}
		else
		{
			OpenLogin();
		}
	}
	
	/// <summary>
	/// OneSDKs the login success.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void OneSDKLoginSuccess(string msg)
	{
		// isInit is set before loginAction runs, so the callback already sees it as true.
		isInit = true;
		OutLog.LogNormal("====>>OneSDKLoginSuccess:" + msg);
		if(loginAction != null)
			loginAction();
	}
	
	/// <summary>
	/// OneSDKs the login fail.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void OneSDKLoginFail(string msg)
	{
		OutLog.LogNormal("====>>OneSDKLoginFail:" + msg);
		if(alertAction != null)
			alertAction("OneSDK login failed!!!");
	}
	
	/// <summary>
	/// Receives the SDK message.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void ReceiveSDKMsg(string msg)
	{
		OutLog.LogNormal("====>>SDK Msg:" + msg);
	}
	
	/// <summary>
	/// Ons the restart.
	/// </summary>
	/// <param name="_msg">_msg.</param>
	public void onRestart(string _msg)
	{
		OutLog.LogNormal("====>>OneSDK onRestart");
	}
	
	/// <summary>
	/// Ons the pause.
	/// </summary>
	/// <param name="_msg">_msg.</param>
	public void onPause(string _msg)
	{
		OutLog.LogNormal("====>>OneSDK onPause");
	}
	
	/// <summary>
	/// Ons the resume.
	/// </summary>
	/// <param name="_msg">_msg.</param>
	public void onResume(string _msg)
	{
		OutLog.LogNormal("====>>OneSDK onResume");
	}
	
	/// <summary>
	/// Ons the activity result.
	/// </summary>
	/// <param name="_msg">_msg.</param>
	public void onActivityResult(string _msg)
	{
		OutLog.LogNormal("====>>OneSDK onActivityResult");
	}
	
	/// <summary>
	/// Ons the new intent.
	/// </summary>
	/// <param name="_msg">_msg.</param>
	public void onNewIntent(string _msg)
	{
		OutLog.LogNormal("====>>OneSDK onNewIntent");
	}
	
	/// <summary>
	/// Exits the SDK.
	/// </summary>
	public void ExitSDK()
	{
		// Only runs the quit callback given to Init; nothing is sent to the SDK.
		if(quitAction != null)
			quitAction();
	}
    #region Ads

    /// <summary>
    /// 广告相关
    /// </summary>
    public void ShowInterstitialAdDirect()
    {
        // Shows the interstitial at once, without waiting for a load result.
        OutLog.LogError("====>>ShowInterstitialAdDirect");
        if(currentActivityJO == null)
            return;
        currentActivityJO.Call("showInterstitialAd");
    }

    /// <summary>
    /// Shows the interstitial ad.
    /// </summary>
    public void ShowInterstitialAd()
    {
        // Showing takes two steps: this only requests a load, and LoadInterstitialAdResult shows
        // the ad when it receives Ready.
        LoadInterstitialAd();
    }
    
    public void LoadInterstitialAd()
    {
        if(currentActivityJO == null)
            return;
        currentActivityJO.Call("loadInterstitialAd");
    }
    
 	public void LoadInterstitialAdResult(string _result)
 	{
 		// Any result other than the exact string Ready is only logged.
 		if(_result == "Ready")
 		{
 			if(currentActivityJO == null)
            	return;
        	currentActivityJO.Call("showInterstitialAd");
 		}
 		else
 		{
 			OutLog.LogError(_result);
 		}
 	}

    /// <summary>
    /// Shows the reward ad.
    /// </summary>
    public void ShowRewardAd()
    {
        // A call made before a Ready result does nothing and reports nothing back.
        if(rewardAdReady)
        {
            currentActivityJO.Call("showRewardAd");
        }
    }

    /// <summary>
    /// Loads the reward ad.
    /// </summary>
    public void LoadRewardAd()
    {
        // Cleared before loading, so ShowRewardAd refuses until the next Ready arrives.
        rewardAdReady = false;
        if(currentActivityJO == null)
            return;
        currentActivityJO.Call("loadRewardAd");
    }
    
    public void RewardAdResult(string _result)
    {
        OutLog.LogError("====>>Ads:" + _result);
        
        if(_result == "Ready")
        {
        	rewardAdReady = true;
		}
		else if(_result == "Complete")
		{
        	// On Complete, sound is resumed and the next reward ad is requested at once.
        	SoundManager.Instance.RecoverFromPause();
        	rewardAdReady = false;
			LoadRewardAd();
		}
		else
		{
            // Failures and unrecognised results leave the flag false, and no reload is attempted.
            rewardAdReady = false;
            OutLog.LogError(_result);
		}
    }
    #endregion
}
