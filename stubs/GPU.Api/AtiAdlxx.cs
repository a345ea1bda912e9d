// Stands for the AMD Display Library (ADL): no AMD driver is present, so creating the control answers an error.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api;

public static class AtiAdlxx
{
    public enum ADLStatus
    {
        ADL_OK = 0,
        ADL_ERR = -1,
        ADL_ERR_NOT_INIT = -2,
        ADL_ERR_NOT_SUPPORTED = -8
    }

    public static ADLStatus ADL_Main_Control_Create(int enumConnectedAdapters)
    {
        return ADLStatus.ADL_ERR_NOT_INIT;
    }
}
