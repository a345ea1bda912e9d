// Stand-in for the Intel AMT SDK (a device): the local ME interface (MEI/HECI) of this machine.
using System.Security;
using Intel.Manageability;

namespace Intel.Management.Mei
{
    public enum MeSetupStatus
    {
        Unknown,
        PreProvisioning,
        InProvisioning,
        ProvisioningComplete
    }

    public interface IMeVersionInfo
    {
        int Major { get; }
        int Minor { get; }
        int Build { get; }
    }

    internal class MeVersionInfo : IMeVersionInfo
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
    }

    public class MeDevice
    {
        public MeSetupStatus SetupStatus => AmtDevice.Local.Read(d => d.AdminUser != null ? MeSetupStatus.ProvisioningComplete : MeSetupStatus.PreProvisioning);

        /// <summary>
        /// True when this machine's ME interface answers.
        /// </summary>
        public bool Discover()
        {
            return AmtDevice.Local != null;
        }

        /// <summary>
        /// Version of a firmware component by name; only "AMT" is known.
        /// </summary>
        public IMeVersionInfo GetCodeVersion(string name)
        {
            if (!string.Equals(name, "AMT", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            Version version = Version.Parse(AmtDevice.Local.Read(d => d.FirmwareVersion));
            return new MeVersionInfo { Major = version.Major, Minor = version.Minor, Build = version.Build };
        }
    }

    public class HECIClass
    {
        public static readonly Guid WatchDogGuid = new Guid("05B79A6F-4628-4D7F-899D-A91514CB32AB");

        private Guid _client = Guid.Empty;

        public bool Init()
        {
            return Init(new Guid("12F80028-B4B7-4B2D-ACA8-46E0FF65814C"));
        }

        public bool Init(Guid client)
        {
            _client = client;
            return AmtDevice.Local != null;
        }

        public void DeInit()
        {
            _client = Guid.Empty;
        }

        public bool QueryStateIndependence()
        {
            return AmtDevice.Local.Read(d => d.StateIndependence);
        }

        /// <summary>
        /// Only the watchdog client may switch state independence on.
        /// </summary>
        public bool EnableStateIndependence()
        {
            if (_client != WatchDogGuid)
            {
                return false;
            }
            AmtDevice.Local.Change(d => d.StateIndependence = true);
            return true;
        }

        /// <summary>
        /// The local OS admin account of the device, handed out over the local interface only.
        /// </summary>
        public void GetLocalAdminCredentials(out string username, out SecureString password)
        {
            AmtDevice device = AmtDevice.Local;
            username = device.Read(d => d.LocalAdminUser);
            password = new SecureString();
            foreach (char c in device.Read(d => d.LocalAdminPassword))
            {
                password.AppendChar(c);
            }
            password.MakeReadOnly();
        }
    }
}
