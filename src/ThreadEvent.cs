using System.Collections.Generic;

/// <summary>
/// 主線程處理事件
/// </summary>
public class ThreadEvent
{
    /// <summary>
    /// 要執行的事件Key
    /// </summary>
    public string Key;

    /// <summary>
    /// 參數列表
    /// </summary>
    public List<object> evParams = new List<object>();
}
