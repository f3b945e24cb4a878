using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class RenvevoPurchaseManager : MonoBehaviour
{
    // Singelton implementation
    private static RenvevoPurchaseManager instance = null;
	private static Action<string> lm;

public static RenvevoPurchaseManager Instance
{
    get
    {
        if(instance == null)
        {
            instance = GameObject.FindObjectOfType(typeof(RenvevoPurchaseManager)) as RenvevoPurchaseManager;
        }

        return instance;
    }
}

#if UNITY_IOS
	[DllImport ("__Internal")]
	private static extern void uInitSDK(string appID, string appKey, string appIdentifier);
	[DllImport ("__Internal")]
	private static extern void uSaveUserId(string uuid, bool isNewUser);
	[DllImport ("__Internal")]
	private static extern void uPay(string iapID);
    [DllImport ("__Internal")]
    private static extern void uPayStatisticsWithTransactionId(string transactionId, float payNum, string productId, string payType);
#endif
	
	public static void UnityInitSDK()
	{
		string oneAppID = "YOUR_APP_ID";
		string oneAppKey = "YOUR_APP_KEY";
		string oneAppIdentifier = "YOUR_APP_IDENTIFIER";
		#if UNITY_IOS
		uInitSDK(oneAppID, oneAppKey, oneAppIdentifier);
		#endif
	}

	public static void UnitySaveUserId(string uuid, bool isNewUser)
	{
		#if UNITY_IOS
		uSaveUserId(uuid, isNewUser);
		#endif
	}
		
	public static void UnityPay(string iapID)
	{
		#if UNITY_IOS
		PurchaseData currentPurchaseData = new PurchaseData();
		currentPurchaseData.productID = iapID;
		currentPurchaseData.type = 0;
		UIManager.Instance.ShowCanvas("Loading Canvas");
		WebRequestManager.Instance.RequestServerOrderID(currentPurchaseData,
		(string orderID) => {
			if(string.IsNullOrEmpty(orderID))
				UIManager.Instance.HideCanvas("Loading Canvas");
			else
			{
				currentPurchaseData.orderID = orderID;
				Debug.Log(string.Format("PurchaseManager.Purchase: '{0}'", iapID));
				SoundManager.Instance.StopBGM();
				uPay(iapID);
			}
		},
		(string error) => {			
			UIManager.Instance.HideCanvas("Loading Canvas");
			UIManager.Instance.ShowAlert(error, null, null, false);
		});
		#endif
    }

    public static void UnityPayStatisticsWithTransactionId(string transactionId, float payNum, string productId, string payType)
    {
        #if UNITY_IOS
        uPayStatisticsWithTransactionId(transactionId, payNum, productId, payType);
        #endif
    }

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}   
}
