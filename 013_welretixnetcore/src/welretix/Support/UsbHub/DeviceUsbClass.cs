using welreTix.Support.UsbHub.LibUsb;

namespace welreTix.Support.UsbHub;

/// <summary>
/// One USB device under the supported hub, as the hub reader reports it.
/// </summary>
public class DeviceUsbClass
{
    public string SerialNumber { get; set; }
    public ClassCode DeviceClass { get; set; }
    public byte DeviceProtocol { get; set; }
    public byte DeviceSubClass { get; set; }
    public bool IsOnLoad { get; set; }
    public string LocationId { get; set; }
    public string Manufacturer { get; set; }
    public string Product { get; set; }
    public int ProductId { get; set; }
    public int VendorId { get; set; }
}
