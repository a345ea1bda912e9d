using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Finds and ends the processes a ProcessStop job names.
    /// </summary>
    public class ProcessHelper
    {
        /// <summary>
        /// The running processes of that name (".exe" may be given or not).
        /// </summary>
        public List<Process> GetChangedProcessList(string processName)
        {
            var name = Path.GetFileNameWithoutExtension(processName?.Trim() ?? string.Empty);
            return string.IsNullOrEmpty(name) ? new List<Process>() : Process.GetProcessesByName(name).ToList();
        }

        public bool KillProcessByProcess(Process process, string processName)
        {
            try
            {
                process.Kill(true);
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError($"KillProcessByProcess {processName}: {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// Checks around a deployment job.
    /// </summary>
    public static class DeploymentControllerHelpers
    {
        /// <summary>
        /// True once none of the named processes (one per line) runs any more; waits up to ten
        /// seconds.
        /// </summary>
        public static async Task<bool> EnsureProcessesIsClosed(string processNames)
        {
            var names = (processNames ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Path.GetFileNameWithoutExtension(x.Trim())).Where(x => x.Length > 0).ToList();

            for (var i = 0; i < 10; i++)
            {
                if (!names.Any(x => Process.GetProcessesByName(x).Length > 0))
                    return true;
                await Task.Delay(1000);
            }

            return false;
        }
    }
}
