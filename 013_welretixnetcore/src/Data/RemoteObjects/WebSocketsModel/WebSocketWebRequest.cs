/*
 * Declares a class that has no properties or methods.
 */
namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public class WebSocketWebRequest
    {
    }
}
