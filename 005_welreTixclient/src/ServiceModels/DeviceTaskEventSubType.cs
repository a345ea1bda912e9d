namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// The device event kinds the client reacts to (TaskEventDto.TaskEventSubType).
    /// </summary>
    public enum DeviceTaskEventSubType
    {
        RequestRemoteServicesAccess,
        RequestFiletransferAccess,
        MessageSend,
        RemoteStarted,
        RemoteStopped,
        RemoteSessionRecordStarted,
        RemoteSessionRecordStopped,
        CreateBackGroundSession,
        BackgroundSessionStarted
    }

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
