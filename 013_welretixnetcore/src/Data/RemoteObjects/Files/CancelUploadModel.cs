/*
 * Identifies an upload to cancel by its device, task and file ids.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class CancelUploadModel
    {
        public Guid DeviceId { get; set; }

        public Guid TaskId { get; set; }

        public Guid FileId { get; set; }
    }
}
