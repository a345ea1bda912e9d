/*
 * Passes a command line built from path and arguments to Win32Interop.OpenInteractiveProcess on
 * the current desktop and reports the outcome as a bool.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;
using Microsoft.Extensions.Logging;
using System;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public class RuskDeskSessionHelper
    {
        public static bool StartUserSessionProccess(string fileNameWithPath, string arguments)
        {
            try
            {
                ADVAPI32.PROCESS_INFORMATION processInfo;
                // Path and arguments are joined with a single space and no quoting. The process
                // information is not used after the call.
                var result = Win32Interop.OpenInteractiveProcess(fileNameWithPath + " " + arguments, Win32Interop.GetCurrentDesktop(), false, out processInfo);

                GlobalData.logger.LogInformation("StartUserSessionProccess");
                return result;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("StartUserSessionProccess: " + ex);
                return false;
            }
        }
    }
}
