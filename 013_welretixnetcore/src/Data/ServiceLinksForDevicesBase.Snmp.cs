using Newtonsoft.Json;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// What the SNMP discovery of RecognizerFactory learns about a device: the versions it answered,
    /// its SNMPv3 users and the variables read from it.
    /// </summary>
    public partial class ServiceLinksForDevicesBase
    {
        private readonly List<VersionCode> _codes = new List<VersionCode>();

        [JsonIgnore]
        public List<UsersForDevice> Users { get; private set; } = new List<UsersForDevice>();

        [JsonIgnore]
        public List<Variable> Variables { get; private set; } = new List<Variable>();

        public void Add(VersionCode code)
        {
            if (!_codes.Contains(code))
            {
                _codes.Add(code);
            }
        }

        /// <summary>True when the device answered SNMPv3 only, so it can be read with credentials only.</summary>
        public bool IsV3()
        {
            return _codes.Count > 0 && _codes.All(y => y == VersionCode.V3);
        }

        /// <summary>The best community-based version the device answered: v2c before v1.</summary>
        public VersionCode GetVariable()
        {
            foreach (var code in new[] { VersionCode.V2, VersionCode.V2U, VersionCode.V1 })
            {
                if (_codes.Contains(code))
                {
                    return code;
                }
            }
            return VersionCode.V1;
        }

        public void AddUsers(List<UsersForDevice> users)
        {
            Users.AddRange(users.Where(y => !Users.Any(x => x.Id == y.Id)));
        }

        public void AddVariables(List<Variable> variables)
        {
            Variables.AddRange(variables);
        }
    }
}
