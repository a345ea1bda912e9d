/*
 * Carries one numbered part of an uploaded file for a ticket: the raw bytes, the file name and a
 * flag for the last part.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class UploadFilePart
    {
        public Guid FileId { get; set; }

        public Guid TicketId { get; set; }

        public int Position { get; set; }

        public bool IsLast { get; set; }

        public string Name { get; set; }

        public byte[] FileValue { get; set; }
    }
}
