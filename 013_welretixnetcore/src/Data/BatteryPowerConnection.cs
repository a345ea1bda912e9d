/*
 * Power source of a battery device, with Unknown as value 0, the default.
 */
namespace welreTix.netcore.Data
{
    public enum BatteryPowerConnection
    {
        Unknown,
        Battery,
        AC,
        Usb,
        Wireless
    }
}
