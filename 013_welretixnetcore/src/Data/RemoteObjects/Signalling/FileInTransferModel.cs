/*
 * Holds the models for file transfers over channels: a description of an incoming file, a loaded
 * file entry, a named channel that groups such entries, and a progress signal with a percentage
 * for a file on a channel.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FileInTransferModel
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public int Parts { get; set; }

        public int ChannelId { get; set; }

        public Guid FileId { get; set; }

        public bool IsDirectory { get; set; }

        public double Size { get; set; }
    }

    /// <summary>
    /// Sended is a nullable bool, which gives it three possible states.
    /// </summary>
    public class FileLoad
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsDirectory { get; set; }

        public bool? Sended { get; set; }

        public long Part { get; set; }
    }

    public class FileChannelClass
    {
        /// <summary>
        /// The list is created here, so a new instance never starts with a null FileLoad.
        /// </summary>
        public FileChannelClass()
        {
            FileLoad = new System.Collections.Generic.List<FileLoad>();
        }

        public string Name { get; set; }

        public System.Collections.Generic.List<FileLoad> FileLoad { get; set; }
    }

    public class FileLoadSignalModel
    {
        public int ChannelId { get; set; }

        public Guid FileId { get; set; }

        public double ProCent { get; set; }
    }
}
