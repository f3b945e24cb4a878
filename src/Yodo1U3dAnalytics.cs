/*
 * On the iPhone player only, calls the natively linked function that fetches server configuration;
 * elsewhere it does nothing.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Yodo1U3dAnalytics : MonoBehaviour {

    // 打开iOS平台获取服务器配置信息
	[DllImport ("__Internal")] 
    private static extern void UnityAnalyticsWithConfig();

    
    // 打开iOS平台获取服务器配置信息
    public static void AnalyticsWithConfig() 
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
        	UnityAnalyticsWithConfig();
        }
    }
}
