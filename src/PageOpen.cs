/*
 * Opens outside pages: a video feed, the iOS store and review pages, and the Android market page.
 * On Android, OpenMarketPage asks the server for a force-update URL, opens it and quits. If that
 * request fails, an alert lets the user retry.
 */
using UnityEngine;
using System;

public class PageOpen : MonoBehaviour {
	[SerializeField]
	private string requestYoutube = "https://www.youtube.com/feed/subscriptions";
	[SerializeField]
	private string requestiOS = "https://itunes.apple.com/cn/app/idYOUR_APP_ID";
	[SerializeField]
	private string pageiOS = "https://itunes.apple.com/cn/app/idYOUR_APP_ID";
	[SerializeField]
	private string pageAndroid = @"market://details?id=com.example.citywatch";

	public void OpenYoutube(){
		Application.OpenURL (requestYoutube);
	}

	/// <summary>
	/// On platforms other than iOS and Android this does nothing.
	/// </summary>
	public void OpenMarketPage(){
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			OpeniOS ();
		}else if(Application.platform == RuntimePlatform.Android){
			OpenAndroidForceUpdateURL ();
		}
	}

	public void OpeniOS(){
		Application.OpenURL (pageiOS);
	}

	public void OpeniOSReview(){
		Application.OpenURL (requestiOS);
	}

	public void OpenAndroid(){
		// Rebuilds the market URL from the current app ID, replacing the serialized value.
		pageAndroid = String.Format (@"market://details?id={0}", OneSDKDataUtils.getInstance().GetAppID());
		Application.OpenURL (pageAndroid);
	}

    /// <summary>
    /// A loading canvas covers the request. When it succeeds, the app opens the returned URL and
    /// quits. When it fails, the alert's confirm action calls OpenMarketPage again, so the user can
    /// keep retrying.
    /// </summary>
    private void OpenAndroidForceUpdateURL(){
		UIManager.Instance.ShowCanvas ("Loading Canvas");
		WebRequestManager.Instance.RequestForceUpdateURL(OneSDKDataUtils.getInstance().GetAppChannel(), (url)=>{
			OutLog.LogNormal("====>>ForceUpdateURL:" + url);
			UIManager.Instance.HideCanvas ("Loading Canvas");
            Application.OpenURL(url);
			Application.Quit();
		}, (error)=>{
			UIManager.Instance.HideCanvas ("Loading Canvas");
			UIManager.Instance.ShowAlert(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.below_min_version"),()=>{
				FindObjectOfType<PageOpen>().OpenMarketPage();
			}, null, true);
		});
	}
}
