namespace welreTix.netcore.Data
{
    /// <summary>
    /// A USB arrival or removal: the history item sent to the backend and the device it is about.
    /// </summary>
    public class UsbChangeHistoryItem
    {
        public DeviceChangeHistoryItem DeviceHistoryItem { get; set; }
        public USBDeviceInfo UsbDeviceInfo { get; set; }
    }
}
