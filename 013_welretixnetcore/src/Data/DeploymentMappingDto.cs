using System;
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
    }
}
