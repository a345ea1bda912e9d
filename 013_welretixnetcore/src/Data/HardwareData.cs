/*
 * A hardware snapshot: RAM size, OS version, and lists of hard discs and graphics modules.
 */
using System.Collections.Generic;
using welreTix.netcore.DeviceInfo.HardwareLibrary;

namespace welreTix.netcore.Data
{
    public class HardwareData
    {
        public long PhysicalRamSize { get; set; }
        public string OsVersion { get; set; }
        public List<HardDisc> HardDiscList { get; set; }
        public List<GraphicModule> GPUInfoList { get; set; }

    }
}
