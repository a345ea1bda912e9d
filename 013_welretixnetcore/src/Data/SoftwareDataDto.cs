using System;

namespace welreTix.netcore.Data
{
    public class SoftwareDataDto
    {
        public Guid DeviceId { get; set; }

        public string Name { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public int BuildVersion { get; set; }

        public int RevisionVersion { get; set; }
    }
}
