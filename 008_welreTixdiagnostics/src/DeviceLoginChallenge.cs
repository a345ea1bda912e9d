/*
 * JSON body posted to request a device token, signed by AuthHash.
 */
using System;

public class DeviceLoginChallenge
{
    public Guid DeviceID { get; set; }

    public string AuthHash { get; set; }

    public string CurrentLoggedInDeviceUser { get; set; }
}
