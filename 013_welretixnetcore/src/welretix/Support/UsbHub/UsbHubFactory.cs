/*
 * Loads a native libusb library from a path and enumerates USB devices through a UsbContext,
 * grouping them with HubInfo.
 */
using System.Runtime.InteropServices;
using welreTix.Support.UsbHub.LibUsb;

namespace welreTix.Support.UsbHub;

public class UsbHubFactory {
    /// <summary>
    /// Initialize usb hun
    /// </summary>
    /// <param name="libusbPath">path to dynamic library</param>
    public bool  UsbHubFactoryInit(string libusbPath) {
        // Returns false for a missing file or for any load failure.
        if (!File.Exists(libusbPath)) return false;
        try {
            NativeLibrary.Load(libusbPath);
            return true;
        }
        catch { return false; }
    }
    /// <summary>
    /// get devices
    /// </summary>
    /// <returns>list of usb devices</returns>
    public List<DeviceUsbClass> FindDevice() {
        HubInfo hi = new HubInfo();
        using UsbContext context = new UsbContext();
        IEnumerable<UsbDevice> c = context.List();
        foreach (UsbDevice usbDevice in c) {
            // Each device is opened before grouping and closed afterwards only if opening
            // succeeded; a failed open prints a dashed separator line.
            bool isOpen = usbDevice.TryOpen();
            hi.IsBaggage(usbDevice);
            if (!isOpen) Console.WriteLine(new string('-', 50));
            else usbDevice.Close();
        }   
        return hi.GetDevices();
    }
}
