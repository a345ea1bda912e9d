using System;

namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    /// <summary>
    /// One socket connection of a device to the gateway: which part of the device (service, app)
    /// it comes from.
    /// </summary>
    public class DeviceCommunicationModel
    {
        public Guid DeviceId { get; set; }
        public DeviceOfflineComplitionEnum Com { get; set; }
    }
}
