using System;

namespace welreTix.diagnostics.WebAPIs
{
    /// <summary>
    /// Login challenge a device sends; the hash is checked against the user's key, so the signed
    /// content must match.
    /// </summary>
    public class DeviceLoginChallenge
    {
        /// <param name="DeviceID">ID of device</param>
        /// <param name="AuthHash">hash over content signed with user's private key</param>
        /// <param name="CurrentLoggedInDeviceUser">current logged in user on the device</param>
 
         public Guid DeviceID { get; set; }
         public string AuthHash { get; set; }
         public string CurrentLoggedInDeviceUser { get; set; }
    }
}
