/*
 * Body posted for a device token: device ID, current user, and a hash of both.
 */
using System;

namespace welreTix.agent_Updater.ServiceModels
{
    public class DeviceLoginChallenge
    {
        public Guid DeviceID { get; set; }
        public string AuthHash { get; set; }
        public string CurrentLoggedInDeviceUser { get; set; }
    }
}
