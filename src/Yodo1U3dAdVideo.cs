/*
 * Static wrappers that call functions linked into the iOS app. Each wrapper calls its native
 * function only when running on the iPhone player. On any other platform it does nothing, and the
 * bool queries return false.
 */
using UnityEngine;
using System.Runtime.InteropServices; 

public class Yodo1U3dAdVideo : MonoBehaviour {

    // 初始化iOS平台的SDK
	[DllImport ("__Internal")] 
    private static extern void UnityInitAdVideoSDK();

    // 鉴定iOS平台的视频是否已经准备好
    [DllImport ("__Internal")] 
    private static extern bool UnityHasAdVideo();
    
    // 切换iOS平台视频是否循环的属性
    [DllImport ("__Internal")] 
    private static extern bool UnitySwitchAdVideo();
    
    // 展示iOS平台的视频
    [DllImport ("__Internal")] 
    private static extern void UnityShowAdVideo(string callbackGameObj, string callbackMethod);
    



    // 初始化iOS平台的SDK
    public static void InitAdVideoSDK() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	UnityInitAdVideoSDK();
        }
    }
    
    // 鉴定iOS平台的视频是否已经准备好
    public static bool HasAdVideo() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	return UnityHasAdVideo();
        }
        // On other platforms this reports that no video is ready.
        return false;
    } 
    
    // 切换iOS平台视频是否循环的属性
    public static bool SwitchAdVideo() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	return UnitySwitchAdVideo();
        }
        return false;
    } 
    
    // 展示iOS平台的视频
    public static void ShowAdVideo() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	// The native side receives the GameObject name from Yodo1U3dSDK.SharedInstance and the
        	// method name Yodo1U3dSDKCallBackResult as the target for its result.
        	UnityShowAdVideo(Yodo1U3dSDK.SharedInstance.sdkGameObjectName, "Yodo1U3dSDKCallBackResult");
        }
    }
}
