using System.Collections.Concurrent;
using welreTix.netcore.Data;
using System.Xml.Serialization;
using welreTix.netcore.SmartHome.FritzBox.FritboxApi;
using static System.Net.Mime.MediaTypeNames;

namespace welreTix.netcore.TestForGateway
{
    /// <summary>
    /// Holds no state; the constructor does nothing.
    /// </summary>
    class GatewayModul
    {
        public GatewayModul()
        {
                
        }
    }
}
