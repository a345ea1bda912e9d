/*
 * Extends ErrorEventArgs with a device id, a CommandsType and a nullable paused flag.
 */
using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class EndEventArgs : ErrorEventArgs
    {
        public Guid DeviceId { get; set; }

        public CommandsType Type { get; set; }

        public bool? IsPaused { get; set; }
    }
}
