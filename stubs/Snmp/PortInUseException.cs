// Stands for the SNMP library's PortInUseException (…HardwareLibrary.Snmp.Messaging): the local UDP port a request
// needs is taken.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging
{
    public sealed class PortInUseException : OperationException
    {
        public PortInUseException(string message) : base(message) { }
    }
}
