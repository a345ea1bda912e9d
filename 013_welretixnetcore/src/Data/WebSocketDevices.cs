namespace welreTix.netcore.Data
{
    /// <summary>
    /// A device the gateway searches for over its web socket (GlobalData.DevicesToSearch).
    /// </summary>
    public class WebSocketDevices
    {
    }
}
