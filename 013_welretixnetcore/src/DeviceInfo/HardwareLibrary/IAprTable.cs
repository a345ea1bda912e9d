/*
 * Entry with MacAddress and IPAddress that also returns the full table as a list.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public interface IAprTable
    {
        string MacAddress { get; set; }
        string IPAddress { get; set; }

        List<IAprTable> GetAPRTable();
    }
}
