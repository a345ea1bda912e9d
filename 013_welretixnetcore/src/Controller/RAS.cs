/*
 * Holds network, remote and MPS host status values as strings, each mapped to a camelCase JSON
 * name for System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace welreTix.netcore.Controller
{
    public class RAS
    {
        [JsonPropertyName("networkStatus")]
        public string NetworkStatus { get; set; }

        [JsonPropertyName("remoteStatus")]
        public string RemoteStatus { get; set; }

        /// <summary>
        /// from remote host send to client
        /// </summary>
        [JsonPropertyName("remoteTrigger")]
        public string RemoteTrigger { get; set; }

        [JsonPropertyName("mpsHostname")]
        public string MpsHostname { get; set; }
    }
}
