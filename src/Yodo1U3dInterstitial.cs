/*
 * Static wrappers for the full-screen ad functions linked into the iOS app. Each wrapper calls its
 * native function only on the iPhone player. On other platforms it does nothing, and
 * SwitchFullScreenAd returns false.
 */
using UnityEngine;
using System.Runtime.InteropServices; 

public class Yodo1U3dInterstitial : MonoBehaviour {

    // 对iOS平台插屏进行初始化
	[DllImport ("__Internal")] 
    private static extern void UnityInitInterstitalSDK(string gameObjectName);
    
    // 切换iOS平台插页是否循环的属性
    [DllImport ("__Internal")] 
    private static extern bool UnitySwitchFullScreenAd();
    
    // 展示iOS平台插屏广告
    [DllImport ("__Internal")] 
    private static extern void UnityShowInterstitialAd();
    
    // 对iOS平台插屏进行初始化
    public static void InitInterstitalSDK() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	// Passes the native side the GameObject name held by Yodo1U3dSDK.SharedInstance.
        	UnityInitInterstitalSDK(Yodo1U3dSDK.SharedInstance.sdkGameObjectName);
        }
    }
    
    // 切换iOS平台插页是否循环的属性
    public static bool SwitchFullScreenAd() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	return UnitySwitchFullScreenAd();
        }
        // Off iOS this returns false without calling the native function.
        return false;
    } 
    
    // 展示iOS平台插屏广告
    public static void ShowInterstitialAd() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	UnityShowInterstitialAd();
        }
    }
}
