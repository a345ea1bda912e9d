/*
 * Addresses a command to a file on a device, with an integer command, a URL and a folder flag.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.Exec
{
    public class TransformOSMessage
    {
        public Guid DeviceId { get; set; }

        public Guid FileId { get; set; }

        public int Command { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// IsExecutable and IsZip are private, so only code inside this class can read or set them.
        /// </summary>
        private bool IsExecutable { get; set; }

        private bool IsZip { get; set; }

        public bool IsFolder { get; set; }
    }
}
