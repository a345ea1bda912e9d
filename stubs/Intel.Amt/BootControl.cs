// Stand-in for the Intel AMT SDK (a device): boot control of the device (next boot source, boot
// options, and the event-log subscriptions the callers read through it).
using Intel.Manageability.Events;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.BootControl
{
    public enum BootSourceEnum
    {
        NoBootSource = 0,
        Harddrive,
        Hardrive,
        DISK,
        Cd_Dvd,
        IntelDiagnostic,
        BiosPxe,
        PrimaryRemovableMediaDrive,
        RemoteFloppy,
        RemoteCD,
        IDERCDorDVD
    }

    [Flags]
    public enum BootOptionsFlags
    {
        None = 0,
        UseSOLRedirection = 1,
        DisableBIOSLock = 2
    }

    public enum FirmwareVerbosityEnum
    {
        FirmwareVerbositySystemDefault = 0,
        FirmwareVerbosityQuiet = 1,
        FirmwareVerbosityVerbose = 2,
        FirmwareVerbosityBlank = 3
    }

    public class BootSource
    {
        public BootSourceEnum Source { get; }
        public uint Index { get; }

        public BootSource(BootSourceEnum source, uint index = 0)
        {
            Source = source;
            Index = index;
        }
    }

    public class BootCapabilities
    {
        public bool IDER { get; set; } = true;
        public bool SOL { get; set; } = true;
        public bool FirmwareVerbosityVerbose { get; set; } = true;
    }

    public interface IBootControl
    {
        BootCapabilities BootCapabilities { get; }
        void SetNextBoot(BootSource source);
        void SetNextBoot(BootOptionsFlags options);
        void SetNextBoot(BootSource source, BootOptionsFlags options, FirmwareVerbosityEnum verbosity);
        void GetCurrentSettings(out BootSource source, out BootOptionsFlags options, out FirmwareVerbosityEnum verbosity);
        void ClearBootOptions();
        void SetKVMLog();
        void SetStorageRedirectionLog();
        void SetFullRedirection();
        void Unbsiscribe();
        List<Record> GetKVMLog(uint start, int count);
        List<Record> GetRedirectionLog(uint start, int count);
        List<Record> GetRedirectionAndKVMLog(uint start, int count);
    }

    internal class BootControl : IBootControl
    {
        private readonly AmtDevice _device;

        internal BootControl(AmtDevice device)
        {
            _device = device;
        }

        public BootCapabilities BootCapabilities => new BootCapabilities();

        public void SetNextBoot(BootSource source)
        {
            SetNextBoot(source, BootOptionsFlags.None, FirmwareVerbosityEnum.FirmwareVerbositySystemDefault);
        }

        public void SetNextBoot(BootOptionsFlags options)
        {
            _device.Change(d =>
            {
                d.BootOptions = (int)options;
                d.BootConfigured = true;
            });
        }

        public void SetNextBoot(BootSource source, BootOptionsFlags options, FirmwareVerbosityEnum verbosity)
        {
            if (!Enum.IsDefined(verbosity))
            {
                throw new ManageabilityException("Invalid firmware verbosity " + (int)verbosity);
            }
            _device.Change(d =>
            {
                d.NextBootSource = source.Source.ToString();
                d.NextBootIndex = (int)source.Index;
                d.BootOptions = (int)options;
                d.Verbosity = (int)verbosity;
                d.BootConfigured = true;
            });
        }

        public void GetCurrentSettings(out BootSource source, out BootOptionsFlags options, out FirmwareVerbosityEnum verbosity)
        {
            if (!_device.Read(d => d.BootConfigured))
            {
                throw new ManageabilityException("Boot settings were never configured");
            }
            source = new BootSource(Enum.Parse<BootSourceEnum>(_device.Read(d => d.NextBootSource ?? nameof(BootSourceEnum.NoBootSource))), (uint)_device.Read(d => d.NextBootIndex));
            options = (BootOptionsFlags)_device.Read(d => d.BootOptions);
            verbosity = (FirmwareVerbosityEnum)_device.Read(d => d.Verbosity);
        }

        public void ClearBootOptions()
        {
            _device.Change(d =>
            {
                d.NextBootSource = null;
                d.NextBootIndex = 0;
                d.BootOptions = 0;
                d.Verbosity = 0;
                d.BootConfigured = false;
            });
        }

        public void SetKVMLog()
        {
            _device.Change(d => d.LogSubscription = "KVM");
        }

        public void SetStorageRedirectionLog()
        {
            _device.Change(d => d.LogSubscription = "Storage");
        }

        public void SetFullRedirection()
        {
            _device.Change(d => d.LogSubscription = "Full");
        }

        public void Unbsiscribe()
        {
            _device.Change(d => d.LogSubscription = null);
        }

        public List<Record> GetKVMLog(uint start, int count)
        {
            return _device.GetRecords(start, count);
        }

        public List<Record> GetRedirectionLog(uint start, int count)
        {
            return _device.GetRecords(start, count);
        }

        public List<Record> GetRedirectionAndKVMLog(uint start, int count)
        {
            return _device.GetRecords(start, count);
        }
    }
}

namespace Intel.Manageability.Power
{
    public interface IPower
    {
        void Powerup();
        void PowerDown();
        void PowerCycle();
        void Reset();
        void Sleep();
        void Hibernate();
        void GracefulShutDown();
        void GracefulReset();
    }

    internal class Power : IPower
    {
        private readonly AmtDevice _device;

        internal Power(AmtDevice device)
        {
            _device = device;
        }

        public void Powerup()
        {
            if (_device.Read(d => d.PowerState) == "On")
            {
                throw new ManageabilityException("The system is already powered on");
            }
            _device.Boot();
        }

        public void PowerDown()
        {
            _device.Change(d => d.PowerState = "Off");
        }

        public void PowerCycle()
        {
            PowerDown();
            _device.Boot();
        }

        public void Reset()
        {
            _device.Boot();
        }

        public void Sleep()
        {
            RequireOn();
            _device.Change(d => d.PowerState = "Sleep");
        }

        public void Hibernate()
        {
            RequireOn();
            _device.Change(d => d.PowerState = "Hibernate");
        }

        public void GracefulShutDown()
        {
            RequireOn();
            _device.Change(d => d.PowerState = "Off");
        }

        public void GracefulReset()
        {
            RequireOn();
            _device.Boot();
        }

        private void RequireOn()
        {
            if (_device.Read(d => d.PowerState) != "On")
            {
                throw new ManageabilityException("The system is not powered on");
            }
        }
    }
}
