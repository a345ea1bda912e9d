namespace welreTix.netcore.Data
{
    /// <summary>
    /// USB watch settings of this device: which changes raise an incident and which devices are watched.
    /// </summary>
    public class UsbWatcherSettingsDeviceDto
    {
        public bool AllChangesIncident { get; set; }
        public bool VolumeChangesIncident { get; set; }
        public string USBDeviceNames { get; set; }
        public List<UsbDeviceDataDto> AttentionUsbDevices { get; set; }
    }
}
