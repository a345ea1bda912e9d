/*
 * Declares three enums: log severities, TCP event kinds with mixed implicit and explicit
 * numbering, and redirection and boot event classes.
 */
namespace welreTix.amtnew
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Debug,
    }
    /// <summary>
    /// EndBackgroundSession through RebootWindow number implicitly from 0 to 27. The remaining
    /// members take explicit values 0xF0, 0xF1 and 0xF7–0xFF, which do not overlap those and all
    /// fit in one byte. Inserting a member before RebootWindow renumbers every later implicit
    /// member.
    /// </summary>
    public enum TcpEventEnum
    {
        EndBackgroundSession,
        BackgroundSessionEnded,
        BackgroundSessionRejected,
        RoomLogOut,
        RoomStarted,
        RejectRoom,
        SendCtrlAltDelete,
        CreateGatewayRoom,
        CreatedGatewayRoom,
        RejectGatewayRoom,
        StartedDevice,
        EndRoom,
        EndedRoom,
        EndedGatewayRoom,
        ThreadChanged,
        RestartServices,
        EndGatewayRoom,
        ClientUpdate,
        CancelRemoteSession,
        StartInstallStoreApp,
        InstallStoreAppFinished,
        ShowMessage,
        TaskEvent,
        CreateBasicDevice,
        HeartBeatBasicDevice,
        intelTDT,
        GetUiSettings,
        RebootWindow,
        Ended = 0xfb,
        OfflineEnd = 0xfc,
        OfflineStart = 0xfd,
        CreateRdp = 0xfe,
        EndRdp = 0xff,
        GetUser = 0xf0,
        BlockScreen = 0xf1,
        SessionInfo = 0xfa,
        RemoteBackgroundUser = 0xf9,
        RemoteBackroundBasicUser = 0xf8,
        AmtEvent = 0xf7
    }
    /// <summary>
    /// Members number implicitly from 0, so None is 20 and default(EventClass) is OCRBootStarted
    /// rather than None.
    /// </summary>
    public enum EventClass : int
    {
        OCRBootStarted,
        OCRBootSuccess,
        OCRBootFailed,
        RecoveryCompleted,
        IderStarted,
        IderStoped,
        IderFailed,
        IderDisconnected,
        KVMStarted,
        KVMStoped,
        KVMError,
        KVMDisconnected,
        NormalBootStarted,
        NormalBootFailed,
        PostRecoveryCompled,
        NormalBootCompleted,
        BootMenuStarted,
        RSEStarted,
        RSEFailed,
        RSECompleted,
        None
    }
}
