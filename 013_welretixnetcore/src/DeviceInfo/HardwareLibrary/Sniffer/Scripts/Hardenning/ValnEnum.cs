/*
 * Ratings from Passed (0) up to High (3), with Default last at 4.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{
    public enum ValnEnum
    {
        Passed,
        Low,
        Medium,
        High,
        Default
    }
}
