namespace welreTix.netcore.Data.RemoteObjects.RemoteEnums
{
    /// <summary>
    /// Message kind on the local TCP channel (port 10001) between the agent and its helpers
    /// (client, reboot helper, remote host). The numbers are the ones the helpers use; the agent's
    /// own logon messages follow.
    /// </summary>
    public enum TcpEventEnum
    {
        EndBackgroundSession = 0,
        BackgroundSessionEnded = 1,
        BackgroundSessionRejected = 2,
        RoomLogOut = 3,
        RoomStarted = 4,
        RejectRoom = 5,
        SendCtrlAltDelete = 6,
        CreateGatewayRoom = 7,
        CreatedGatewayRoom = 8,
        RejectGatewayRoom = 9,
        StartedDevice = 10,
        EndRoom = 11,
        EndedRoom = 12,
        EndedGatewayRoom = 13,
        ThreadChanged = 14,
        RestartServices = 15,
        EndGatewayRoom = 16,
        ClientUpdate = 17,
        CancelRemoteSession = 18,
        StartInstallStoreApp = 19,
        InstallStoreAppFinished = 20,
        ShowMessage = 21,
        TaskEvent = 22,
        CreateBasicDevice = 23,
        HeartBeatBasicDevice = 24,
        intelTDT = 25,
        GetUiSettings = 26,
        RebootWindow = 27,
        LoggedOn = 28,
        LoggedOff = 29,
        GetUser = 240,
        AmtEvent = 247,
        RemoteBackroundBasicUser = 248,
        RemoteBackgroundUser = 249,
        SessionInfo = 250,
        Ended = 251,
        OfflineEnd = 252,
        OfflineStart = 253,
        CreateRdp = 254,
        EndRdp = 255,
        BlockScreen = 256,
        CheckIp = Int32.MaxValue - 1,
        GetOwnIp = Int32.MaxValue
    }
}
