/*
 * Looks up every running process with the given name and collects the user of each one's session,
 * lower-cased. It returns null if the process lookup itself throws, and an empty list when no
 * process matches. Duplicate names are kept, one per matching process.
 */
using System.Diagnostics;
using welreTix.netcore.Controller.BackgroundControl;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public static class ProcessUserSearcher
    {
        public static List<string> GetUserName(string processName)
        {
            Process[] processlist = null;
            var tmp = new List<string>();
            try
            {
                processlist = Process.GetProcessesByName(processName);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("GetUserName" + ex.Message);
                // Returning null rather than an empty list lets callers tell a failed lookup apart
                // from having no matching process.
                return null;
            }

            if (processlist is { Length: > 0 })
            {
                GlobalData.logger.Debug("GetUserName " + processlist.Length);

                foreach (var theProcess in processlist)
                {
                    // Logging is in its own try because reading StartTime can throw for processes
                    // this account cannot inspect. That failure is only logged, and the user
                    // lookup below still runs.
                    try
                    {
                        GlobalData.logger.Debug("responding " + theProcess.Responding +
                                                theProcess.StartTime.ToString("hh:mm:ss:fff"));
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Debug("GetUserName " + ex.Message);
                    }
                    // One entry is added per process, so two matching processes in the same
                    // session add the same name twice.
                    var tmpStr = SessionHandle.GetUsernameFromSessionId((uint)theProcess.SessionId).ToLower();
                    if (!string.IsNullOrEmpty(tmpStr))
                    {
                        tmp.Add(tmpStr);
                    }
                }

                return tmp;
            }

            if (processlist!.Length == 0)
            {
                GlobalData.logger.Debug("GetUserName " + processlist.Length);
            }

            return [];
        }
    }
}
