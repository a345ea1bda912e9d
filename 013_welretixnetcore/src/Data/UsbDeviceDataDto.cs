namespace welreTix.netcore.Data
{
    /// <summary>
    /// A USB device on the attention list of the USB watcher.
    /// </summary>
    public class UsbDeviceDataDto
    {
        public Guid DeviceId { get; set; }
        public string Manufacturer { get; set; }
        public bool Connected { get; set; }
        public string UsbDeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool WatchDevice { get; set; }
        public bool WhiteListed { get; set; }
        public UsbDeviceClass DeviceClass { get; set; }
    }
}
