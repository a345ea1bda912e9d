/*
 * Represents one hub with an accepted vendor and product pair, together with the devices found
 * under it. InitDevice must succeed before AddDevice or IsSame are used, because both read the
 * stored hub. AddDevice matches devices by location prefix. For vendor 0x05AC it also fills
 * TrueManufacture and TrueProduct, which HubInfo uses when the device reports no strings of its
 * own.
 */
using welreTix.Support.UsbHub.LibUsb;

namespace welreTix.Support.UsbHub;

internal class UsbBaggage
{
    private UsbDevice _usbDevice;
    /// <summary>
    /// Maps accepted hub vendor IDs to product IDs, allowing one product per vendor.
    /// </summary>
    internal Dictionary<int, int> SmartDevices = new();
    public List<UsbDevice> Devices = [];

    internal UsbBaggage()
    {
        SmartDevices.Add(0x2109, 0x2817);
    }

    internal bool InitDevice(UsbDevice usbDevice)
    {
        if (usbDevice.Info.DeviceClass != (byte)ClassCode.Hub ||
            !SmartDevices.Keys.Contains(usbDevice.Info.VendorId) ||
            SmartDevices[usbDevice.Info.VendorId] != usbDevice.Info.ProductId) return false;
        bool d = usbDevice.IsOpen;
        _usbDevice = usbDevice;
        return true;
    }

    public bool AddDevice(UsbDevice usbDevice)
    {
        string ifEquales = _usbDevice.LocationId.ToString();
        // The location match is a string prefix test, so for hub location 12 a device at location
        // 123 also passes.
        if (!usbDevice.LocationId.ToString().StartsWith(ifEquales)) return false;
        if (usbDevice.VendorId == 0x05AC)
        {
            usbDevice.Info.TrueManufacture = "Apple Inc.";
            string name = "";
            switch (usbDevice.ProductId)
            {
                case 0x12AB: name = "iPad"; break;
                case 0x12AC: name = "iPhone"; break;
                case 0x12AF: name = "Watch"; break;
                case 0x12A8: name = "iPhone"; break;
                case 0x12A9: name = "iPad 2"; break;
                case 0x12A5: name = "iPad 3(CDMA)"; break;
                case 0x12A6: name = "iPad 3(3G, 16 GB)"; break;
                case 0x12A7: name = "TV Device"; break;
                case 0x12A2: name = "iPad 2(3G; 64GB)"; break;
                case 0x12A3: name = "iPad 2(CDMA)"; break;
                case 0x12A4: name = "iPad 3(wifi)"; break;
                case 0x12A1: name = "iPhone"; break;
                case 0x129F: name = "iPad 2"; break;
                case 0x12A0: name = "iPhone 4S"; break;
                case 0x129A: name = "iPad"; break;
                default: break;
            }
            usbDevice.Info.TrueProduct = name;
        }
        Devices.Add(usbDevice);
        return true;
    }

    internal bool IsSame(UsbDevice dev)
    {
        // Two hubs count as the same only when their LocationId values are equal.
        return _usbDevice.LocationId == dev.LocationId &&
               dev.LocationId.ToString().Contains(_usbDevice.LocationId.ToString());
    }
}
