/*
 * Keeps the host's processes in line with a blacklist fetched through GlobalData.Connection, and
 * reports the current process list back. Init fetches the monitoring record, parses its blacklist
 * JSON, uploads a process snapshot, kills running processes whose names match active entries, then
 * subscribes to WMI process-start events. startWatch_EventArrived then checks each new process: a
 * readable local XML list takes priority, otherwise the in-memory blacklist is used. RefreshData
 * repeats the fetch, upload and kill pass while RefreshingData is set, which makes the event
 * handler ignore starts for that span.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Management;
using System.Xml.Serialization;

using welreTix.netcore;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    public class ProcessWatcherController
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Set for the whole run of RefreshData, including its delays, and read by
        /// startWatch_EventArrived, which does nothing while it is true.
        /// </summary>
        public bool RefreshingData { get; set; }

        /// <summary>
        /// Last record fetched from the connection; its ProcessBlacklist string holds the JSON that
        /// is parsed into _processBlacklist.
        /// </summary>
        public ProcessMonitoringDto _monitoringData { get; set; }

        /// <summary>
        /// Stays null until a fetched record carries a blacklist; a later fetch with a null
        /// blacklist leaves the previous list in place rather than clearing it.
        /// </summary>
        public List<ShortDeviceProzessModel> _processBlacklist { get; set; }

        public ProcessWatcherController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns void, so callers can neither await it nor see its errors; every exception is
        /// logged here, and the finally clears RefreshingData even when a step throws.
        /// </summary>
        public async void RefreshData()
        {
            RefreshingData = true;
            try
            {
            await Task.Delay(2000);


            _monitoringData = await GlobalData.Connection.GetProcessMonitoring();

            if (_monitoringData != null && _monitoringData.ProcessBlacklist != null)
            {
                _processBlacklist = JsonConvert.DeserializeObject<List<ShortDeviceProzessModel>>(_monitoringData.ProcessBlacklist);
            }

            // The snapshot is uploaded before the kill pass, so the reported list still contains
            // processes that are about to be ended.
            await SetActualProcessesInDatabase();

            try
            {
                // Polls once per second while the report thread flag is set; for as long as it
                // stays set, RefreshingData stays true and new process starts are not checked.
                while (GlobalData.ProcessReportThreadIsRunning)
                {
                    await Task.Delay(1000);
                }

                // Taken after the wait, so processes started during it are part of the kill pass.
                Process[] processes = Process.GetProcesses();
                if (_processBlacklist != null)
                {
                    foreach (var process in _processBlacklist)
                    {
                        _logger.LogInformation($"BlacklistProcess: {process.ProcessPath} {process.ProcessName} {process.IsMonitoringActive}");
                        // Matches by name and ends every process with that name, but only for
                        // entries whose IsMonitoringActive is set.
                        if (process.IsMonitoringActive != true)
                        {
                            continue;
                        }

                        foreach (var processToKill in processes.Where(x => x.ProcessName == process.ProcessName))
                        {
                            // Each kill has its own try, so one failing Kill does not stop the rest.
                            try
                            {
                                processToKill.Kill();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError($"KILLPROCESS: {processToKill.ProcessName}\nERROR: {ex}");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"ProcessRefreshDataKillProc: {e}");
            }




            // Keeps RefreshingData set for two more seconds after the kill pass, so the start
            // handler stays idle during that time.
            await Task.Delay(2000);
            }
            catch (Exception refreshEx)
            {
                _logger.LogError($"ProcessRefreshData: {refreshEx}");
            }
            finally
            {
                RefreshingData = false;
            }
        }

        /// <summary>
        /// Unlike RefreshData this has no try, so a failing fetch or upload reaches the caller and
        /// the WMI watcher is never started. The handler is subscribed only at the end, so process
        /// starts before that are caught only by the initial kill pass.
        /// </summary>
        public async Task Init()
        {
            _monitoringData = await GlobalData.Connection.GetProcessMonitoring();

            if (_monitoringData != null && _monitoringData.ProcessBlacklist != null)
            {
                _processBlacklist = JsonConvert.DeserializeObject<List<ShortDeviceProzessModel>>(_monitoringData.ProcessBlacklist);
            }

            await SetActualProcessesInDatabase();

            Process[] processes = Process.GetProcesses();
            if (_processBlacklist != null)
            {
                // Same kill pass as in RefreshData, with the IsMonitoringActive filter applied up
                // front; names are compared exactly and case-sensitively, and ProcessPath plays no
                // part.
                foreach (var process in _processBlacklist.Where(x => x.IsMonitoringActive))
                {
                    foreach (var processToKill in processes.Where(x => x.ProcessName == process.ProcessName))
                    {
                        try
                        {
                            processToKill.Kill();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"KILLPROCESS: {processToKill.ProcessName}\nERROR: {ex}");
                        }
                    }
                }
            }


            // Win32_ProcessStartTrace raises one event for each process start, delivered to
            // startWatch_EventArrived.
            ManagementEventWatcher wmi = new ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace"));
            wmi.EventArrived += startWatch_EventArrived;
            wmi.Start();
            _logger.LogInformation("ProcessMonitoring started");

        }

        /// <summary>
        /// Sends the snapshot as JSON with an empty ProcessBlacklist, so this write carries only
        /// the current processes; the result is whatever the upsert reports.
        /// </summary>
        public async Task<bool> SetActualProcessesInDatabase()
        {
            var processes = GetProcesses();

            if (processes != null)
            {
                var data = new ProcessMonitoringDto();
                data.DeviceId = GlobalData.DeviceId;
                data.CurrentProcesses = JsonConvert.SerializeObject(processes);
                data.ProcessBlacklist = string.Empty;

                var upsertResult = await GlobalData.Connection.InsertOrUpdateProcessMonitoring(data);
                return upsertResult;
            }

            return false;
        }

        /// <summary>
        /// Skips every process whose name contains "Idle" anywhere, not only the system idle
        /// process; a name such as "MyIdleTool" would be left out as well.
        /// </summary>
        public List<welreTix.netcore.DeviceInfo.Reports.JsonClasses.ProcessJson> GetProcesses()
        {
            Process[] process = Process.GetProcesses();

            List<welreTix.netcore.DeviceInfo.Reports.JsonClasses.ProcessJson> lstProcesses = new List<welreTix.netcore.DeviceInfo.Reports.JsonClasses.ProcessJson>();

            foreach (Process instance in process.Where(x => !x.ProcessName.Contains("Idle")).ToList())
            {
                var filePath = string.Empty;
                var internalName = string.Empty;
                // Reading Modules or MainModule can throw for processes this account cannot open;
                // the path and internal name then stay empty, but the entry is still added below.
                try
                {
                    if (instance.Modules != null && instance.Modules.Count > 0 && instance.MainModule != null)
                    {
                        filePath = instance.MainModule.FileName;
                        if (instance.MainModule.FileVersionInfo != null)
                        {
                            internalName = instance.MainModule.FileVersionInfo.InternalName;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // If a property read throws, for example StartTime on a process that has exited or
                // cannot be opened, that process is left out of the list.
                try
                {
                    lstProcesses.Add(new welreTix.netcore.DeviceInfo.Reports.JsonClasses.ProcessJson()
                    {
                        InternalProcessName = internalName,
                        ProcessPath = filePath,
                        ProcessName = instance.ProcessName,
                        Id = instance.Id,
                        PeakWorkingSet64 = instance.PeakWorkingSet64,
                        PrivateMemorySize64 = instance.PrivateMemorySize64,
                        UserProcessorTime = instance.UserProcessorTime,
                        TotalProcessorTime = instance.TotalProcessorTime,
                        StartTime = instance.StartTime
                    });
                }
                catch (Exception)
                {
                }
            }

            return lstProcesses;
        }

        /// <summary>
        /// Runs once for each process-start event. Entries from the local file are matched on
        /// ProcessName alone, while fetched blacklist entries must also have IsMonitoringActive
        /// set.
        /// </summary>
        public void startWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (!RefreshingData)
            {
                var localProcessList = LoadProcessListData();

                if (localProcessList != null)
                {
                    // will be fired when any process starts
                    var createdProcessId = e.NewEvent.Properties["ProcessId"].Value;
                    // ProcessId arrives as a boxed WMI value, so it is turned into a string and
                    // parsed instead of being cast.
                    if (createdProcessId != null && int.TryParse(createdProcessId.ToString(), out var intProcessId))
                    {
                        try
                        {
                            // Throws if the process has already exited; the empty catch below
                            // absorbs that and any failed Kill.
                            var createdProcess = Process.GetProcessById(intProcessId);
                            _logger.LogInformation("Process started: {0}", createdProcess.ProcessName);

                            var process = localProcessList.FirstOrDefault(x => x.ProcessName == createdProcess.ProcessName);

                            if (process != null)
                            {
                                createdProcess.Kill();
                                _logger.LogInformation("Process killed:");
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (_processBlacklist != null && _processBlacklist.Count > 0)
                {
                    var createdProcessId = e.NewEvent.Properties["ProcessId"].Value;
                    if (createdProcessId != null && int.TryParse(createdProcessId.ToString(), out var intProcessId))
                    {
                        try
                        {
                            var createdProcess = Process.GetProcessById(intProcessId);

                            var process = _processBlacklist.FirstOrDefault(x => x.ProcessName == createdProcess.ProcessName);

                            if (process != null && process.IsMonitoringActive == true)
                            {
                                createdProcess.Kill();
                                _logger.LogInformation("Process killed: " + process.ProcessName);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both when the file is absent and when it cannot be read or parsed, and the
        /// caller treats the two cases the same. The file is read again on every process-start
        /// event.
        /// </summary>
        public List<ProcessMonitoringData> LoadProcessListData()
        {
            if (!File.Exists(GlobalData.PATH_AGENT_PROCESSMONITORING))
            {
                return null;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<ProcessMonitoringData>));
                StreamReader reader = new StreamReader(GlobalData.PATH_AGENT_PROCESSMONITORING);
                var resultDeserializedObject = (List<ProcessMonitoringData>)serializer.Deserialize(reader);
                reader.Close();
                reader.Dispose();

                return resultDeserializedObject;
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadProcessListData: " + ex);
            }

            return null;

        }
    }
}
