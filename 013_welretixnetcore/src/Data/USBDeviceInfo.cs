namespace welreTix.netcore.Data
{
    /// <summary>
    /// A USB device as Win32_PnPSignedDriver describes it.
    /// </summary>
    public class USBDeviceInfo
    {
        public string UsbDeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProviderName { get; set; }
        public bool WatchDevice { get; set; }
        public UsbDeviceClass DeviceClass { get; set; }
    }
}
