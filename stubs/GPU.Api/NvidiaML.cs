// Stands for the NVIDIA Management Library (NVML): no NVIDIA driver is present, so it cannot be initialised.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api;

public static class NvidiaML
{
    public static bool Initialize()
    {
        return false;
    }

    public static void Close()
    {
    }
}
