/*
 * Holds one NVIDIA physical GPU: its handle, the display handle it was found through, and its
 * zero-based discovery index, all fixed at construction.
 */
using static welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api.NvApi;
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU;

internal class NvidiaGPU : GpuCore
{
    private int count;
    private NvPhysicalGpuHandle nvPhysicalGpuHandle;
    private NvDisplayHandle displayHandle;

    public NvidiaGPU(int count, NvPhysicalGpuHandle nvPhysicalGpuHandle, NvDisplayHandle displayHandle)
    {
        this.count = count;
        this.nvPhysicalGpuHandle = nvPhysicalGpuHandle;
        this.displayHandle = displayHandle;
    }
}
