using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class LsblkRoot
    {
        public List<BlockDevice> blockdevices { get; set; }
    }

    public class BlockDevice
    {
        public string name { get; set; }
        public string size { get; set; }
        public string type { get; set; }
        public string model { get; set; }
        public string serial { get; set; }
        public bool rota { get; set; }
    }
}
