/*
 * Pairs one received SNMP message with the endpoint it came from and an IsV2 flag; the class only
 * stores these values and checks none of them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp
{
    [SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
        Justification = "Recommendation doesn't apply.")]
    public class ReceivedMessage
    {
        public ISnmpMessage Message { get; set; }
        public bool IsV2 { get; set; }
        public IPEndPoint Sender { get; set; }
    }
}
