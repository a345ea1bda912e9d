namespace welretix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public class WebSocketWebRequest
    {
    }
}
