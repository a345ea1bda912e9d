using System.Collections.Generic;
using Newtonsoft.Json;

namespace welreTix.client.Models
{
    /// <summary>
    /// The gateway state the agent writes to ServiceSecurity\ip.rc as JSON.
    /// </summary>
    public class GatewayModel
    {
        public bool IsGateway { get; set; }

        public bool IsOfflineGateway { get; set; }

        public List<string> AlternateIPList { get; set; }

        /// <summary>
        /// Null when the text is no gateway JSON.
        /// </summary>
        public static GatewayModel GetData(string data)
        {
            try
            {
                return JsonConvert.DeserializeObject<GatewayModel>(data);
            }
            catch
            {
                return null;
            }
        }
    }
}
