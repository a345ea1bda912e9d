using System;

namespace welretix.netcore.Data
{
    /// <summary>
    /// Links a node id to a device.
    /// </summary>
    public class NewNode
    {
        public string NodeId { get; set; }
        public Guid DeviceId { get; set; }
    }
}
