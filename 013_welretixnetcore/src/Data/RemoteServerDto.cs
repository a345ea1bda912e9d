/*
 * Describes a remote server by its id, an optional URL, its server kind and a maximum device
 * count.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class RemoteServerDto
    {
        public Guid Id { get; set; }
        public string? Url { get; set; }
        public RemoteServerEnum ServerEnum { get; set; }
        public int MaxDeviceCount { get; set; }

    }
}
