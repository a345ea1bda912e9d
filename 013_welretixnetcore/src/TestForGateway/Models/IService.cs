using welreTix.netcore.Service.Wiki;

namespace welreTix.netcore.TestForGateway.Models
{
    /// <summary>
    /// A gateway test service (SNMP, FRITZ!Box sniffer ...): it takes the devices handed to it by
    /// Add, stops a device's run by Stop, and hands its results out as reports or trees.
    /// </summary>
    public interface IService
    {
        string Name { get; set; }
        int MinutesTryOut { get; set; }
        bool CanTree { get; set; }
        int State { get; set; }
        CancellationTokenSource Token { get; set; }

        event EventHandler<InsertedTree> TryTree;
        event EventHandler<WikiReportModel> GetReport;

        Task Add(WikiService wiki);
        Task Stop(Guid id);
    }

    /// <summary>
    /// A device the gateway is to test, with its address and, where the device needs a log-on,
    /// its stored credentials.
    /// </summary>
    public class WikiService
    {
        public Guid WikiId { get; set; }
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }
        public UsernameDeviceDto UsernameDevice { get; set; }
    }

    /// <summary>
    /// One result of a test service for a device: Value holds it as JSON.
    /// </summary>
    public class WikiReportModel
    {
        public Guid WikiId { get; set; }
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A result of a test service for a device as a tree: Value holds the gzip-compressed JSON.
    /// </summary>
    public class InsertedTree
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public byte[] Value { get; set; }
    }
}
