/*
 * One device's status snapshot: heartbeat data, device id, current user, a long timestamp, an
 * integer power state code, a critical flag and an optional Ping value.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data.Vault
{
    public class BasicDevicesState
    {
        public HeadHeartBeatData HeadHeartBeatData { get; set; }
        public Guid DeviceId { get; set; }
        public string CurrentUser { get; set; }
        public long TimeStamp { get; set; }
        public int PowerState { get; set; }
        public bool Critical { get; set; }
        public ArtOfProgrammingType? Ping { get; set; }
    }
}
