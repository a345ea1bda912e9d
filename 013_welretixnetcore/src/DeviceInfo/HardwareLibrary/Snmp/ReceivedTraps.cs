/*
 * Carries two lists, the received messages and their extracted details; both stay null until
 * assigned, and nothing here keeps their lengths or order matched.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp
{
    [SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
        Justification = "Recommendation doesn't apply.")]
    public class ReceivedTraps
    {
        public List<ReceivedMessage> Messages { get; set; }
        public List<ReceivedInfo> Infos { get; set; }
    }
}
