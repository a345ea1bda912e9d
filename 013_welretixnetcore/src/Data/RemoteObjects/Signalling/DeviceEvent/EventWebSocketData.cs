/*
 * Pairs an event name with a string message.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent
{
    public class EventWebSocketData
    {
        public string EventName { get; set; }

        public string EventMessage { get; set; }
    }
}
