/// <summary>
/// Holds a named event and a single untyped parameter.
/// </summary>
public class NotiData
{
    /// <summary>
    /// 事件名稱
    /// </summary>
    public string evName;

    /// <summary>
    /// 帶入參數
    /// </summary>
    public object evParam;

    /// <summary>
    /// Construct function.
    /// </summary>
    /// <param name="name">Notification name.</param>
    /// <param name="param">Notification body.</param>
    public NotiData(string name, object param)
    {
        evName = name;
        evParam = param;
    }
}
