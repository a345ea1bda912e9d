/*
 * Builds the paths for a helper executable under the agent home folder and for screenData.xml
 * under the deployments folder. It then starts the helper with -GetDisplayData as an interactive
 * process on the current desktop.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;

namespace welreTix.netcore.Controller;

public static class DeviceScreenController
{
    public static void SetAllScreensInDatabase()
    {
        List<NewDeviceScreenDto> newDeviceScreens = new List<NewDeviceScreenDto>();

        
        string path =  welreTix.netcore.GlobalData.PATH_AGENT_HOME + "\\welreTix.userSessionHelper.exe";
        string path2 = welreTix.netcore.GlobalData.PATH_AGENT_DEPLOYMENTS + "\\screenData.xml";

        



        Win32Interop.OpenInteractiveProcess(path + " -GetDisplayData", Win32Interop.GetCurrentDesktop(), false,
                                            out ADVAPI32.PROCESS_INFORMATION info);
    }
}
