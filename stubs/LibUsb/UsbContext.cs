// Stand-in for the LibUsb context of the USB hub reader: lists the machine's USB devices from
// Linux sysfs (/sys/bus/usb/devices); on a machine without sysfs the list is empty.
namespace welreTix.Support.UsbHub.LibUsb;

public sealed class UsbContext : IDisposable
{
    private const string SysfsRoot = "/sys/bus/usb/devices";

    /// <summary>
    /// Every USB device (not its interfaces): sysfs entries with an idVendor file.
    /// </summary>
    public IEnumerable<UsbDevice> List()
    {
        if (!Directory.Exists(SysfsRoot))
        {
            return [];
        }
        return Directory.EnumerateDirectories(SysfsRoot)
            .Where(y => File.Exists(Path.Combine(y, "idVendor")))
            .Select(y => new UsbDevice(y))
            .ToList();
    }

    public void Dispose()
    {
    }
}
