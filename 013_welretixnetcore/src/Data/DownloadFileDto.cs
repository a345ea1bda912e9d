/*
 * Bytes of a file tied to a ticket, with an integer Position.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DownloadFileDto
    {
        public Guid FileId { get; set; }
        public Guid TicketId { get; set; }
        public int Position { get; set; }
        public byte[] Val { get; set; }
    }
}
