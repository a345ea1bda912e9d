using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A device whose services the backend asks the agent to find (RequestServicesStarted): the
    /// event's text is the JSON list of these. Partial: the SNMP members of the recognizer stand
    /// in their own piece.
    /// </summary>
    public partial class ServiceLinksForDevicesBase
    {
        public Guid DeviceId { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public ArtOfProgrammingType Art { get; set; }

        /// <summary>
        /// Set once a discoverer found the device.
        /// </summary>
        [JsonIgnore]
        public bool Checked { get; set; }

        /// <summary>
        /// The devices of an event text; an empty list when the text holds none.
        /// </summary>
        public static List<ServiceLinksForDevicesBase> Get(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<ServiceLinksForDevicesBase>>(json) ?? new List<ServiceLinksForDevicesBase>();
            }
            catch (JsonException)
            {
                return new List<ServiceLinksForDevicesBase>();
            }
        }
    }

    /// <summary>
    /// One service found on a device, posted back to the backend.
    /// </summary>
    public class ServiceBaseDevices
    {
        public Guid DeviceId { get; set; }

        public string Link { get; set; }

        public string Path { get; set; }

        public int Port { get; set; }

        public ArtOfProgrammingType Art { get; set; }
    }
}
