using System.Net;
using Newtonsoft.Json;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Switcher
{
    /// <summary>
    /// A switch's features read over SNMP (v1/v2c "public"): its ports (ifTable) and the bridge's
    /// learned addresses (dot1dTpFdbTable), as JSON for BasicData.FeaturesJson; null when it shows neither.
    /// </summary>
    public class Switches
    {
        public List<Dictionary<string, string>> Ports { get; set; }
        public List<Dictionary<string, string>> ForwardingTable { get; set; }

        internal static async Task<string> GetSwitch(IPEndPoint iPEnd, VersionCode type)
        {
            var switches = new Switches
            {
                Ports = ReadTable(iPEnd, type, "1.3.6.1.2.1.2.2", "1.3.6.1.2.1.2.2.1"),
                ForwardingTable = ReadTable(iPEnd, type, "1.3.6.1.2.1.17.4.3", "1.3.6.1.2.1.17.4.3.1")
            };
            if (switches.Ports == null && switches.ForwardingTable == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(switches);
        }

        /// <summary>The table's rows (see Methods.DistinctMessages), or null when the walk fails or is empty.</summary>
        internal static List<Dictionary<string, string>> ReadTable(IPEndPoint iPEnd, VersionCode type, string table, string entry)
        {
            try
            {
                var variables = Methods.Walk(new ObjectIdentifier(entry), "public", iPEnd, type, WalkMode.WithinSubtree,
                    SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 6000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES);
                var rows = Methods.DistinctMessages(variables, table, entry);
                return rows.Count > 0 ? rows : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
