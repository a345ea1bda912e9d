// Stand-in for Microsoft.VisualBasic.Devices.ComputerInfo of the Windows desktop runtime: the
// machine's physical memory, as the runtime sees it.
namespace Microsoft.VisualBasic.Devices
{
    public class ComputerInfo
    {
        public ulong TotalPhysicalMemory => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}
