// Stands for the NVIDIA driver API (NVAPI): no NVIDIA driver is present, so every call answers that the library
// is not found and no GPU is enumerated.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api;

public static class NvApi
{
    public enum NvStatus
    {
        OK = 0,
        ERROR = -1,
        LIBRARY_NOT_FOUND = -2,
        NVIDIA_DEVICE_NOT_FOUND = -6,
        END_ENUMERATION = -7
    }

    public struct NvPhysicalGpuHandle
    {
        public IntPtr Handle;
    }

    public struct NvDisplayHandle
    {
        public IntPtr Handle;
    }

    public delegate NvStatus NvAPI_EnumPhysicalGPUsDelegate(NvPhysicalGpuHandle[] gpuHandles, out int gpuCount);

    /// <summary>
    /// Null: the driver offers no enumeration.
    /// </summary>
    public static readonly NvAPI_EnumPhysicalGPUsDelegate NvAPI_EnumPhysicalGPUs = null;

    public static NvStatus NvAPI_GetInterfaceVersionString(out string version)
    {
        version = string.Empty;
        return NvStatus.LIBRARY_NOT_FOUND;
    }

    public static NvStatus NvAPI_EnumNvidiaDisplayHandle(int thisEnum, ref NvDisplayHandle displayHandle)
    {
        return NvStatus.NVIDIA_DEVICE_NOT_FOUND;
    }

    public static NvStatus NvAPI_GetPhysicalGPUsFromDisplay(NvDisplayHandle displayHandle, NvPhysicalGpuHandle[] gpuHandles, out uint gpuCount)
    {
        gpuCount = 0;
        return NvStatus.NVIDIA_DEVICE_NOT_FOUND;
    }
}
