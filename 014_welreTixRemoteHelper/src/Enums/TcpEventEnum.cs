namespace welreTix.RemoteHelper.Enums;

/// <summary>
/// The events of the local TCP channel; numbers as the agent and its helpers send them.
/// </summary>
public enum TcpEventEnum
{
    EndBackgroundSession = 0,
    RoomLogOut = 3,
    CreateGatewayRoom = 7,
    CreatedGatewayRoom = 8,
    RejectGatewayRoom = 9,
    EndRoom = 11,
    EndedGatewayRoom = 13
}
