/*
 * Associates a string node id with a device Guid.
 */
using System;

namespace welreTix.netcore.Data
{
    public class NewNode
    {
        public string NodeId { get; set; }
        public Guid DeviceId { get; set; }
    }
}
