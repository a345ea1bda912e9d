namespace welreTix.netcore.Data.RemoteObjects.RemoteEnums
{
    /// <summary>
    /// Kind of remote session (same order as the remote helper, whose numbers go to it as arguments); the agent-side kinds follow.
    /// </summary>
    public enum SessionsEnum
    {
        Background,
        NtAdmin,
        ForeGround,
        FileTransfer,
        BackgroundWithFileTransfer,
        NtAdminWithFileTransfer,
        ForeGroundWithFileTransfer,
        GateWayBasicDevice,
        GateWayBackgroundForBasicDevice,
        Gateway,
        Kill,
        BackGroundWithSessionForAgent,
        ActiveUserSessions,
        ActiveUserSessionTasks,
        ActiveUserSessionLogs,
        ConsoleTasks,
        ConsoleLogs
    }
}
