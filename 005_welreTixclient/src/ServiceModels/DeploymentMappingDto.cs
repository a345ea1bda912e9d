/*
 * Links a device to one DeploymentDataDto and carries per-device state: the install or deinstall
 * choice, deployment status and timestamp, an ordering index, retry counters, and ticket and
 * visibility flags.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class DeploymentMappingDto
	{
		public Guid MappingID { get; set; } // ID

		public Guid DeviceID { get; set; } // DeviceID

		public int ServiceType { get; set; }

		public string NavisionItem { get; set; }

		public DeploymentMappingType Type { get; set; }

		public Guid DeploymentDataID { get; set; } //DeploymentDataID

		/// <summary>
		/// Nullable, so besides true and false the deployment state can also be null.
		/// </summary>
		public bool ? IsDeployed { get; set; }

		public DateTime ? DeploymentTimeStamp { get; set; } //DeploymentTimeStamp

		public string DeploymentConfig { get; set; } //DeploymentConfig

		public bool IsDeinstall { get; set; } //IsDeinstall

		public bool WithSettings { get; set; } //WithSettings

		public DeploymentDataDto DeploymentData { get; set; }

		public int Index { get; set; }

		public bool RequiresRestart { get; set; } //RequiresRestart

		public Guid ReferenceId { get; set; } //ReferenceId

		public bool CreateNoTicket { get; set; } // CreateNoTicket

		public bool IsHidden { get; set; }

		public bool WithMonitoring { get; set; } //WithMonitoring

		/// <summary>
		/// ReTrys and MaxReTrys are plain ints, and nothing here keeps ReTrys at or below
		/// MaxReTrys.
		/// </summary>
		public int ReTrys { get; set; } //Retrys

		public int MaxReTrys { get; set; } // MaxRetrys
	}
}
