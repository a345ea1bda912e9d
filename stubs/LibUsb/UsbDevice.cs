// Stand-in for the LibUsb device of the USB hub reader: one USB device read from its sysfs
// directory. Open means its device node (/dev/bus/usb/BBB/DDD) can be opened for reading.
using System.Globalization;

namespace welreTix.Support.UsbHub.LibUsb;

public sealed class UsbDevice
{
    private readonly string _sysfsPath;
    private FileStream _node;

    internal UsbDevice(string sysfsPath)
    {
        _sysfsPath = sysfsPath;
        Info = new UsbDeviceInfo
        {
            VendorId = ReadHex("idVendor"),
            ProductId = ReadHex("idProduct"),
            DeviceClass = (byte)ReadHex("bDeviceClass"),
            DeviceSubClass = (byte)ReadHex("bDeviceSubClass"),
            DeviceProtocol = (byte)ReadHex("bDeviceProtocol"),
            Manufacturer = Read("manufacturer"),
            Product = Read("product"),
            SerialNumber = Read("serial")
        };
        string power = Read("bMaxPower");
        if (power != null && int.TryParse(new string(power.TakeWhile(char.IsDigit).ToArray()), out int milliAmps))
        {
            ActiveConfigDescriptor = new ConfigDescriptor { MaxPower = milliAmps };
        }
        // Bus number followed by the port path digits: hub 1-2 is 12, a device on its port 3 is 123.
        string name = Path.GetFileName(sysfsPath);
        string digits = new string(name.Where(char.IsDigit).ToArray());
        LocationId = int.TryParse(digits, out int location) ? location : 0;
    }

    public UsbDeviceInfo Info { get; }

    public ConfigDescriptor ActiveConfigDescriptor { get; }

    public int LocationId { get; }

    public int VendorId => Info.VendorId;

    public int ProductId => Info.ProductId;

    public bool IsOpen => _node != null;

    public bool TryOpen()
    {
        if (_node != null)
        {
            return true;
        }
        try
        {
            int bus = int.Parse(Read("busnum"), CultureInfo.InvariantCulture);
            int dev = int.Parse(Read("devnum"), CultureInfo.InvariantCulture);
            _node = File.OpenRead($"/dev/bus/usb/{bus:D3}/{dev:D3}");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Close()
    {
        _node?.Dispose();
        _node = null;
    }

    private string Read(string attribute)
    {
        try
        {
            string path = Path.Combine(_sysfsPath, attribute);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private int ReadHex(string attribute)
    {
        return int.TryParse(Read(attribute), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value) ? value : 0;
    }
}

public sealed class UsbDeviceInfo
{
    public int VendorId { get; init; }
    public int ProductId { get; init; }
    public byte DeviceClass { get; init; }
    public byte DeviceSubClass { get; init; }
    public byte DeviceProtocol { get; init; }
    public string Manufacturer { get; init; }
    public string Product { get; init; }
    public string SerialNumber { get; init; }

    /// <summary>
    /// Names the hub reader sets for devices whose strings it knows better.
    /// </summary>
    public string TrueManufacture { get; set; }
    public string TrueProduct { get; set; }
}

public sealed class ConfigDescriptor
{
    /// <summary>
    /// Maximum current in mA.
    /// </summary>
    public int MaxPower { get; init; }
}

/// <summary>
/// USB device class codes.
/// </summary>
public enum ClassCode : byte
{
    PerInterface = 0x00,
    Audio = 0x01,
    Comm = 0x02,
    Hid = 0x03,
    Physical = 0x05,
    Image = 0x06,
    Printer = 0x07,
    MassStorage = 0x08,
    Hub = 0x09,
    Data = 0x0A,
    SmartCard = 0x0B,
    ContentSecurity = 0x0D,
    Video = 0x0E,
    PersonalHealthcare = 0x0F,
    DiagnosticDevice = 0xDC,
    Wireless = 0xE0,
    Application = 0xFE,
    VendorSpec = 0xFF
}
