using System.Net;
using Newtonsoft.Json;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Router
{
    /// <summary>
    /// A router's features read over SNMP (v1/v2c "public"): its interfaces and its IP addresses
    /// (ipAddrTable), as JSON for BasicData.FeaturesJson; null when the router shows neither.
    /// </summary>
    public class Router
    {
        public List<Dictionary<string, string>> Interfaces { get; set; }
        public List<Dictionary<string, string>> Addresses { get; set; }

        internal static async Task<string> GetRouter(IPEndPoint iPEnd, VersionCode type)
        {
            var router = new Router
            {
                Interfaces = Switcher.Switches.ReadTable(iPEnd, type, "1.3.6.1.2.1.2.2", "1.3.6.1.2.1.2.2.1"),
                Addresses = Switcher.Switches.ReadTable(iPEnd, type, "1.3.6.1.2.1.4.20", "1.3.6.1.2.1.4.20.1")
            };
            if (router.Interfaces == null && router.Addresses == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(router);
        }
    }
}
