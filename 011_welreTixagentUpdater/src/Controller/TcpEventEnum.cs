/*
 * Lists the event kinds carried over TCP, mostly grouped as a request followed by its matching
 * result or rejection.
 */
namespace welreTix.agent_Updater.Controller
{
    public enum TcpEventEnum
    {
        /// <summary>
        /// Values are numbered implicitly by position, so inserting members shifts later values.
        /// </summary>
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
    }
}
