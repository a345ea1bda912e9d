/*
 * Kinds for device offline completion: Service, App, MonilApp and Data, numbered 0 to 3.
 */
namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public enum DeviceOfflineComplitionEnum
    {
        Service,
        App,
        MonilApp,
        Data
    }
}
