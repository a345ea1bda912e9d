// Stand-in for the Intel AMT SDK (a device): HLAPI general information, remote platform erase /
// one-click recovery, and wireless profiles of the device.
using Intel.Manageability;
using Intel.Manageability.Exceptions;

namespace HLAPI
{
    public class GeneralInfo
    {
        public enum ProvisioningMode
        {
            None,
            EnterpriseProvisioningMode,
            SmallBusinessProvisioningMode
        }

        private readonly AmtDevice _device;

        internal GeneralInfo(AmtDevice device)
        {
            _device = device;
        }

        public Version GetFWVersion()
        {
            return Version.Parse(_device.Read(d => d.FirmwareVersion));
        }

        public ProvisioningMode GetProvisionMode()
        {
            return Enum.Parse<ProvisioningMode>(_device.Read(d => d.ProvisionMode));
        }
    }
}

namespace HLAPI.RemotePlatformErase
{
    public enum BootType
    {
        Onetime,
        Permanent
    }

    public enum BootEnabledState
    {
        Disable,
        Enable
    }

    public interface IRemotePlatformErase
    {
        string[] AmtRemoteEnabled { get; }
        bool IsRPEEnabledInAMT();
        void EnableOCR();
        void DisableRPEInAMT(BootEnabledState state);
        void SetNewOCR(string image, string[] options, BootType bootType);
    }

    internal class RemotePlatformErase : IRemotePlatformErase
    {
        private readonly AmtDevice _device;

        internal RemotePlatformErase(AmtDevice device)
        {
            _device = device;
        }

        public string[] AmtRemoteEnabled => _device.Read(d => d.RemoteEnabled);

        public bool IsRPEEnabledInAMT()
        {
            return _device.Read(d => d.RpeEnabled);
        }

        public void EnableOCR()
        {
            if (_device.Read(d => d.RemoteEnabled.Length == 0))
            {
                throw new ManageabilityException("One-click recovery is not supported");
            }
            _device.Change(d => d.RpeEnabled = true);
        }

        public void DisableRPEInAMT(BootEnabledState state)
        {
            _device.Change(d => d.RpeEnabled = state == BootEnabledState.Enable);
        }

        /// <summary>
        /// Sets the recovery image; a one-time boot starts the host from it at once.
        /// </summary>
        public void SetNewOCR(string image, string[] options, BootType bootType)
        {
            if (!_device.Read(d => d.RpeEnabled))
            {
                throw new ManageabilityException("One-click recovery is disabled");
            }
            if (string.IsNullOrEmpty(image))
            {
                throw new ManageabilityException("No recovery image given");
            }
            _device.Change(d =>
            {
                d.OcrImage = image;
                d.OcrOptions = options;
            });
            if (bootType == BootType.Onetime)
            {
                _device.Boot();
            }
        }
    }
}

namespace HLAPI.Wireless
{
    public enum AdminEncryptionMethod
    {
        TKIP,
        CCMP
    }

    public enum AdminAuthenticationMethod
    {
        WPAPSK,
        WPA2PSK
    }

    public enum ProfileSynchronization
    {
        Disable,
        Enable
    }

    public class AdminProfile
    {
        public string Name { get; }
        public AdminEncryptionMethod Encryption { get; }
        public AdminAuthenticationMethod Authentication { get; }
        public string PassPhrase { get; }
        public string SSID { get; }
        public bool IsPrimary { get; set; }

        public AdminProfile(string name, AdminEncryptionMethod encryption, AdminAuthenticationMethod authentication, string passPhrase, string ssid)
        {
            Name = name;
            Encryption = encryption;
            Authentication = authentication;
            PassPhrase = passPhrase;
            SSID = ssid;
        }
    }

    public interface IWireless
    {
        void CreateOrUpdateProfile(AdminProfile profile);
        void DeleteAdminProfile(string name);
        void SetUserProfileSync(ProfileSynchronization sync);
    }

    internal class Wireless : IWireless
    {
        private readonly AmtDevice _device;

        internal Wireless(AmtDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// A PSK profile needs a name, an SSID and an 8-63 character pass phrase.
        /// </summary>
        public void CreateOrUpdateProfile(AdminProfile profile)
        {
            if (string.IsNullOrEmpty(profile.Name) || string.IsNullOrEmpty(profile.SSID)
                || profile.PassPhrase == null || profile.PassPhrase.Length < 8 || profile.PassPhrase.Length > 63)
            {
                throw new ManageabilityException("Invalid wireless profile " + profile.Name);
            }
            _device.Change(d =>
            {
                d.WifiProfiles.RemoveAll(p => p.Name == profile.Name);
                if (profile.IsPrimary)
                {
                    d.WifiProfiles.ForEach(p => p.IsPrimary = false);
                }
                d.WifiProfiles.Add(new WifiProfileEntry
                {
                    Name = profile.Name,
                    SSID = profile.SSID,
                    Encryption = profile.Encryption.ToString(),
                    Authentication = profile.Authentication.ToString(),
                    IsPrimary = profile.IsPrimary
                });
            });
        }

        public void DeleteAdminProfile(string name)
        {
            if (_device.Read(d => d.WifiProfiles.All(p => p.Name != name)))
            {
                throw new ManageabilityException("Wireless profile not found: " + name);
            }
            _device.Change(d => d.WifiProfiles.RemoveAll(p => p.Name == name));
        }

        public void SetUserProfileSync(ProfileSynchronization sync)
        {
            _device.Change(d => d.WifiUserProfileSync = sync == ProfileSynchronization.Enable);
        }
    }
}
