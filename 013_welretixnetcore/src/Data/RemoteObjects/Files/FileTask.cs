/*
 * Tracks one file transfer task through its file and task ids, an int position and its Way.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class FileTask
    {
        public Guid FileId { get; set; }

        public Guid TaskId { get; set; }

        public int Position { get; set; }

        public Way Way { get; set; }
    }
}
