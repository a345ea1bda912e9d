/*
 * Describes a deployable package in full: install and uninstall paths per architecture, an
 * optional script and setting, store app data, and whether it needs a login, a user session or a
 * restart.
 */
using System;
using welreTix.netcore.Data.ClientDto;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class DeploymentDataDto
    {
        public Guid ID { get; set; }
        public Guid DeploymentScriptID { get; set; }
        public string Path32bit { get; set; }
        public string Path64bit { get; set; }
        public DeploymentMappingType Type { get; set; }
        public string DataName { get; set; }
        public string FileName32bit { get; set; }
        public string FileName64bit { get; set; }
        public DeploymentDataCertificationState CertificationState { get; set; }
        /// <summary>
        /// IsDeinstallAvailable goes with the four DeIn properties below, which hold the uninstall
        /// folder and file name for 32-bit and 64-bit in the same layout as the install ones.
        /// </summary>
        public bool IsDeinstallAvailable { get; set; }
        public string DeInPath32bit { get; set; }
        public string DeInPath64bit { get; set; }
        public string DeInFileName32bit { get; set; }
        public string DeInFileName64bit { get; set; }
        /// <summary>
        /// DeploymentScript and RelevantDeploymentDataSetting are nullable and may be left unset,
        /// so readers check them before use.
        /// </summary>
        public DeploymentScriptDeviceDto? DeploymentScript { get; set; }
        public DeploymentDataSettingDto? RelevantDeploymentDataSetting { get; set; }
        public bool IsStoreApp { get; set; }
        public string StoreAppID { get; set; }
        public bool HasMonitoring { get; set; }
        public bool NeedLogin { get; set; }
        public string CrypedUsername { get; set; }
        public string CrypedPassword { get; set; }
        public bool NeedsUserSession { get; set; }
        public bool RequiresRestart { get; set; }
        /// <summary>
        /// InteractiveInstallerJson and AcceptedErrorCodes are plain strings; their format is left
        /// to the code that reads them.
        /// </summary>
        public string InteractiveInstallerJson { get; set; }
        public string AcceptedErrorCodes { get; set; }
        public bool IsPublishedInSoftwareCataloge { get; set; }
        /// <summary>
        /// A job of DeployAsync: its kind, its payload lines (RemoteAdress, Content; the layout
        /// depends on the kind), the ticket it reports to and the reseller it runs for (null: none).
        /// </summary>
        public welreTix.netcore.Data.Enums.DeploymentDataDtoTyp DeploymentTyp { get; set; }
        public string RemoteAdress { get; set; }
        public string Content { get; set; }
        public Guid CurrentTaskId { get; set; }
        public Guid? ResellerId { get; set; }
    }
}
