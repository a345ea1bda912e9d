using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Gateway state of the device, kept as JSON in the service folder (ip.rp).
    /// </summary>
    public class GatewayModel
    {
        public bool IsGateway { get; set; }
        public bool IsOfflineGateway { get; set; }
        public List<string> AlternateIPList { get; set; }

        /// <summary>
        /// Reads the model from the JSON file at path.
        /// </summary>
        public static GatewayModel GetData(string path)
        {
            return JsonConvert.DeserializeObject<GatewayModel>(File.ReadAllText(path));
        }
    }
}
