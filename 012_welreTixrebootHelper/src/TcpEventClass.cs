/*
 * Defines the message exchanged with the local listener: an event kind plus a free-form string
 * payload, which MainWindow serializes to JSON.
 */
using System;

namespace welreTix.rebootHelper
{
    /// <summary>
    /// The values are not contiguous: two sit at the top of the Int32 range and the last group is
    /// out of order, so a new member needs an explicit value that clashes with none.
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

        /// <summary>
        /// This is the only kind this window sends. With default settings, Json.NET writes it as a
        /// number, giving {"TcpEnum":27,"Data":"REBOOTNOW"}.
        /// </summary>
        RebootWindow = 27,

        Ended = 251,
        OfflineEnd = 252,
        OfflineStart = 253,
        GetOwnIp = Int32.MaxValue,
        CheckIp = Int32.MaxValue - 1,
        BlockScreen = 256,
        RemoteBackgroundUser = 249,
        RemoteBackroundBasicUser = 248
    }

    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public String Data { get; set; }
    }
}
