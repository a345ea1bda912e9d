/*
 * Reports a download error for a file on a device, together with the error text.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.Exec
{
    public class DownloadExceptionModel
    {
        public Guid FileId { get; set; }

        public Guid DeviceId { get; set; }

        public string Error { get; set; }
    }
}
