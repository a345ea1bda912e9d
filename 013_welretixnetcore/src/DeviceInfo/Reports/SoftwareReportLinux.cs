/*
 * Builds the Linux software report. The DKPG reader's package list is serialized to JSON with
 * Json.NET. The async form wraps the same synchronous result in a completed task.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.Reports
{
    internal class SoftwareReportLinux : IReport
    {
        public string GetReportJson()
        {
            List<SoftwareReportBase> entries = GetReporstStart();
            // Swapping null for an empty list makes an unreadable package list serialize as []
            // rather than null.
            if (entries == null)
            {
                entries = new List<SoftwareReportBase>();
            }
            return JsonConvert.SerializeObject(entries);
        }
        public System.Threading.Tasks.Task<string> GetReportJsonAsync()
        {
            // The read runs synchronously on the caller's thread, so the returned task is already
            // complete.
            return System.Threading.Tasks.Task.FromResult(GetReportJson());
        }
        /// <summary>
        /// The packages of the dpkg status file; null when it can't be read.
        /// </summary>
        private List<SoftwareReportBase> GetReporstStart()
        {
            return new DKPG().ReadAllPackages();
        }
    }
}
