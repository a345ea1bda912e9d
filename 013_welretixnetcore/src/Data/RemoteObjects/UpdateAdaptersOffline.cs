using System;
using System.Collections.Generic;
using welretix.timetracking.Lib;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class UpdateAdaptersOffline
    {
        public Guid DeviceId { get; set; }

        public List<AdapterDto> Adapters { get; set; }
    }
}
