/*
 * Groups a device Guid, an AuthHash string and the name of the device user currently logged in.
 */
using System;
namespace welreTix.client.ServiceModels
{
	public class DeviceLoginChallenge
	{
		public Guid DeviceID { get; set; }

		public string AuthHash { get; set; }

		public string CurrentLoggedInDeviceUser { get; set; }
	}
}
