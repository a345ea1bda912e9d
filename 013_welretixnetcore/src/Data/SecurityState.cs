/*
 * Captures a device's firewall, antivirus, antispyware, secure boot and TPM state. The two name
 * strings default to empty rather than null. Both signature-update times stay DateTime.MinValue
 * until they are set.
 */
using System;

namespace welreTix.netcore.Data
{
    public class SecurityState
    {
        public string ThirdPartyFirewall { get; set; } = string.Empty;

        public bool DomainFirewall { get; set; }

        public bool PrivateFirewall { get; set; }

        public bool PublicFirewall { get; set; }

        public string SpywareName { get; set; } = string.Empty;

        public bool AntispywareEnabled { get; set; }

        public DateTime AntispywareLastSignatureUpdate { get; set; }

        public bool AntivirusEnabled { get; set; }

        public DateTime AntivirusLastSignatureUpdate { get; set; }

        public bool TamperProtected { get; set; }

        public bool RealTimeProtection { get; set; }

        public bool IoavProtection { get; set; }

        public bool BehaviorMonitorEnabled { get; set; }

        public bool AppIsUpToDate { get; set; }

        public bool IsMicrosoft { get; set; }

        public bool secureBoot { get; set; }

        public TpmStatus TpmStatus { get; set; }

        /// <summary>
        /// Computed from TpmStatus on every read. It is true whenever the Ready flag is among the
        /// set flags, whatever other flags are also set.
        /// </summary>
        public bool IsTpmReady => TpmStatus.HasFlag(TpmStatus.Ready);
    }
}
