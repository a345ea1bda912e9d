/*
 * Windows 11 requirement results for a host name, one bool per check: architecture, boot method,
 * CPU, DirectX/WDDM, partition type, RAM, secure boot, storage and TPM. Each flag is false until
 * set.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class Windows11UpdateCheck
    {
        public string Hostname { get; set; }
        public bool Architecture { get; set; }
        public bool BootMethod { get; set; }
        public bool CpuCompatibility { get; set; }
        public bool CpuCoreCount { get; set; }
        public bool CpuFrequency { get; set; }
        public bool DirectX_WDDM2 { get; set; }
        public bool DiskPartitionType { get; set; }
        public bool RamInstalled { get; set; }
        public bool SecureBoot { get; set; }
        public bool StorageAvailable { get; set; }
        public bool TpmVersion { get; set; }
    }
}
