/*
 * Describes a third-party app entry linked to a reseller and, through nullable Guids, optionally
 * to a customer, customer group or device, together with icon and launch settings.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class CustomerThirdpartyAppDto
	{
		public Guid Id { get; set; }

		/// <summary>
		/// MandantId is a string here, unlike the Guid ids next to it.
		/// </summary>
		public string MandantId { get; set; }

		public Guid ResellerId { get; set; }

		public Guid? CustomerId { get; set; }

		public Guid? CustomerGroupId { get; set; }

		public Guid? DeviceId { get; set; }

		public CustomerThirdpartyAppIconType IconType { get; set; }

		public CustomerThirdpartyAppLaunchType LaunchType { get; set; }

		public string IconString { get; set; }

		public string PictureBase64 { get; set; }

		public string AppName { get; set; }

		public string AppInfo { get; set; }

		public string LaunchPath { get; set; }

		public string LaunchArguments { get; set; }

		public string LaunchExe { get; set; }
	}
}
