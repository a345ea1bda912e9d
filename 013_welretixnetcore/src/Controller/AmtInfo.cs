/*
 * Describes the JSON device report that TransformInfo and FromJson deserialize, mapping each
 * camelCase key to a property through JsonPropertyName, with nested Adapter objects for the wired
 * and wireless adapters. GetConfigState then reads the ControlMode text to classify the device's
 * provisioning state.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{

    /// <summary>
    /// One network adapter entry; keys missing from the JSON leave properties at their defaults, so
    /// the strings may be null.
    /// </summary>
    public class Adapter
    {
        [JsonPropertyName("isEnable")]
        public bool IsEnable { get; set; }

        [JsonPropertyName("linkStatus")]
        public string LinkStatus { get; set; }

        [JsonPropertyName("dhcpEnabled")]
        public bool DhcpEnabled { get; set; }

        [JsonPropertyName("dhcpMode")]
        public string DhcpMode { get; set; }

        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }

        [JsonPropertyName("osIpAddress")]
        public string OsIpAddress { get; set; }

        [JsonPropertyName("macAddress")]
        public string MacAddress { get; set; }
    }

    public class AmtInfo
    {
        [JsonPropertyName("amt")]
        public string Amt { get; set; }

        [JsonPropertyName("buildNumber")]
        public string BuildNumber { get; set; }

        [JsonPropertyName("controlMode")]
        public string ControlMode { get; set; }

        [JsonPropertyName("dnsSuffix")]
        public string DnsSuffix { get; set; }

        [JsonPropertyName("dnsSuffixOS")]
        public string DnsSuffixOS { get; set; }

        [JsonPropertyName("features")]
        public string Features { get; set; }

        [JsonPropertyName("hostnameOS")]
        public string HostnameOS { get; set; }

        [JsonPropertyName("operationalState")]
        public string OperationalState { get; set; }

        [JsonPropertyName("ras")]
        public RAS Ras { get; set; }

        [JsonPropertyName("sku")]
        public string Sku { get; set; }

        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("wiredAdapter")]
        public Adapter WiredAdapter { get; set; }

        [JsonPropertyName("wirelessAdapter")]
        public Adapter WirelessAdapter { get; set; }

        /// <summary>
        /// Has no try/catch, so malformed JSON throws to the caller; the JSON literal null returns
        /// null.
        /// </summary>
        public static AmtInfo FromJson(string json) =>
            JsonSerializer.Deserialize<AmtInfo>(json);

        /// <summary>
        /// Checks run in order: text containing "pre-provision" gives NotConfigured, "unknown"
        /// gives null, "client control" gives ClientControlMode, and any other text, including
        /// empty, gives AdminControlMode. A null ControlMode is logged, then throws
        /// NullReferenceException at the first Contains.
        /// </summary>
        public GetConfiguredMode? GetConfigState()
        {
            GlobalData.logger.LogInformation("Control mode " + this.ControlMode);
            if (this.ControlMode.Contains("pre-provision")) return GetConfiguredMode.NotConfigured;
            if (this.ControlMode.Contains("unknown")) return null;
            return this.ControlMode.Contains("client control") ? GetConfiguredMode.ClientControlMode : GetConfiguredMode.AdminControlMode;
        }

    }
}
