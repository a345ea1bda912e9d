using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Security;

namespace welreTix.netcore.Listener.Setters
{
    internal partial class SNMPSetter
    {
        /// <summary>The trap receiver's user (the stand-in SNMP library reads noAuthNoPriv v3 messages) and its cancellation source.</summary>
        private void InitBaseConsole()
        {
            _cancelationToken = new CancellationTokenSource();
            user = new User(new OctetString("Admin"));
        }
    }
}
