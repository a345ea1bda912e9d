/*
 * Parameter settings of one package for a reseller and mandant, with an optional DeviceId and
 * CustomerId, and install and uninstall settings kept as separate strings.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeploymentDataSettingDto
    {
        public Guid Id { get; set; }
        public Guid? DeviceId { get; set; }
        public Guid? CustomerId { get; set; }
        public Guid ResellerId { get; set; }
        public string MandantId { get; set; }
        public Guid DeploymentDataId { get; set; }
        public string ParamenterSettings { get; set; }
        public string ParamenterSettingsUninstall { get; set; }
    }
}
