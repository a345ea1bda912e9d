namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of device task event exchanged with the backend and the tray client (which casts the
    /// number it receives to this enum), so members keep their place.
    /// </summary>
    public enum DeviceTaskEventSubType
    {
        RequestRemoteAccess,
        RequestRemoteAccessStarted,
        RequestRemoteAccessCanceled,
        RemoteStarted,
        RemoteStopped,
        RemoteSessionRecordStarted,
        RemoteSessionRecordStopped,
        RequestRemoteServicesAccess,
        RequestRemoteServicesAccessCanceled,
        RemoteServicesAccessGranted,
        RequestServicesStarted,
        RequestServicesFinishedSuccessfully,
        RequestServicesProcessError,
        RequestKVMRemoteAccess,
        RemoteKVMAccessGranted,
        RemoteKVMStarted,
        RemoteKVMStopped,
        MessageSend,
        RequestFiletransferAccess,
        RequestFiletransferAccessCanceled,
        FiletransferStarted,
        FiletransfareStopped,
        FileTransferFinished,
        FileTransferCanceled,
        CreateBackGroundSession,
        BackgroundSessionAccessGranded,
        BackgroundSessionStarted,
        BackgroundSessionStopped,
        BackgroundSessionEnded,
        BackgroundSessionEndConcluded,
        BackgroundSessionFinished,
        BackgroundSessionFinishedWithError,
        GatewayStarted,
        GatewayConnected,
        GatewayBlocked,
        GatewayNotStartet,
        GatewayStoped,
        GatewayStopped,
        CheckGatewayIPAccess,
        CheckMacAccess,
        RequestRestart,
        RequestRestartStarted,
        RequestShutdown,
        RequestShutdownStarted,
        RequestWakeOnLan,
        WakeOnLanHasBeenStarted,
        ResetDeployment
    }
}
