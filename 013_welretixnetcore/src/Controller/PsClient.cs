/*
 * Newtonsoft.Json targets for the JSON that PowerShell's Get-NetNeighbor | ConvertTo-Json writes,
 * filled by NetworkInventoryController.GetReachableClientsFromJsonAsync. Each JsonProperty names
 * the exact JSON key, and keys without a matching property are ignored under Newtonsoft's default
 * settings. NetworkInventoryController and RemoteClient read State, IPAddress and
 * LinkLayerAddress: State drives the reachability filter, and the other two feed the RemoteClient
 * constructor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace welreTix.netcore.Controller
{
    public class CimSystemProperties
    {
        [JsonProperty("Namespace")]
        public string Namespace { get; set; }

        [JsonProperty("ServerName")]
        public string ServerName { get; set; }

        [JsonProperty("ClassName")]
        public string ClassName { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value here, null included, is accepted without conversion.
        /// </summary>
        [JsonProperty("Path")]
        public object Path { get; set; }
    }

    /// <summary>
    /// Every member is a string, so these JSON slots must hold text or null; a nested JSON object
    /// in any of them makes Newtonsoft throw, which the caller logs as a parse failure.
    /// </summary>
    public class CimClass
    {
        [JsonProperty("CimSuperClassName")]
        public string CimSuperClassName { get; set; }

        [JsonProperty("CimSuperClass")]
        public string CimSuperClass { get; set; }

        [JsonProperty("CimClassProperties")]
        public string CimClassProperties { get; set; }

        [JsonProperty("CimClassQualifiers")]
        public string CimClassQualifiers { get; set; }

        [JsonProperty("CimClassMethods")]
        public string CimClassMethods { get; set; }

        /// <summary>
        /// The same key is a plain string inside CimClass but the CimSystemProperties object
        /// directly on PsClient.
        /// </summary>
        [JsonProperty("CimSystemProperties")]
        public string CimSystemProperties { get; set; }
    }


    public class PsClient
    {
        [JsonProperty("CimClass")]
        public CimClass CimClass { get; set; }

        [JsonProperty("CimInstanceProperties")]
        public IList<string> CimInstanceProperties { get; set; }

        [JsonProperty("CimSystemProperties")]
        public CimSystemProperties CimSystemProperties { get; set; }

        /// <summary>
        /// A non-nullable int, so a JSON null here makes deserialization throw. Only entries with 4
        /// or 5 survive the controller's filter.
        /// </summary>
        [JsonProperty("State")]
        public int State { get; set; }

        [JsonProperty("Store")]
        public int Store { get; set; }

        [JsonProperty("AddressFamily")]
        public int AddressFamily { get; set; }

        [JsonProperty("ifIndex")]
        public int IfIndex { get; set; }

        /// <summary>
        /// Members typed object accept any JSON value, null included; they are carried along but
        /// never converted.
        /// </summary>
        [JsonProperty("Caption")]
        public object Caption { get; set; }

        [JsonProperty("Description")]
        public object Description { get; set; }

        [JsonProperty("ElementName")]
        public object ElementName { get; set; }

        [JsonProperty("InstanceID")]
        public object InstanceID { get; set; }

        [JsonProperty("CommunicationStatus")]
        public object CommunicationStatus { get; set; }

        [JsonProperty("DetailedStatus")]
        public object DetailedStatus { get; set; }

        [JsonProperty("HealthState")]
        public object HealthState { get; set; }

        [JsonProperty("InstallDate")]
        public object InstallDate { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("OperatingStatus")]
        public object OperatingStatus { get; set; }

        [JsonProperty("OperationalStatus")]
        public object OperationalStatus { get; set; }

        [JsonProperty("PrimaryStatus")]
        public object PrimaryStatus { get; set; }

        [JsonProperty("Status")]
        public object Status { get; set; }

        [JsonProperty("StatusDescriptions")]
        public object StatusDescriptions { get; set; }

        [JsonProperty("AvailableRequestedStates")]
        public object AvailableRequestedStates { get; set; }

        [JsonProperty("EnabledDefault")]
        public int EnabledDefault { get; set; }

        [JsonProperty("EnabledState")]
        public int EnabledState { get; set; }

        [JsonProperty("OtherEnabledState")]
        public object OtherEnabledState { get; set; }

        [JsonProperty("RequestedState")]
        public int RequestedState { get; set; }

        [JsonProperty("TimeOfLastStateChange")]
        public object TimeOfLastStateChange { get; set; }

        [JsonProperty("TransitioningToState")]
        public int TransitioningToState { get; set; }

        [JsonProperty("CreationClassName")]
        public string CreationClassName { get; set; }

        [JsonProperty("SystemCreationClassName")]
        public string SystemCreationClassName { get; set; }

        [JsonProperty("SystemName")]
        public string SystemName { get; set; }

        [JsonProperty("AccessContext")]
        public int AccessContext { get; set; }

        [JsonProperty("AccessInfo")]
        public object AccessInfo { get; set; }

        [JsonProperty("InfoFormat")]
        public object InfoFormat { get; set; }

        [JsonProperty("OtherAccessContext")]
        public object OtherAccessContext { get; set; }

        [JsonProperty("OtherInfoFormatDescription")]
        public object OtherInfoFormatDescription { get; set; }

        [JsonProperty("InterfaceAlias")]
        public string InterfaceAlias { get; set; }

        [JsonProperty("InterfaceIndex")]
        public int InterfaceIndex { get; set; }

        /// <summary>
        /// Kept as text; RemoteClient treats any value containing ':' as an IPv6 address.
        /// </summary>
        [JsonProperty("IPAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// Copied unchanged into RemoteClient.MacAddress, so MAC comparisons and vendor lookups see
        /// exactly this string format.
        /// </summary>
        [JsonProperty("LinkLayerAddress")]
        public string LinkLayerAddress { get; set; }

        [JsonProperty("PSComputerName")]
        public object PSComputerName { get; set; }
    }



}
