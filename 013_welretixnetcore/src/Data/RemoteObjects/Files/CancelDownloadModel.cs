/*
 * Identifies a download to cancel by its file, device and task ids, and gives the file's name and
 * path.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class CancelDownloadModel
    {
        public Guid FileId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public Guid DeviceId { get; set; }

        public Guid TaskId { get; set; }
    }
}
