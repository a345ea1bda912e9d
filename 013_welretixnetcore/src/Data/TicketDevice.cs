/*
 * Carries a device ticket with its subject, description, type, reference id and raw attachment
 * bytes. TimeStamp can be set only from inside this assembly.
 */
using System;

namespace welreTix.netcore.Data
{
    public class TicketDevice
    {
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public Guid DeviceId { get; set; }
        public Guid ReferenceId { get; set; }
        public byte[] Attachment { get; set; }
        public DateTime TimeStamp { get; internal set; }
    }
}
