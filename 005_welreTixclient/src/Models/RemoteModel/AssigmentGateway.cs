namespace welreTix.client.Models.RemoteModel
{
    /// <summary>
    /// A gateway room request as the agent sends it in a CreateGatewayRoom event; the client only
    /// checks that one arrived.
    /// </summary>
    public class AssigmentGateway
    {
    }
}
