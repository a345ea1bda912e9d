/*
 * Describes a deployable package with separate 32-bit and 64-bit paths and file names for install
 * and for deinstall. It also carries ownership ids, publishing flags, parameter templates, login
 * data, and restart and monitoring flags. DeploymentMappingDto embeds one of these in its
 * DeploymentData property.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class DeploymentDataDto
	{
		public Guid ID { get; set; } // ID

		public Guid DeploymentScriptID { get; set; } //DeploymentScriptID

		public string Path32bit { get; set; } //Path32bit

		public string Path64bit { get; set; } //Path64bit

		public DeploymentMappingType Type { get; set; } //Type

		public string DataName { get; set; }

		public string DataDescription { get; set; }

		public string FileName32bit { get; set; }

		public string FileName64bit { get; set; }

		/// <summary>
		/// The DeIn path and file-name fields sit beside this flag, and nothing here requires them
		/// to be set when it is true.
		/// </summary>
		public bool IsDeinstallAvailable { get; set; }

		public string DeInPath32bit { get; set; }

		public string DeInPath64bit { get; set; }

		public string DeInFileName32bit { get; set; }

		public string DeInFileName64bit { get; set; }

		public Guid? CustomerId { get; set; }

		public Guid? ResellerId { get; set; }

		public string MandantId { get; set; }

		public bool Published { get; set; }

		public string UserName { get; set; } //UserName

		public bool IsStoreApp { get; set; } //IsStoreApp

		public string StoreAppID { get; set; } //StoreAppID

		public bool HasParameter { get; set; } // HasParameter

		public string ParameterTemplate { get; set; } //ParameterTemplate

		public string ParameterTemplateUninstall { get; set; } //ParameterTemplateUninstall

		public bool HasMonitoring { get; set; } //HasMonitoring

		public bool NeedLogin { get; set; }

		/// <summary>
		/// CrypedUsername and CrypedPassword are plain strings, and this type does no encryption or
		/// decryption of them.
		/// </summary>
		public string CrypedUsername { get; set; }

		public string CrypedPassword { get; set; }

		public bool NeedsUserSession { get; set; }

		public bool RequiresRestart { get; set; } //RequiresRestart

		public string InteractiveInstallerJson { get; set; }

		public string AcceptedErrorCodes { get; set; }

		public bool IsPublishedInSoftwareCataloge { get; set; } //IsPublishedInSoftwareCataloge
	}
}
