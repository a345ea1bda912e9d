/*
 * Request method names in alphabetical order, ACK (0) to UPDATE (13); adding one alphabetically
 * shifts later values.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    public enum RequestMethods
    {
        ACK,
        BYE,
        CANCEL,
        INFO,
        INVITE,
        MESSAGE,
        NOTIFY,
        OPTIONS,
        PRACK,
        PUBLISH,
        REFER,
        REGISTER,
        SUBSCRIBE,
        UPDATE
    }
}
