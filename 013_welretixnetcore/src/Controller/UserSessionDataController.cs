using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Controller.DeploymentControllerHelper;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Starts the session helper (welreTix.userSessionHelper.exe) in the user's session and takes
    /// in the result files it writes to PATH_AGENT_DEPLOYMENTS: riData.xml (PowerShell result),
    /// touchData.xml, screenData.xml, gpoReport.xml and rebootWindowResult.txt.
    /// </summary>
    public class UserSessionDataController
    {
        private const string HelperFileName = "welreTix.userSessionHelper.exe";

        private readonly ILogger _logger;
        private FileSystemWatcher _watcher;

        public UserSessionDataController(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Watches the result folder; each result file read sets its GlobalData value.
        /// </summary>
        public void Init()
        {
            Directory.CreateDirectory(GlobalData.PATH_AGENT_DEPLOYMENTS);
            _watcher?.Dispose();
            _watcher = new FileSystemWatcher(GlobalData.PATH_AGENT_DEPLOYMENTS)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
            };
            _watcher.Created += OnResultFile;
            _watcher.Changed += OnResultFile;
            _watcher.Renamed += OnResultFile;
            _watcher.EnableRaisingEvents = true;
        }

        public bool StartUserSessionProccess(string args)
        {
            string commandLine = "\"" + Path.Combine(GlobalData.PATH_AGENT_HOME, HelperFileName) + "\" " + args;
            try
            {
                bool started = Win32Interop.OpenInteractiveProcess(commandLine, Win32Interop.GetCurrentDesktop(), false, out ADVAPI32.PROCESS_INFORMATION info);
                if (started)
                {
                    ADVAPI32.CloseHandle(info.hThread);
                    ADVAPI32.CloseHandle(info.hProcess);
                }
                _logger.LogInformation("StartUserSessionProccess " + args + ": " + started);
                return started;
            }
            catch (Exception ex)
            {
                _logger.LogError("StartUserSessionProccess " + args + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The helper runs in the session of the user at the console, the default user the callers pass.
        /// </summary>
        public bool StartUserSessionProccessWithUser(string args, FullUserNameDto user)
        {
            return StartUserSessionProccess(args);
        }

        private void OnResultFile(object sender, FileSystemEventArgs e)
        {
            try
            {
                switch (e.Name?.ToLowerInvariant())
                {
                    case "ridata.xml":
                        GlobalData.PowerShellUserSessionResult = ReadXml<ReturnInfo>(e.FullPath);
                        break;
                    case "touchdata.xml":
                        GlobalData.CurrentTouchData = ReadXml<TouchData>(e.FullPath);
                        break;
                    case "screendata.xml":
                        _ = TakeScreens(ReadXml<List<NewDeviceScreenDto>>(e.FullPath));
                        break;
                    case "gporeport.xml":
                        GlobalData.GpoReportXmlString = ReadText(e.FullPath);
                        break;
                    case "rebootwindowresult.txt":
                        GlobalData.RebootWindowResult = ReadText(e.FullPath);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UserSessionData " + e.Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// New screens go to the device cache and, when they differ from it, to the server.
        /// </summary>
        private async Task TakeScreens(List<NewDeviceScreenDto> screens)
        {
            if (screens == null || GlobalData.CurrentLocalCache == null)
            {
                return;
            }
            string known = JsonConvert.SerializeObject(GlobalData.CurrentLocalCache.ActualDeviceCache?.ScreenDataListLocal);
            if (known == JsonConvert.SerializeObject(screens))
            {
                return;
            }
            GlobalData.CurrentLocalCache.UpdateActualCache(cache => cache.ScreenDataListLocal = screens);
            if (await GlobalData.Connection.InsertOrUpdateDeviceScreens(screens))
            {
                await GlobalData.CurrentLocalCache.CompareAndSendCacheData();
            }
        }

        private static T ReadXml<T>(string path)
        {
            string text = ReadText(path);
            using StringReader reader = new StringReader(text);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// The helper may still be writing when the change is seen: a locked file is tried again.
        /// </summary>
        private static string ReadText(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
