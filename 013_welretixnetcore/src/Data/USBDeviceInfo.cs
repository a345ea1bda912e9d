namespace welreTix.netcore.Data
{
    /// <summary>
    /// A USB device as Win32_PnPSignedDriver describes it.
    /// </summary>
    public class USBDeviceInfo
    {
        public USBDeviceInfo()
        {
        }

        /// <summary>
        /// From a device the USB reader or the watcher reported; its manufacturer is the driver
        /// provider here.
        /// </summary>
        public USBDeviceInfo(UsbDeviceDataDto data)
        {
            UsbDeviceID = data.UsbDeviceID;
            Name = data.Name;
            Description = data.Description;
            ProviderName = data.Manufacturer;
            WatchDevice = data.WatchDevice;
            DeviceClass = data.DeviceClass;
        }

        public string UsbDeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProviderName { get; set; }
        public bool WatchDevice { get; set; }
        public UsbDeviceClass DeviceClass { get; set; }
    }
}
