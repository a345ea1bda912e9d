/*
 * Holds, as settable properties with no logic of their own, the details taken from one received
 * SNMP message: sender endpoint, privacy provider, version, variables, timestamp, enterprise
 * identifier, header, security parameters and scope.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Security;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp
{
    [SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
        Justification = "Recommendation doesn't apply.")]
    public class ReceivedInfo
    {
        public IPEndPoint Sender { get; set; }
        public IPrivacyProvider Privacy { get; set; }
        public VersionCode Version { get; set; }
        /// <summary>
        /// The class never creates this list, so it stays null until a caller assigns one; check it
        /// before iterating.
        /// </summary>
        public List<Variable> Variables { get; set; }

        public uint TimeStamp { get; set; }

        public ObjectIdentifier Enterprise { get; set; }

        public Header Header { get; set; }
        public SecurityParameters Parameters { get; set; }
        public Scope Scope { get; set; }
    }
}
