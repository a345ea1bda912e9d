/*
 * Pairs a ticket and a device with a password, a path and an array of entries, each of them a
 * FileExtention.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class Directories
    {
        public Guid TicketId { get; set; }

        public Guid DeviceId { get; set; }

        public string Password { get; set; }

        public string Path { get; set; }

        public FileExtention[] FileExtention { get; set; }
    }
}
