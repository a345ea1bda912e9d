/*
 * Implements IRemoteCommand by handing work to Win32Interop. Session creation passes the
 * credentials and option string straight through. StartProcess launches the command on the current
 * desktop for the listed session kinds.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Data.RemoteObjects;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public class WindowsCommand : IRemoteCommand
    {
        public string CreateNewVisibleSession(string uname, string domainnme, string pwd, string option)
        {
            return Win32Interop.CreateNEwSession(uname, domainnme, pwd, option);
        }

        public bool StartProcess(nint display, string options, RemoteEnums.SessionsEnum session)
        {
            switch (session)
            {
                case RemoteEnums.SessionsEnum.ConsoleLogs:
                case RemoteEnums.SessionsEnum.ConsoleTasks:
                case RemoteEnums.SessionsEnum.ActiveUserSessions:
                case RemoteEnums.SessionsEnum.ActiveUserSessionTasks:
                case RemoteEnums.SessionsEnum.ActiveUserSessionLogs:
                    // All five console and active-user session kinds use the same launch on the
                    // current desktop. Only the success flag of that call is returned to the
                    // caller.
                    return Win32Interop.OpenInteractiveProcess(options, Win32Interop.GetCurrentDesktop(), false, out ADVAPI32.PROCESS_INFORMATION process);
                default:
                    // Any other session kind returns false without starting anything.
                    return false;
            }
        }
    }

}
