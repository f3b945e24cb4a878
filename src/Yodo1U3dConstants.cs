/*
 * Shared values for the ad wrappers: the native library name, ad event codes and banner alignment
 * flags.
 */
using UnityEngine;

public class Yodo1U3dConstants {

    /// <summary>
    /// In a DllImport, "__Internal" means the functions are linked into the iOS app itself.
    /// </summary>
    public const string LIB_NAME = "__Internal";

    // 广告的事件返回
    public enum AdEvent
    {
        AdEventError = -1,	// 广告出错
        AdEventClose = 0,	// 广告已经被关闭（AdColony中视频广告未发生点击事件的情况下被关闭）
        AdEventFinish = 1,	// 视频广告正常结束
        AdEventClick = 2,	// 广告被点击
        AdEventLoaded = 3,	// 视频已经加载完成
        AdEventDisplay = 4,	// 广告展示
        AdEventPurchase = 5,	// 广告视频的内购
    }
    
    // 广告Banner的方向
    public enum BannerAdAlign
    {
        /// <summary>
        /// Each alignment is its own bit, so values combine with |; for example Left|Top gives 1|8
        /// = 9.
        /// </summary>
        BannerAdAlignLeft     = 1 << 0,	// 向左
        BannerAdAlignHorizontalCenter = 1 << 1,	// 横向居中
        BannerAdAlignRight    = 1 << 2,	// 向右
        BannerAdAlignTop      = 1 << 3,	// 向上
        BannerAdAlignVerticalCenter   = 1 << 4,	// 纵向居中
        BannerAdAlignBotton   = 1 << 5,	// 向下
    }

}
