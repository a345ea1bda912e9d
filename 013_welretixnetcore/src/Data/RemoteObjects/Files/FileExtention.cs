/*
 * Describes one file-system entry: its name and path, last modification time, size, whether it is
 * a directory, and an IsFirst flag.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class FileExtention
    {
        public bool IsFirst { get; set; }

        public bool IsDirectory { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public DateTime LastModificationTime { get; set; }

        public long Size { get; set; }
    }
}
