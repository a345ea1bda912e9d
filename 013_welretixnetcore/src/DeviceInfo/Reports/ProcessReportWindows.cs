using System.Diagnostics;
using Newtonsoft.Json;
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// The process report: the running processes with their memory and processor time, as JSON. Values a process
    /// does not let the agent read stay empty.
    /// </summary>
    public class ProcessReportWindows : IReport
    {
        public List<ProcessJson> GetProcesses()
        {
            var result = new List<ProcessJson>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    var item = new ProcessJson { ProcessName = process.ProcessName, Id = process.Id };
                    try
                    {
                        item.PeakWorkingSet64 = process.PeakWorkingSet64;
                        item.PrivateMemorySize64 = process.PrivateMemorySize64;
                        item.UserProcessorTime = process.UserProcessorTime;
                        item.TotalProcessorTime = process.TotalProcessorTime;
                        item.StartTime = process.StartTime;
                        item.ProcessPath = process.MainModule?.FileName;
                        item.InternalProcessName = process.MainModule?.ModuleName;
                    }
                    catch (Exception)
                    {
                        // The process ended or belongs to another user.
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        public string GetReportJson()
        {
            return JsonConvert.SerializeObject(GetProcesses());
        }
    }
}
