/*
 * Carries handshake data: a URL, a host, a timestamp, a reseller id, the method name, a host id
 * and a key string.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class HandShakeRequest
    {
        public string Url { get; set; }

        public string Host { get; set; }

        public DateTime DateStamp { get; set; }

        public Guid RessellerId { get; set; }

        public string Method { get; set; }

        public Guid HostId { get; set; }

        public string Key { get; set; }
    }
}
