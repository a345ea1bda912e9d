namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// The answers the client sends to a remote or device-details request.
    /// </summary>
    public static class EventTypes
    {
        public enum RemoteTypes
        {
            RemoteProcessAccepted,
            RemoteProcessRefused
        }

        public enum DeviceTypes
        {
            DeviceDetailsAccepted,
            DeviceDetailsRefused
        }
    }
}
