using System;
using System.Collections.Generic;
using welreTix.netcore.Data.ClientDto;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Links one deployment package to one device, with its deploy state, retry count and rollback
    /// data.
    /// </summary>
    public class DeploymentMappingDto
    {
        public Guid MappingID { get; set; }
        public Guid DeviceID { get; set; }
        public int ServiceType { get; set; }
        public string NavisionItem { get; set; }
        public DeploymentMappingType Type { get; set; }
        public Guid DeploymentDataID { get; set; }
        /// <summary>
        /// Nullable: null is a third state, separate from deployed and not deployed.
        /// </summary>
        public bool? IsDeployed { get; set; }
        public DateTime? DeploymentTimeStamp { get; set; }
        public string DeploymentConfig { get; set; }
        public bool IsDeinstall { get; set; }
        public bool WithSettings { get; set; }
        /// <summary>
        /// Optional nested package data; may be null while DeploymentDataID still holds a value.
        /// </summary>
        public DeploymentDataDto? DeploymentData { get; set; }
        public int Index { get; set; }
        public bool RequiresRestart { get; set; }
        public Guid ReferenceId { get; set; }
        public bool CreateNoTicket { get; set; }
        public bool WithMonitoring { get; set; }
        /// <summary>
        /// Counts attempts made so far; MaxReTrys is the limit, and nothing here keeps ReTrys at or
        /// below it.
        /// </summary>
        public int ReTrys { get; set; }
        public int MaxReTrys { get; set; }
        public Guid? DeploymentTicketId { get; set; }
        /// <summary>
        /// Used together with HasTimedRollback; nothing here makes the two agree.
        /// </summary>
        public DateTime? RollbackTimestamp { get; set; }
        public bool HasTimedRollback { get; set; }
        public bool RollbackIsDeployed { get; set; } 

        /// <summary>
        /// Step the agent is at with this mapping (null: not started); LastStatus keeps the one before.
        /// </summary>
        public DeploymentMappingStatusEnum? Status { get; set; }
        public DeploymentMappingStatusEnum? LastStatus { get; set; }
        /// <summary>
        /// Package data of the mapping: Content holds its named values (FileName, CheckForLogin,
        /// WakeBeforeDeployment...), Additional the package folder.
        /// </summary>
        public DeploymentMappingDto MappingData { get; set; }
        public List<DeploymentDataSettingParameterDto> Content { get; set; }
        public string Additional { get; set; }
        /// <summary>
        /// Conditions the device must meet before a NullPendingTimeout mapping runs.
        /// </summary>
        public List<DeploymentDataSettingParameterDto> Conditions { get; set; }
        public string VPNID { get; set; }
        public DateTime? FirstExecutionExpiration { get; set; }
        public Guid? TaskId { get; set; }
        /// <summary>
        /// The ticket the workflow steps of the mapping run on, and those steps in order.
        /// </summary>
        public Guid? DeploymentTicket { get; set; }
        public List<welreTix.netcore.Client.Data.WorkflowStepsResponse> klappsWorkflowStepsList { get; set; }

        /// <summary>
        /// Steps the agent goes through with a mapping; the order is the backend's.
        /// </summary>
        public enum DeploymentMappingStatusEnum
        {
            Running,
            Rebooting,
            NullPendingTimeout,
            MsiInstall,
            RdpInstall,
            RdpAppInstall,
            D2DAdapterInstall,
            RustDeskInstall,
            RustDeskRemoteControl,
            RustDeskRestart,
            InstallAlwaysOnSoft,
            InstallCustomScript,
            ExecuteMsiScript,
            ExecuteShellScript,
            ProcessCustomAgent,
            WindowsUpdateCheck,
            WindowsUpdateInstall
        }
    }
}
