/*
 * Carries the first upload message for a ticket and a device: the target path, a long count, the
 * file name, the raw bytes, a last flag and the transfer Way.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class UploadFirstFile
    {
        public Guid TicketId { get; set; }

        public Guid DeviceId { get; set; }

        public string Path { get; set; }

        public long Count { get; set; }

        public bool IsLast { get; set; }

        public string Name { get; set; }

        public byte[] FileValue { get; set; }

        public Way Way { get; set; }
    }
}
