/*
 * Carries a device id and its list of AdapterDto entries.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class UpdateAdaptersOffline
    {
        public Guid DeviceId { get; set; }

        public List<AdapterDto> Adapters { get; set; }
    }
}
