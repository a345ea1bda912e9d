// Stand-in for the Intel AMT SDK (a device): the device event log and event subscriptions.
using System.Net;

namespace Intel.Manageability.Events
{
    public class RecordField
    {
        public uint Id { get; set; }
        public string Description { get; set; }
    }

    public class Record
    {
        public RecordField EventType { get; set; }
        public RecordField EventOffset { get; set; }
        public RecordField SensorType { get; set; }
        public RecordField Entity { get; set; }
        public RecordField Severity { get; set; }
        public string Message { get; set; }
        public byte[] EventData { get; set; }
        public DateTime Time { get; set; }
    }

    public interface IEventLog
    {
        int GetCurrentNumberOfRecords();
    }

    public interface IEvents
    {
        IEventLog Log { get; }
    }

    internal class AmtEvents : IEvents, IEventLog
    {
        private readonly AmtDevice _device;

        internal AmtEvents(AmtDevice device)
        {
            _device = device;
        }

        public IEventLog Log => this;

        public int GetCurrentNumberOfRecords()
        {
            return _device.Read(d => d.EventLog.Count);
        }
    }

    /// <summary>
    /// A WS-Eventing subscription of the device to a listener.
    /// </summary>
    public class Subscription
    {
        public string ListenerAddress { get; set; }
    }
}

namespace HLAPI.Services
{
    /// <summary>
    /// Listener for WS-Eventing messages the device sends; it binds its address only when started.
    /// </summary>
    public class WSEventListener
    {
        public IPAddress Address { get; }
        public int Port { get; }

        public WSEventListener(IPAddress address, int port)
        {
            Address = address;
            Port = port;
        }
    }
}
