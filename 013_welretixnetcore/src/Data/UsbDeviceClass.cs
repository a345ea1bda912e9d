namespace welreTix.netcore.Data
{
    /// <summary>
    /// Device class of a USB device, parsed from Win32_PnPSignedDriver.DeviceClass; anything else is OTHER.
    /// </summary>
    public enum UsbDeviceClass
    {
        OTHER,
        USB,
        HIDCLASS,
        KEYBOARD,
        MOUSE,
        DISKDRIVE,
        CAMERA,
        MEDIA,
        PRINTER
    }
}
