// Stand-in for the Intel AMT SDK (a device): HLAPI entry points (connection info, instance factory,
// the AMT instance and its configuration parts).
using System.Security;

namespace Intel.Manageability
{
    public class ConnectionInfoEX
    {
        public enum AuthMethod
        {
            Digest,
            Kerberos
        }

        public string Host { get; }
        public string UserName { get; }
        public SecureString Password { get; }
        public bool Enable802_1x { get; }
        public bool CheckAmtProvStatus { get; }

        public ConnectionInfoEX(string hostNameOrIpAddress, string userName, SecureString password)
            : this(hostNameOrIpAddress, userName, password, false, string.Empty, AuthMethod.Digest, null, null, null, false)
        {
        }

        public ConnectionInfoEX(string hostNameOrIpAddress, string userName, SecureString password, bool enable802_1x, string certificateIssuer, AuthMethod auth, object socksProxy, object socksProxy2, object forwarder, bool checkAmtProvStatus)
        {
            Host = hostNameOrIpAddress;
            UserName = userName;
            Password = password;
            Enable802_1x = enable802_1x;
            CheckAmtProvStatus = checkAmtProvStatus;
        }
    }

    public static class AMTInstanceFactory
    {
        /// <summary>
        /// Opens a session to the device; throws ManageabilityException when the host carries no
        /// reachable device or the account is refused.
        /// </summary>
        public static IAMTInstance CreateEX(ConnectionInfoEX connectionInfo)
        {
            return new AMTInstance(AmtDevice.Connect(connectionInfo.Host, connectionInfo.UserName, connectionInfo.Password));
        }
    }

    public interface IAMTInstance
    {
        global::Intel.Manageability.BootControl.IBootControl BootControl { get; }
        global::Intel.Manageability.Power.IPower Power { get; }
        global::Intel.Manageability.KVM.IKVMSetup KVMSetup { get; }
        global::Intel.Manageability.Redirection.IRedirectionIDER RedirectionIDER { get; }
        global::Intel.Manageability.AlarmClock.IAlarmClock AlarmClock { get; }
        global::Intel.Manageability.Events.IEvents Events { get; }
        global::HLAPI.GeneralInfo GeneralInfo { get; }
        global::HLAPI.RemotePlatformErase.IRemotePlatformErase RemotePlatformErase { get; }
        IConfig Config { get; }
    }

    public interface IConfig
    {
        global::Intel.Manageability.ACL.IACL ACL { get; }
        global::Intel.Manageability.NetworkAdmin.INetworkAdmin NetworkAdmin { get; }
        global::HLAPI.Wireless.IWireless Wireless { get; }
    }

    internal class AMTInstance : IAMTInstance, IConfig
    {
        public AMTInstance(AmtDevice device)
        {
            BootControl = new global::Intel.Manageability.BootControl.BootControl(device);
            Power = new global::Intel.Manageability.Power.Power(device);
            KVMSetup = new global::Intel.Manageability.KVM.KVMSetup(device);
            RedirectionIDER = new global::Intel.Manageability.Redirection.RedirectionIDER(device);
            AlarmClock = new global::Intel.Manageability.AlarmClock.AlarmClock(device);
            Events = new global::Intel.Manageability.Events.AmtEvents(device);
            GeneralInfo = new global::HLAPI.GeneralInfo(device);
            RemotePlatformErase = new global::HLAPI.RemotePlatformErase.RemotePlatformErase(device);
            ACL = new global::Intel.Manageability.ACL.ACL(device);
            NetworkAdmin = new global::Intel.Manageability.NetworkAdmin.NetworkAdmin(device);
            Wireless = new global::HLAPI.Wireless.Wireless(device);
        }

        public global::Intel.Manageability.BootControl.IBootControl BootControl { get; }
        public global::Intel.Manageability.Power.IPower Power { get; }
        public global::Intel.Manageability.KVM.IKVMSetup KVMSetup { get; }
        public global::Intel.Manageability.Redirection.IRedirectionIDER RedirectionIDER { get; }
        public global::Intel.Manageability.AlarmClock.IAlarmClock AlarmClock { get; }
        public global::Intel.Manageability.Events.IEvents Events { get; }
        public global::HLAPI.GeneralInfo GeneralInfo { get; }
        public global::HLAPI.RemotePlatformErase.IRemotePlatformErase RemotePlatformErase { get; }
        public IConfig Config => this;
        public global::Intel.Manageability.ACL.IACL ACL { get; }
        public global::Intel.Manageability.NetworkAdmin.INetworkAdmin NetworkAdmin { get; }
        public global::HLAPI.Wireless.IWireless Wireless { get; }
    }
}

namespace Intel.Manageability.Exceptions
{
    public class ManageabilityException : Exception
    {
        public ManageabilityException(string message) : base(message)
        {
        }
    }
}

namespace Intel.Manageability.ACL
{
    public interface IACL
    {
        void UpdateAdmin(string userName, SecureString password);
    }

    internal class ACL : IACL
    {
        private readonly AmtDevice _device;

        internal ACL(AmtDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// The firmware takes a strong password only: 8-32 characters with upper and lower case,
        /// a digit and a special character.
        /// </summary>
        public void UpdateAdmin(string userName, SecureString password)
        {
            string pass = new System.Net.NetworkCredential(string.Empty, password).Password;
            if (string.IsNullOrEmpty(userName) || pass.Length < 8 || pass.Length > 32 || !pass.Any(char.IsUpper)
                || !pass.Any(char.IsLower) || !pass.Any(char.IsDigit) || pass.All(char.IsLetterOrDigit))
            {
                throw new global::Intel.Manageability.Exceptions.ManageabilityException("PT_STATUS_NOT_PERMITTED: admin password is not strong");
            }
            _device.Change(d =>
            {
                d.AdminUser = userName;
                d.AdminPassword = pass;
            });
        }
    }
}

namespace Intel.Manageability.NetworkAdmin
{
    public class IPv4Settings
    {
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string PrimaryDNS { get; set; }
    }

    public interface INetworkAdmin
    {
        void SetIPv4Mode(IPv4Settings settings);
    }

    internal class NetworkAdmin : INetworkAdmin
    {
        private readonly AmtDevice _device;

        internal NetworkAdmin(AmtDevice device)
        {
            _device = device;
        }

        public void SetIPv4Mode(IPv4Settings settings)
        {
            _device.Change(d => d.IPv4 = new Dictionary<string, string>
            {
                ["IPAddress"] = settings.IPAddress,
                ["SubnetMask"] = settings.SubnetMask,
                ["DefaultGateway"] = settings.DefaultGateway,
                ["PrimaryDNS"] = settings.PrimaryDNS
            });
        }
    }
}
