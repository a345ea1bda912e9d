/*
 * Describes an outgoing file: its Guid and int ids, name, path, directory flag, and a size held as
 * a double.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FileOutTransferModel
    {
        public Guid FileId { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public int Id { get; set; }

        public bool IsDirectory { get; set; }

        public double Size { get; set; }
    }
}
