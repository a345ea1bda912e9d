/*
 * Describes one file on a device for a ticket: its id, name and path, its size as a long, and
 * whether it is zipped.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class FileModel
    {
        public Guid DeviceId { get; set; }

        public Guid TicketId { get; set; }

        public Guid FileId { get; set; }

        public bool IsZip { get; set; }

        public string FileName { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }
    }
}
