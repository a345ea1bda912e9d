using System;

namespace welreTix.client.Models.RemoteModel
{
    /// <summary>
    /// Serialized as numbers, so each value matches the one the local agent and the other helpers
    /// use (013, 012, 015); HideTrayIcon takes the next value after the agent's LoggedOff (29).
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
        HideTrayIcon = 30,

        Ended = 251,
        BlockScreen = 256,
        RemoteBackgroundUser = 249,
        RemoteBackroundBasicUser = 248
    }
}
