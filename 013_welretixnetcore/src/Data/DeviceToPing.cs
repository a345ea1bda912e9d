/*
 * Data for checking devices. DeviceToPing names a device with its access kinds, network data,
 * power state and its SNMP and SSH requests, while the user, SNMP, SSH and warn limit classes
 * supply the credentials, queries and thresholds. ShortUserNameDto decodes its Description into
 * ProgrammingTypes as soon as it is set.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using welreTix.netcore.Enum;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.Data
{
    public class DeviceToPing
    {
        public Guid DeviceId { get; set; }
        public List<ArtToPing> Arts { get; set; }
        public string DeviceLink { get; set; }
        public string DeviceName { get; set; }

        public string MacAddress { get; set; }
        public string CurrentUser { get; set; }
        /// <summary>
        /// A new device starts as DHCP and not initialized; PowerState is an int holding a
        /// PowerState enum value and starts at Online.
        /// </summary>
        public bool IsDhcp { get; set; } = true;
        public BasicDeviceType Type { get; set; }
        public int PowerState { get; set; } = (int)Enum.PowerState.Online;
        public ServiceRequestDto Requests { get; set; }
        public List<ShortUserNameDto>? BasicDeviceUsers { get; set; }
        /// <summary>
        /// The version code is kept in a private field behind GetCode and SetCode rather than a
        /// property, so a serializer that works on public properties neither reads nor writes it;
        /// it stays null until SetCode is called.
        /// </summary>
        private VersionCode? _version = null;
        public VersionCode? GetCode() => _version;
        public void SetCode(VersionCode versionCode) => _version = versionCode;
        public bool? IsInitialized { get; set; } = false;
    }

    public class ShortUserNameDto
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        private string _description = null;
        public string Description
        {
            get => _description;
            // Stores the raw text first. For non-null text it then tries to read it as a JSON list
            // of ArtOfProgrammingType into ProgrammingTypes; for example "[1]" gives a one-item
            // list with the member of value 1. Text that fails to parse is still kept and
            // ProgrammingTypes keeps its earlier value; null text also leaves ProgrammingTypes
            // unchanged.
            set
            {
                _description = value;
                if (value != null)
                {
                    try
                    {
                        ProgrammingTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ArtOfProgrammingType>>(value);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        public List<ArtOfProgrammingType> ProgrammingTypes { get; set; }
        public string DomainName { get; set; }
    }

    public class DeviceSettings
    {
        public string Name { get; set; }
        public List<ArtOfProgrammingType> Arts { get; set; }
        public string IP { get; set; }
        public string DeviceLink { get; set; }
        public string DeviceName { get; set; }
        public string MacAddress { get; set; }
        public ServiceRequestDto Services { get; set; }
    }

    public class ServiceRequestDto
    {
        public List<SNMPLimitBase> Snmps { get; set; }
        public List<SSHLimitBase> Sshs { get; set; }
    }

    public class SNMPLimitBase
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Snmp holds the SNMP credentials, and Snmps holds the queries with their time plans and
        /// warn limits.
        /// </summary>
        public List<SnmpUserData> Snmp { get; set; }
        public List<SnmpDataWithWarnlimit> Snmps { get; set; }
        public ArtOfProgrammingType Type { get; set; }
    }

    public class SnmpDataWithWarnlimit : SnmpData
    {
        /// <summary>
        /// This Id hides the Id inherited from SnmpData, so code that holds the object as SnmpData
        /// reads and writes the base Id, which is a separate value.
        /// </summary>
        public Guid Id { get; set; }
        public welreTix.netcore.Data.RemoteObjects.SNMPDevice.TimeModel TimePlan { get; set; }

        public WarnLimitListDto WarnLimitDto { get; set; }
    }

    public class WarnLimitListDto
    {
        public Guid Id { get; set; }
        public double CurrentValue { get; set; } = 0;
        public string CurrentValueString { get; set; } = "";
        public int CurrentLevel { get; set; } = 0;
        /// <summary>
        /// The current reading as a number and as text, together with its level; these start at
        /// zero and empty, and CurrentCase starts null.
        /// </summary>
        public int? CurrentCase { get; set; } = null;
        public List<WarnLimitBase> WarnLimit { get; set; }
    }

    public class WarnLimitBase
    {
        public Guid Id { get; set; }
        public double Value { get; set; } = 0.0;
        public int Level { get; set; } = 0;
        public string ValueString { get; set; } = "";
    }

    public class SnmpData
    {
        public Guid Id { get; set; }
        public welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType Type { get; set; }
        public string Oid { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int? LimitTime { get; set; }
        public int? ReportTime { get; set; }
    }

    public class WarnLimitDto
    {
        public Guid Id { get; set; }
        public double Value { get; set; } = 0.0;
        public int Level { get; set; } = 0;
        public Guid WarnLimitId { get; set; }
    }


    public class UserData
    {
        public string Path { get; set; }
        public int? Port { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public bool IsCertificate { get; set; }
        public string CertName { get; set; }
        public string DomainName { get; set; }
    }

    public class SnmpUserData
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public string Phrase { get; set; }
        public string PfType { get; set; }
        public welreTix.netcore.Controller.Recognizer.SNMP.SNMPV3AuthenticationProvider? SnmpProvider { get; set; }
        public welreTix.netcore.Controller.Recognizer.SNMP.SNMPV3PrivacyProvider? SnmpPrivacyProvider { get; set; }
        /// <summary>
        /// GetCanBeTransformed stores the flag and IsTransformed reads it back. Both are internal,
        /// the flag starts false, and a serializer working on public properties does not carry it.
        /// </summary>
        private bool _CanBeTransformed = false;
        internal void GetCanBeTransformed(bool value) => _CanBeTransformed = value;
        internal bool IsTransformed() => _CanBeTransformed;
    }

    public class SSHLimitBase
    {
        public Guid Id { get; set; }
        public int? LimitTime { get; set; }
        public int? ReportTime { get; set; }
        public List<UserData> UserData { get; set; }
        public List<SSHDataLimit> CommandBase { get; set; }
    }

    /// <summary>
    /// SSHDataLimit adds to an SSH command the same time plan and warn limits that
    /// SnmpDataWithWarnlimit adds to an SNMP query.
    /// </summary>
    public class SSHDataLimit : SshData
    {
        public welreTix.netcore.Data.RemoteObjects.SNMPDevice.TimeModel TimePlan { get; set; }

        public WarnLimitListDto WarnLimitDto { get; set; }
    }

    public class SshData
    {
        public Guid CommandId { get; set; }
        public string Command { get; set; }
        public string Description { get; set; }
        public string MaybeValue { get; set; }
        public bool? AppendAnswer { get; set; }
        public byte[] Skript { get; set; }
    }
}
