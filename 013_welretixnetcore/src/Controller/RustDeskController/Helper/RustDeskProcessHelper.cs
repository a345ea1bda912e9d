/*
 * Finds, checks and ends processes named rustdesk. Lookup, liveness and kill each catch all
 * exceptions and return an empty array, false or nothing instead.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public static class RustDeskProcessHelper
    {
        public static int[] GetAllRustDeskPids()
        {
            try
            {
                return Process.GetProcessesByName("rustdesk")
                    .Select(p => p.Id)
                    .Distinct()
                    .ToArray();
            }
            catch
            {
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Ids can be reused after a process exits, so true only means some process with this id is
        /// running.
        /// </summary>
        public static bool IsAlive(int pid)
        {
            try
            {
                var p = Process.GetProcessById(pid);
                return !p.HasExited;
            }
            catch
            {
                return false;
            }
        }

        public static void KillPid(int pid)
        {
            try
            {
                using var p = Process.GetProcessById(pid);
                if (p.HasExited) return;

                // Also ends child processes, then waits up to 3 seconds. A process still running
                // after that is not reported.
                p.Kill(entireProcessTree: true);
                try { p.WaitForExit(3000); } catch { }
            }
            catch { }
        }

        public static void KillAllRustDesk()
        {
            var pids = GetAllRustDeskPids();
            foreach (var pid in pids)
                KillPid(pid);
        }
    }
}
