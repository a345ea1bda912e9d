/*
 * Carries one numbered part of data for an id, with a flag for the last part.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FileChannel
    {
        public Guid Id { get; set; }

        public bool IsLast { get; set; }

        public int Part { get; set; }

        public byte[] Val { get; set; }
    }
}
