/*
 * Brings a device agent from cold start to fully running and keeps it registered with its server.
 * The first TriggerTimer(true) call restores state saved in oldservice.txt, or falls back to
 * defaults, and arms the tick task. Later TriggerTimer(false) calls either tick or, while no
 * DeviceId is known, run ValidateDevice, which uses CheckDevice to find an assignment and register
 * through AddDevice. After validation a long startup sequence pulls settings from
 * GlobalData.Connection and switches on background tasks by setting their Delay and Running
 * fields. All state passes through the static GlobalData, and _deviceLock keeps CheckDevice from
 * being entered twice.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;
using welreTix.netcore.Controller;
using welreTix.netcore.Controller.PoliciesHelper;
using welreTix.netcore.Controller.ChocoManagementController;
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Listener;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.Data.RemoteObjects;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace welreTix.netcore.DeviceInfo
{
    /// <summary>
    /// Implements IDeviceInfo_Core and hands platform-specific work such as registry access,
    /// hardware data and report ticks to the injected IDeviceInfo. It keeps the order of startup
    /// steps and the assignment logic itself.
    /// </summary>
    public class DeviceInfo_Core : IDeviceInfo_Core
    {
        #region Variables

        private Task _initMediator;

        private CancellationTokenSource _cancel;
        /// <summary>
        /// Platform-specific implementation. The Windows-only feature tasks in
        /// RunWindowsDeviceTasks start only when this object is a DeviceInfo_Windows.
        /// </summary>
        private readonly IDeviceInfo _deviceInfo;
        /// <summary>
        /// Asked for an immediate gateway cycle once GlobalData.GatewayConfigurations has been
        /// filled during startup.
        /// </summary>
        private readonly IGatewayHelper _gatewayHelper;

        /// <summary>
        /// Re-entry flag for CheckDevice. While it is set, CheckDevice returns null at once, and
        /// ValidateDevice treats that null as a failed validation.
        /// </summary>
        private bool _deviceLock;

        private bool firsttime;
        private int count;

        /// <summary>
        /// Created near the end of the startup sequence; its TcpListener(10001) call runs on
        /// Worker, not on the async startup flow.
        /// </summary>
        private TcpMethods tcpMethods;
        /// <summary>
        /// Runs AssignTcpServer off the startup flow so the listener does not hold up the remaining
        /// startup steps.
        /// </summary>
        private BackgroundWorker Worker;
        private IFileClient _fileClient;
        private IActionButtonHelper _actionButtonHelper;

        private IRustDeskController _rustDeskController;
        private int port = 15000;

        private readonly ILogger<DeviceInfo_Core> _logger;

        #endregion

        #region ctor
        /// <summary>
        /// Only stores the injected services. No network, registry or file work happens here; all
        /// of that starts from TriggerTimer.
        /// </summary>
        public DeviceInfo_Core(ILogger<DeviceInfo_Core> logger, IDeviceInfo deviceInfo, IFileClient fileClient, IActionButtonHelper actionButton, IRustDeskController rustDeskController, IGatewayHelper IgatewayHelper)
        {
            _logger = logger;
            firsttime = true;
            try
            {
                _deviceInfo = deviceInfo;
                _fileClient = fileClient;
                _actionButtonHelper = actionButton;
                _rustDeskController = rustDeskController;

                _gatewayHelper = IgatewayHelper;
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
            }
        }

        #endregion

        #region Functions from IDeviceInfo
        /// <summary>
        /// Writes the backup to the file client's own folder (the service folder, where
        /// InsertNewBackup and GetBackup keep it) and sets NodeId to an empty string.
        /// </summary>
        public void SaveData()
        {
            // Unlike InsertNewBackup, this snapshot also carries GlobalData.Tick as LastTick.
            // InsertNewDesign takes that value back only when it is above zero.
            _fileClient.UpdateFile("", "oldservice.txt", JsonConvert.SerializeObject(new OldService()
            {
                Date = GlobalData.Date,
                LastReports = GlobalData.OldReport,
                Monitoring = GlobalData.MonitoringSettings,
                NotSendedTickets = GlobalData.OldTickets,
                NotSendetReports = GlobalData.NotSendedReports,
                WarnLimits = GlobalData.ActualWarnLimits,
                LastTick = GlobalData.Tick,
                NodeId = String.Empty
            }));
        }

        /// <summary>
        /// DoWork handler for Worker. Exceptions are logged here because no RunWorkerCompleted
        /// handler is attached, so an exception escaping DoWork would go unnoticed.
        /// </summary>
        private void AssignTcpServer(object s, DoWorkEventArgs k)
        {
            try
            {
                tcpMethods.TcpListener(10001);
            }
            catch (SocketException e)
            {
                _logger.LogError($"AssignTcpServer SocketException: {e.Message}");
            }
            catch (Exception e)
            {
                _logger.LogError($"AssignTcpServer: {e.Message}");
            }
        }

        /// <summary>
        /// An empty watcher response resets MonitoringSettings to a bare MonitoringClass, not to
        /// the defaults from CreateSampleDisign, and writes no backup. Only a non-empty response is
        /// persisted. Being async void, its exceptions cannot be awaited by the raiser of the
        /// event.
        /// </summary>
        private async void TcpEvents_ChangeNewMonitoringHandle(object sender, EventArgs e)
        {
            var data = await GlobalData.hardwareRestClient.GetWatcher();
            if (string.IsNullOrEmpty(data))
            {
                GlobalData.MonitoringSettings = new MonitoringClass();
            }
            else
            {
                GlobalData.MonitoringSettings = JsonConvert.DeserializeObject<MonitoringClass>(data);
                InsertNewBackup();
            }
        }

       

        /// <summary>
        /// Tries UpdateFile first and creates the file only when the update reports false, so the
        /// first save after a fresh install still lands in ServiceFolder/oldservice.txt. LastTick
        /// is not set here, and InsertNewDesign ignores LastTick unless it is above zero.
        /// </summary>
        private void InsertNewBackup()
        {
            var requ = JsonConvert.SerializeObject(new OldService()
            {
                LastReports = GlobalData.OldReport,
                Monitoring = GlobalData.MonitoringSettings,
                NotSendedTickets = GlobalData.OldTickets,
                WarnLimits = GlobalData.ActualWarnLimits,
                NotSendetReports = GlobalData.NotSendedReports,
                Date = GlobalData.Date
            });
            if (!_fileClient.UpdateFile(GlobalData.ServiceFolder, "oldservice.txt", requ))
            {
                _fileClient.CreateFile(GlobalData.ServiceFolder, "oldservice.txt", requ);
            }

        }

        /// <summary>
        /// Passes -1 to Tick instead of the current counter. As async void, callers cannot wait for
        /// the reports to finish and do not see its exceptions.
        /// </summary>
        public async void SendAllReports()
        {

            await _deviceInfo.Tick(-1);
        }

        public async Task SendHeartBeat()
        {
            await _deviceInfo.SendHeartBeat();
        }

        /// <summary>
        /// The message text arrives in the sender argument, not in the EventArgs, so it is
        /// type-checked before the string comparisons.
        /// </summary>
        private void ReceiveMessageViaSocketExecution(object sender, EventArgs e)
        {
            if (sender != null && sender is string)
            {
                string message = sender as string;
                if (message == "rftstart")
                {

                }
                else if (message == "rtfstop")
                {
                }
                else if (message == "sendallreports")
                {

                }
                else if (message == "startadeploy")
                {

                }
                else if (message == "restart")
                {
                }

            }
        }

        public NewDeviceDto GetDeviceInfo()
        {
            return _deviceInfo.GetDeviceInfo();
        }

        /// <summary>
        /// Reports with the current counter, then advances it. Example: ReportTick 5 calls
        /// ReportTick(5) and leaves 6; ReportTick -1 calls ReportTick(-1), is reset to 0 and leaves
        /// 1.
        /// </summary>
        public async Task ReportTimer()
        {
            await _deviceInfo.ReportTick(GlobalData.ReportTick);
            if (GlobalData.ReportTick == -1)
                GlobalData.ReportTick = 0;
            GlobalData.ReportTick++;
        }

        /// <summary>
        /// On the first start this takes the state saved at the last stop (or the defaults when there
        /// is none) and arms the tick task with a 10 s delay. Later calls tick once a DeviceId
        /// exists, or otherwise try validation and run the full startup sequence once.
        /// </summary>
        public async Task TriggerTimer(bool firststart)
        {
            // The first start does no validation and no network work; it only restores state and
            // arms the tick task.
            if (firststart)
            {
                // GetBackup returns the raw JSON from ServiceFolder/oldservice.txt; null or empty
                // means no state was saved.
                string backup = GetBackup();
                if (string.IsNullOrEmpty(backup))
                {
                    CreateSampleDisign();
                }
                else
                {
                    InsertNewDesign(JsonConvert.DeserializeObject<OldService>(backup));
                }
                // The tick task starts slow here (10000 ms). The delay drops to 1000 ms only at
                // the end of a successful validation below.
                GlobalData.TickTaskDelay = 10000;
                GlobalData.TickTaskRunning = true;                
            }
            else
            {
                // CheckDevice stores the DeviceId once the server answers, so after a successful
                // validation later calls only tick with the current counter. The startup sequence
                // below runs only while the DeviceId is still empty.
                if (GlobalData.DeviceId != Guid.Empty)
                {
                    await _deviceInfo.Tick(GlobalData.Tick);
                }
                else
                {
                    if (await ValidateDevice())
                    {
                        // The local cache is created only after the device is known to the server,
                        // replacing any earlier instance in GlobalData.
                        GlobalData.CurrentLocalCache = new LocalCacheController();
                        GlobalData.CurrentLocalCache.InitLocalCache();
                        
                        var tlsController = new TlsConnectionController(_logger);
                        await tlsController.CheckTlsConnections();

                        Console.WriteLine("validated");
                        _logger.LogInformation("Device validated.");
                        // Local alias for the connection that the heartbeat below is sent through.
                        ConnectionsMediator connection = GlobalData.Connection;

                        // The heartbeat carries the rhythm from MonitoringSettings (900 with the
                        // defaults of CreateSampleDisign), the current UTC time in Unix seconds,
                        // remote availability, battery data and the geolocation.
                        if (!await connection.SendHeartBeat(new HeadHeartBeatData()
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            HeartBeatRhythm = (int)GlobalData.MonitoringSettings.HeartBeat,
                            HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            IsRemoteAvailable = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.IsRemoteRunning(),
                            BatteryInfo = AccuInfoHelper.GetBatteryInfo(),
                            DeviceLocation = await GeoLocationController.GetGeoLocation()
                        }))
                        {
                            int? lastResponseStatus = (int?)GlobalData.LastHeartBeatResponseStatus;
                            // On a failed heartbeat the rhythm is forced to 60 and the error is
                            // logged only when it was not 60 already. Example: 900 becomes 60 with
                            // a log entry, and a null rhythm counts as 0 and also becomes 60.
                            if ((GlobalData.MonitoringSettings.HeartBeat ?? 0) != 60)
                            {
                                _logger.LogError("Write HeartBeat failed.");
                                GlobalData.MonitoringSettings.HeartBeat = 60;
                            }
                        }
                        else
                        {
                            _logger.LogInformation("Initial HeartBeat: " + System.DateTime.Now.ToString());

                            // The power-event hookup runs only after a successful heartbeat and
                            // only on Windows.
                            if (GlobalData.CurrentOS == OSType.Windows)
                            {
                                PowerManagementController.GetSystemPowerEvents(true);
                            }                            
                        }

                        _logger.LogInformation("GlobalData.IsGatewayDevice: " + GlobalData.IsGatewayDevice);

                        // Ab hier die Report und Event Aufgaben starten.     

                        GlobalData.ReportTick = 0;
                        // The report task restarts its counter at 0 and polls every 1000 ms;
                        // ReportTimer then advances the counter by one per call.
                        GlobalData.ReportTaskDelay = 1000;
                        GlobalData.ReportTaskRunning = true;

                        // IsEmergencyDevice is set only in the recognition branch of CheckDevice,
                        // so after a full registration it keeps its earlier value.
                        if (GlobalData.IsEmergencyDevice)
                        {
                            _actionButtonHelper.Start();
                        }
                        if (GlobalData.IsGatewayDevice)
                        {
                            // A null list from the REST client becomes an empty list, so the Any
                            // and Add calls below always have a list to work on.
                            List<welreTix.netcore.Data.Dto.Gateway.GatewayConfiguration> gwConfigs = await GlobalData.hardwareRestClient.GetGatewayConfigurationsAsync() ?? new List<welreTix.netcore.Data.Dto.Gateway.GatewayConfiguration>();

                            if(GlobalData.IsTimetrackingDevice)
                            {
                                // TimeTracking is added only when the server did not already send
                                // one, so a time-tracking gateway never holds two TimeTracking
                                // entries from this step.
                                if(!gwConfigs.Any(x => x.ConfigurationType == GatewayConfigurationType.TimeTracking))
                                {
                                    _logger.LogInformation($"TimeTracking injected in GatewayConfiguration");
                                    gwConfigs.Add(new welreTix.netcore.Data.Dto.Gateway.GatewayConfiguration() { ConfigurationType = GatewayConfigurationType.TimeTracking, DeviceID = GlobalData.DeviceId });
                                }
                            }

                            GlobalData.GatewayConfigurations = gwConfigs;
                            // The immediate cycle is requested only after the new list is
                            // assigned, so that cycle works with the current configurations.
                            _gatewayHelper.RequestImmediateGatewayCycle();
                        }

                        // The event task polls every 1000 ms when ReceiverFlag is All or WithTask,
                        // and every 30000 ms otherwise.
                        if (GlobalData.ReceiverFlag == HubInitState.All || GlobalData.ReceiverFlag == HubInitState.WithTask)                        
                            GlobalData.EventTaskDelay = 1000;
                        else
                            GlobalData.EventTaskDelay = 30000;
                        GlobalData.EventTaskRunning = true;

                        // The device key is sent after the event task has been enabled and before
                        // the deployment task is configured.
                        await GlobalData.Connection.SetDeviceKey();

                        // The deployment task uses the same scheme: 1000 ms for All or
                        // WithDeployment, 60000 ms otherwise.
                        if (GlobalData.ReceiverFlag == HubInitState.All || GlobalData.ReceiverFlag == HubInitState.WithDeployment)
                            GlobalData.DeploymentTaskDelay = 1000;
                        else
                            GlobalData.DeploymentTaskDelay = 60000;
                        GlobalData.DeploymentTaskRunning = true;

                      
                        // Random.Next(0, 60000) waits between 0 and 59999 ms. After that wait the
                        // event and deployment tasks fall back to 30000 and 60000 ms whatever
                        // ReceiverFlag says, so the fast 1000 ms polling lasts only for this
                        // random window.
                        await Task.Delay(new Random().Next(0, 60000));

                        _logger.LogInformation("Device validated. After delay");
                        GlobalData.EventTaskDelay = 30000;
                        GlobalData.EventTaskRunning = true;

                        GlobalData.DeploymentTaskDelay = 60000;
                        GlobalData.DeploymentTaskRunning = true;

                        GlobalData.ChangeHistoryControllerInstance = new ChangeHistoryController(_logger);

                        // The driver status update is awaited, so the Windows steps below start
                        // only after it finishes.
                        DeviceDriverUpdateController DriverController = new DeviceDriverUpdateController();
                        await DriverController.UpdateDriverStatus();
                       

                        if (GlobalData.CurrentOS == OSType.Windows)
                        {
                            // Turns on system protection for drive C: before the QR code and
                            // security information are sent.
                            RecoveryController.EnableSystemProtection("C:\\");

                            var qRCodeController = new QrCodeController(_logger);
                            await qRCodeController.CreateDeviceQR();

                            await WindowsSecurityController.UpdateDeviceSecurityInfo();

                            #region DeploymentMonitoring

                            // The deployment mappings are loaded before their task is enabled, so
                            // the first run of that task already has them; it then polls every
                            // 60000 ms.
                            GlobalData.MonitoredDeployments = await GlobalData.Connection.GetMonitoredDeploymentMappings();
                            GlobalData.DeploymentMonitoringTaskDelay = 60000;
                            GlobalData.DeploymentMonitoringTaskRunning = true;

                            #endregion

                            #region User Sessions Settings

                            // Init runs before the two helper processes are started with their
                            // command-line switches.
                            GlobalData.UserSessionController = new UserSessionDataController(_logger);
                            GlobalData.UserSessionController.Init();
                            GlobalData.UserSessionController.StartUserSessionProccess("-GetDisplayData");
                            GlobalData.UserSessionController.StartUserSessionProccess("-GetTouchData");
                            
                            #region Process Watcher Settins
                            // Init is awaited before the Windows device tasks are started.
                            GlobalData.CurrentProcessWatcherController = new ProcessWatcherController(_logger);
                            await GlobalData.CurrentProcessWatcherController.Init();
                           
                            #endregion

                            #endregion

                            /// This Part is for windows only
                            if (_deviceInfo is DeviceInfo_Windows)
                            {
                                // Started without awaiting, so startup goes on while the event log
                                // watcher, device info update and feature scans run.
                                // RunWindowsDeviceTasks catches and logs its own exceptions, so
                                // the discarded task carries none.
                                var dev_win = (DeviceInfo_Windows)_deviceInfo;
                                _ = RunWindowsDeviceTasks(dev_win);
                            }

                            #region USB Settings
                            // The USB watch settings are assigned to GlobalData before
                            // UsbDevicesController.Init is called.
                            GlobalData.ActualUsbSettings = await GlobalData.Connection.GetUsbWatchSettings();
                            UsbDevicesController.Init();
                            #endregion

                            #region AutoService Settigs
                            GlobalData.servicesToWatch = await GlobalData.Connection.GetServiceToWatch();
                            #endregion

                            #region ChocoAutoUpdate Setting
                            // Auto-update runs only when settings came back and AutoUpdate is
                            // true. Upgrading all packages is awaited here, which holds up the
                            // rest of startup until it finishes, and then LastChocoAutoUpdate is
                            // stamped.
                            GlobalData.ChocoAutoUpdateSettings = await GlobalData.Connection.GetChocoDeviceAutoUpdateInfo();
                            if (GlobalData.ChocoAutoUpdateSettings != null && GlobalData.ChocoAutoUpdateSettings.AutoUpdate)
                            {
                                var choco = new ChocoManagementController();
                                await choco.UpgradeAllAsync();
                                GlobalData.LastChocoAutoUpdate = DateTime.Now;
                            }

                            #endregion

                            // Server limits replace the current ones only when the list is
                            // non-empty; otherwise the limits restored from the backup stay in
                            // place.
                            var warnimitData = await GlobalData.Connection.GetWarnLimitsForDevice();
                            if (warnimitData != null && warnimitData.Count > 0)
                            {
                                GlobalData.ActualWarnLimits = warnimitData;
                            }

                            // Makes the tray icon of the client app visible through the registry
                            // as the last Windows-only step.
                            RegistryPolicies.SetTrayIconForAppVisibleRegistry(true, "welreTix.client");
                        }
                        else if (GlobalData.CurrentOS == OSType.Linux)
                        {

                        }

                        // Starts with the file watches of this device, then appends those of every
                        // basic device in BasicDevicesToSearch that returns at least one entry.
                        GlobalData.ActualFileWatchData = await GlobalData.Connection.GetFileWatchData(GlobalData.DeviceId);
                        if (GlobalData.BasicDevicesToSearch != null)
                        {
                            foreach (DeviceToPing device in GlobalData.BasicDevicesToSearch)
                            {
                                var filewatch = await GlobalData.Connection.GetFileWatchData(device.DeviceId);                                
                                if (filewatch != null && filewatch.Count() > 0) { GlobalData.ActualFileWatchData.AddRange(filewatch); }
                            }
                        }

                        else
                        {
                            _logger.LogInformation("BasicDevicesToSearch == NULL");
                        }
                        // Logs each watch entry so the combined list can be checked before the
                        // watcher starts.
                        if (GlobalData.ActualFileWatchData != null)
                        {
                            foreach (FileWatchDto watcher in GlobalData.ActualFileWatchData)
                                _logger.LogInformation($"FilewatchDto:{watcher.DeviceId} {watcher.FileFolderPath}");
                        }

                        // Started only after ActualFileWatchData holds the entries of this device
                        // and of all basic devices.
                        FileWatcherController.InitFileWatcher();

                        #region PowerWatch Data
                        GlobalData.PowerStateWatcher = await GlobalData.Connection.GetPowerStateWatcher();

                        #endregion

                        ///TCP Server Listendenr

                        tcpMethods = new TcpMethods();
                        // Created and started late, after all settings are loaded; AssignTcpServer
                        // then listens on port 10001 in the background.
                        Worker = new BackgroundWorker();
                        Worker.DoWork += new DoWorkEventHandler(AssignTcpServer);
                        Worker.RunWorkerAsync();
                        ///Remote User verarbeiten.
                        await GlobalData.Connection.UpdateDeviceRemoteUser(string.Empty);

                        // The Ctrl+Alt+Del policy is written only on Windows. A false result from
                        // AllowCtrlAltDel is not checked.
                        if (GlobalData.CurrentOS == OSType.Windows)
                        {
                            AllowCtrlAltDel();
                        }

                        // CheckOsVersion logs its own exceptions, so a failed OS version update
                        // does not stop the rest of the startup.
                        await CheckOsVersion();

                        /////Initialisiert die WarnlimitWerte 
                        _deviceInfo.GetAvailableWarnlimits();

                        ///// initialisiert die Service Infos
                        _deviceInfo.InitializeReportService(); ////< Diese Methode ist nur für den Reportservice.

                        // InitSpdEventwatcher is called with false right after the controller is
                        // stored in GlobalData.
                        GlobalData.CurrentSpdController = new SpdController(_logger);
                        GlobalData.CurrentSpdController.InitSpdEventwatcher(false);

                        if (GlobalData.CurrentOS == OSType.Windows)
                        {
                            await AMTController.CheckForAMT(false);
                        }


                        // A RustDesk download failure is only logged, so the tick, website and
                        // interval tasks below are still enabled.
                        try
                        {
                            await _rustDeskController.VerifyAndDownloadRuskDesk();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("_rustDeskController.VerifyAndDownloadRuskDesk() Error | " + ex.Message);
                        }


                        _logger.LogInformation("Device validated.");
                        // Only at this point does the tick task move from the 10000 ms set at
                        // first start to 1000 ms. The website and interval tasks are switched on
                        // last.
                        GlobalData.TickTaskDelay = 1000;
                        GlobalData.TickTaskRunning = true;

                        GlobalData.WebsiteTaskRunning = true;

                        GlobalData.IntervalTaskRunning = true;
                    }
                    else
                    {
                        // A failed validation waits 10 minutes (600000 ms) before returning, which
                        // spaces out the retries of whoever calls TriggerTimer(false).
                        await Task.Delay((int)TimeSpan.FromMinutes(10).TotalMilliseconds);
                    }
                }
            }
        }

        /// <summary>
        /// Diese Methode ruft spezielle Settings ab, die nur auf Windows Geräten geladen
        /// werden müssen. Sollten Aktualiesierungen anfallen, die auf Linux oder Windows
        /// zutreffen, sind diese gleich nach dem GetMonitoringSettings aufzurufen.
        /// </summary>
        /// <param name="deviceInfo_Windows">Windwos Device. richtiges Casting verwendne!</param>
        private async Task RunWindowsDeviceTasks(DeviceInfo_Windows deviceInfo_Windows)
        {
            // The event log watcher and device info update start first without awaiting. The two
            // feature scans run on the thread pool in parallel, and each catches its own errors,
            // so the second WhenAll does not throw for them. If the first WhenAll throws, the
            // outer catch logs it and the feature scans keep running unobserved.
            try
            {
                var startEventlogWatcherTask = deviceInfo_Windows.EventController.StartEventlogWatcher();
                var updateDeviceInfoTask = deviceInfo_Windows.UpdateController.UpdateDeviceInfoInDatabase();

                // Unabhängige async-Tasks für OptionalFeatures und alle verfügbaren Features
                var setOptionalFeaturesTask = Task.Run(async () =>
                {
                    try
                    {
                        await deviceInfo_Windows.WindowsOptionalFeaturesController.SetOptionalFeaturesInDataBase();
                        _logger.LogInformation("SetOptionalFeaturesInDataBase");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"SetOptionalFeaturesInDataBase failed: {ex}");
                    }
                });

                var setAllFeaturesTask = Task.Run(async () =>
                {
                    try
                    {
                        await deviceInfo_Windows.WindowsAppsOptionalFeaturesController.SetAllAvailableFeaturesInDatabase();
                        _logger.LogInformation("SetAllAvailableFeaturesInDatabase");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"SetAllAvailableFeaturesInDatabase failed: {ex}");
                    }
                });

                // The logs below are written only after both tasks have finished; the feature
                // scans may still be running at that point.
                await Task.WhenAll(startEventlogWatcherTask, updateDeviceInfoTask);
                _logger.LogInformation("StartEventlogWatcher");
                _logger.LogInformation("UpdateDeviceInfoInDatabase");

                // Die async-Tasks können unabhängig und parallel zu den WMI-Operations laufen
                await Task.WhenAll(setOptionalFeaturesTask, setAllFeaturesTask);
                _logger.LogInformation("After Opt & Avail Features");
            }
            catch (Exception e)
            {
                _logger.LogError($"RunWindowsDeviceTasks failed: {e}");
            }
        }

        /// <summary>
        /// Reads the backup from ServiceFolder, the same folder InsertNewBackup writes to.
        /// </summary>
        private string GetBackup()
        {
            return _fileClient.GetFile(GlobalData.ServiceFolder, "oldservice.txt");
        }

        /// <summary>
        /// Sets the defaults used when no backup exists. Tick, Date and ActualWarnLimits are not
        /// touched, so they keep whatever GlobalData already holds.
        /// </summary>
        private void CreateSampleDisign()
        {
           
            GlobalData.Names = new List<UserNameDto>();
            GlobalData.OldReport = new Dictionary<ReportsType, ReportDto>();
            GlobalData.NotSendedReports = new List<ReportDto>();
            GlobalData.OldTickets = new List<TicketDto>();
            GlobalData.MonitoringSettings = new MonitoringClass
            {
                DayWatch = 1,
                AdapterMonitoring = 900,
                DetailedHardwareReport = 0,
                GatewayPing = 900,
                HardwareReport = 900,
                HeartBeat = 900,
                ProcessReport = 21600,
                ServiceReport = 21600,
                SoftwareReport = 21600,
                UsageReport = 900,
                WarnlimitMonitoring = 1,
                WebsiteAvailabilityReport = 3600,
                AdReport = 21600,
                EvoltBackupReport = 21600,
            };
        }

        /// <summary>
        /// Returns false when there is no connection or the watcher response is empty. Only a
        /// non-empty response replaces MonitoringSettings.
        /// </summary>
        private async Task<bool> GetService()
        {

            if (GlobalData.Connection == null)
            {
                return false;
            }
            var requ = await GlobalData.Connection.GetWatcher();
            if (string.IsNullOrEmpty(requ))
            {
                return false;
            }
            else
            {
                GlobalData.MonitoringSettings = JsonConvert.DeserializeObject<MonitoringClass>(requ);
                return true;
            }
        }

        /// <summary>
        /// Each field is taken from the backup only when it is non-null, so missing parts keep the
        /// values already in GlobalData. Both branches of the date check leave GlobalData.Date
        /// equal to service.Date.
        /// </summary>
        private void InsertNewDesign(OldService service)
        {
            if (service.Monitoring != null)
            {
                GlobalData.MonitoringSettings = service.Monitoring;
            }

            if (service.LastReports != null)
            {
                GlobalData.OldReport = service.LastReports;
            }

            if (service.NotSendedTickets != null)
            {
                GlobalData.OldTickets = service.NotSendedTickets;
            }

            if (service.NotSendetReports != null)
            {
                GlobalData.NotSendedReports = service.NotSendetReports;
            }

            if (service.WarnLimits != null)
                GlobalData.ActualWarnLimits = service.WarnLimits;

            if (service.Date != new DateTimeOffset())
                GlobalData.Date = service.Date;
            else
                GlobalData.Date = new DateTimeOffset();

            // Example: a backup written by InsertNewBackup has no LastTick, so the current Tick is
            // kept; a saved LastTick of 120 restores Tick to 120.
            if (service.LastTick > 0)
                GlobalData.Tick = service.LastTick;

        }

        /// <summary>
        /// The assignment code is written to the registry whenever CheckDevice returns a dto, even
        /// one whose DeviceId is empty, and "000000000000" is used when the server sent none. It
        /// returns true only for a dto with a non-empty DeviceId.
        /// </summary>
        public async Task<bool> ValidateDevice()
        {
            DeviceDto? dto = await CheckDevice();

            if (dto == null)
            {
                return false;
            }
            if (dto.UniqueDeviceAssignmentCode != null)
            {
                _deviceInfo.WriteAssignemtCodeToRegistry(dto.UniqueDeviceAssignmentCode);
            }
            else
            {
                _deviceInfo.WriteAssignemtCodeToRegistry("000000000000");
            }

            if (dto.DeviceId == Guid.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the assignment in this order: the deployment JSON file, then the registry of the
        /// current user and the local machine (with a 32-bit fallback), then the server by serial
        /// number. It then either sends a recognition request with cleared IDs or a full
        /// registration with the real IDs. Any exit, including an exception, clears _deviceLock in
        /// finally.
        /// </summary>
        public async Task<DeviceDto?> CheckDevice(bool isOffline = false)
        {
            // A call made while an earlier check is still pending gets null, not a second
            // registration.
            if (_deviceLock)
            {
                return null;
            }


            // Set before the try, so the finally below clears it on every return and on any
            // exception thrown from the steps.
            _deviceLock = true;
            try
            {

            NewDeviceDto? askDto = _deviceInfo.GetDeviceInfo();

            // Without local device data this returns an empty DeviceDto, not null.
            if (askDto == null)
            {
                _deviceLock = false;
                return new DeviceDto();
            }

            _logger.LogInformation("DeviceInfo:" + JsonConvert.SerializeObject(askDto));


            var newAssignment = false;
            Reseller? localMachineReseller = null;

            // The deployment file beats every registry source. Missing fields fall back to
            // Guid.Empty, and MandantId to the value ending in 1. A field that is present but not
            // a valid GUID makes new Guid throw FormatException, which leaves the method.
            var filepath = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "SC_Assignments_NoReg.json");
            _logger.LogInformation(filepath);
            if (File.Exists(filepath))
            {
                _logger.LogInformation("json Exists");
                var customerInfo = JsonConvert.DeserializeObject<CustomerInfo>(GlobalData.ReadTextFile(filepath));
                var device = new Reseller()
                {
                    CustomerId = new Guid(customerInfo?.Customer ?? Guid.Empty.ToString()),
                    ResellerId = new Guid(customerInfo?.Retailer ?? Guid.Empty.ToString()),
                    MandantId = new Guid(customerInfo?.Mandant ?? "00000000-0000-0000-0000-000000000001"),
                    GroupId = new Guid(customerInfo?.Group ?? Guid.Empty.ToString()),
                    OrderId = new Guid(customerInfo?.Order ?? Guid.Empty.ToString()),
                    AssignmentId = customerInfo?.Assignment ?? string.Empty,
                    DeviceType = customerInfo?.DeviceType,
                    AutoLicense = customerInfo?.AutoLicense,
                    AutoAutomateIt = customerInfo?.AutoAutomateIt,
                    ModeType = customerInfo?.ModeType,
                    PManagement = customerInfo?.PManagement,
                };

                // The file is deleted after its IDs are copied to the local machine, so it is used
                // once. newAssignment then asks for a full registration when the assignment is
                // valid.
                _deviceInfo.WriteIdsToLocalMachine(device);
                localMachineReseller = device;
                newAssignment = true;
                File.Delete(filepath);
                _logger.LogInformation("Guids from FILE!");
            }
            else //load
            {
                var resellerFromServiceUser = _deviceInfo.GetResellerFromCurrentUser();
                if (GlobalData.CurrentOS != OSType.Linux)
                {
                    Reseller? resellerFromLocalMachine = _deviceInfo.GetResellerFromLocalMachine();

                    // && binds tighter than ||: the current-user data wins when it exists and
                    // either has a non-empty ResellerId or no local-machine record exists.
                    // Example: a user record with an empty ResellerId while a local-machine record
                    // exists falls to the else branch.
                    if (resellerFromServiceUser != null
                        && (resellerFromServiceUser.ResellerId != null && resellerFromServiceUser.ResellerId != Guid.Empty
                        || resellerFromLocalMachine is null))
                    {
                        _deviceInfo.WriteIdsToLocalMachine(resellerFromServiceUser);

                        localMachineReseller = resellerFromServiceUser;
                        newAssignment = true;
                    }
                    else
                    {
                        // Empty GUIDs are turned into null before the user data is copied, so only
                        // values that are really set are written to the local machine.
                        if (resellerFromServiceUser != null)
                        {
                            if (resellerFromServiceUser?.MandantId != null && resellerFromServiceUser.MandantId == Guid.Empty)
                            {
                                resellerFromServiceUser.MandantId = null;
                            }
                            if (resellerFromServiceUser?.ResellerId != null && resellerFromServiceUser.ResellerId == Guid.Empty)
                            {
                                resellerFromServiceUser.ResellerId = null;
                            }
                            if (resellerFromServiceUser?.CustomerId != null && resellerFromServiceUser.CustomerId == Guid.Empty)
                            {
                                resellerFromServiceUser.CustomerId = null;
                            }
                            if (resellerFromServiceUser?.GroupId != null && resellerFromServiceUser.GroupId == Guid.Empty)
                            {
                                resellerFromServiceUser.GroupId = null;
                            }
                            _deviceInfo.WriteIdsToLocalMachine(resellerFromServiceUser);
                        }

                        // Re-read after the write so that localMachineReseller reflects what is
                        // actually stored.
                        resellerFromLocalMachine = _deviceInfo.GetResellerFromLocalMachine();
                        if (resellerFromLocalMachine != null)
                        {
                            localMachineReseller = resellerFromLocalMachine;
                        }
                        else
                        {
                            // Only 64-bit systems try the 32-bit registry view. A record found
                            // there is copied into the local-machine location so the next read
                            // finds it directly.
                            if (System.Environment.Is64BitOperatingSystem)
                            {
                                var reseller = _deviceInfo.GetResellerFromLocalMachine32Bit();
                                if (reseller != null)
                                {
                                    localMachineReseller = reseller;
                                    _deviceInfo.WriteIdsToLocalMachine(reseller);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On Linux a missing user record becomes one with empty Reseller and Customer
                    // IDs and the default MandantId, and it is written back. newAssignment is true
                    // only when no DeviceId is stored yet.
                    if (resellerFromServiceUser == null)
                    {
                        resellerFromServiceUser = new Reseller()
                        {
                            CustomerId = new Guid("00000000-0000-0000-0000-000000000000"),
                            ResellerId = new Guid("00000000-0000-0000-0000-000000000000"),
                            MandantId = new Guid("00000000-0000-0000-0000-000000000001"),
                            GroupId = null
                        };

                        _deviceInfo.WriteIdsToLocalMachine(resellerFromServiceUser);
                    }
                    localMachineReseller = resellerFromServiceUser;
                    newAssignment = localMachineReseller.DeviceId == Guid.Empty;
                }
            }
            // Pending power settings are applied before the assignment is judged, whatever that
            // outcome is; a null reseller returns at once.
            ApplyPendingPowerManagement(localMachineReseller);

            // Only null is checked here, so a ResellerId of Guid.Empty still takes this branch,
            // and the flags computed below then treat the assignment as invalid.
            if (localMachineReseller != null && localMachineReseller.ResellerId != null)
            {
                GlobalData.ResellerId = localMachineReseller.ResellerId!.Value;
                GlobalData.CustomerId = localMachineReseller.CustomerId;
                GlobalData.GroupId = localMachineReseller.GroupId;
                GlobalData.MandantId = localMachineReseller.MandantId;
                GlobalData.OrderId = localMachineReseller.OrderId;
            }
            else //Hier wird geprüft ob man direkt in der Datenbank für den Device eine Zuordnung bereits vorliegen hat.
            {
                // Without a serial number the server cannot be asked, so the check ends with null.
                // A null assignment model from the server continues with no reseller.
                if (!string.IsNullOrEmpty(askDto.SerialNumber)) //Device hier machen
                {
                    AssigmentModel ass = await GlobalData.Connection.GetAssignmentModel(askDto.SerialNumber);

                    if (ass != null)
                    {
                        _logger.LogInformation($"Get AssignmentModel with SerialNumber: {askDto.SerialNumber}");
                        GlobalData.ResellerId = ass.ResellerId;
                        GlobalData.CustomerId = ass.CustomerId;
                        GlobalData.GroupId = ass.CustomerGroupId;
                        GlobalData.OrderId = ass.OrderPositionID;
                        // An unparsable MandantID string leaves GlobalData.MandantId unchanged.
                        Guid mandantID;
                        if (Guid.TryParse(ass.MandantID, out mandantID))
                        {
                            GlobalData.MandantId = mandantID;
                        }

                        _logger.LogInformation($"ResellerID: {ass.ResellerId}\nCustomerID: {ass.CustomerId}\nGroupID: {ass.CustomerGroupId}\nOrderID: {ass.OrderPositionID}\nMandantID: {ass.MandantID}");


                        // The server assignment is kept as a new assignment and written to the
                        // local machine; a null OrderId becomes Guid.Empty.
                        localMachineReseller = new Reseller()
                        {
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId,
                            GroupId = GlobalData.GroupId,
                            MandantId = GlobalData.MandantId,
                            OrderId = GlobalData.OrderId ?? Guid.Empty
                        };
                        newAssignment = true;
                        _logger.LogInformation(
                            $"ResellerID: {localMachineReseller.ResellerId}\nCustomerID: {localMachineReseller.CustomerId}\nGroupID: {localMachineReseller.GroupId}\nOrderID: {localMachineReseller.OrderId}\nMandantID: {localMachineReseller.MandantId}");
                        _deviceInfo.WriteIdsToLocalMachine(localMachineReseller);
                    }
                }
                else
                {
                    _deviceLock = false;
                    return null;
                }

            }

            // From here on an empty Reseller stands for no assignment, so the flags below can read
            // its properties without null checks.
            if (localMachineReseller == null)
            {
                localMachineReseller = new Reseller();
            }

            // Example: a stored DeviceId, valid Reseller and Mandant IDs and no new assignment
            // give requiresFullRegistration false, which means recognition. Valid IDs read from
            // the deployment file give true. Missing IDs always give false.
            var hasExistingRegistration = localMachineReseller.DeviceId != Guid.Empty;
            var hasValidAssignment = localMachineReseller.ResellerId is Guid resellerId
                && resellerId != Guid.Empty
                && localMachineReseller.MandantId is Guid mandantId
                && mandantId != Guid.Empty;
            var requiresFullRegistration = hasValidAssignment && (newAssignment || !hasExistingRegistration);

            _logger.LogInformation(
                "CheckDevice RegistrationState: DeviceId={DeviceId}, NewAssignment={NewAssignment}, HasValidAssignment={HasValidAssignment}, RequiresFullRegistration={RequiresFullRegistration}",
                localMachineReseller.DeviceId,
                newAssignment,
                hasValidAssignment,
                requiresFullRegistration);


            DeviceDto? backValue = null;

            // The recognition path sends cleared assignment IDs, so the server matches the device
            // by its data and returns the assignment it has stored.
            if (!requiresFullRegistration)
            {
                /// !!!!Workaround!!!!            
                askDto.ResellerId = Guid.Empty;                                    ///
                askDto.CustomerId = Guid.Empty;                                    /// Damit auch wirklich unser Server davon ausgeht, dass das Gerät noch nicht zugeordnet ist.
                askDto.MandantId = Guid.Empty.ToString("D");                       /// und auch hier natürlich der Assignment Code aktuell ist.
                // The temporary assignment code and the installed MSI mode are sent with both
                // kinds of request.
                askDto.TempAssignmentCode = localMachineReseller.AssignmentId;
                askDto.DeviceAgentMode = _deviceInfo.GetCurrentInstalledMsiMode();
                // A locally stored device type is sent as an explicit choice; without one the type
                // is sent as Unassigned.
                if (localMachineReseller.DeviceType != null)
                {
                    askDto.HardwareType = (DeviceType)localMachineReseller.DeviceType.Value;
                    askDto.ExplicitDeviceTypeAssignment = true;
                }
                else
                {
                    askDto.HardwareType = DeviceType.Unassigned;
                }

                _logger.LogInformation(
                    "CheckDevice: Attempting device recognition without assignment. SerialNumber={SerialNumber}, HasRegisteredDeviceId={HasRegisteredDeviceId}",
                    askDto.SerialNumber,
                    hasExistingRegistration);

                /// Hier die erste Device Anmeldung
                var deviceDto = await GlobalData.Connection.AddDevice(askDto);
                backValue = deviceDto;

                // The assignment ID is removed from the registry only when it existed and the
                // server returned a CustomerId.
                if (!string.IsNullOrEmpty(localMachineReseller?.AssignmentId))
                {
                    if (backValue?.CustomerId != null)
                        _deviceInfo.DeleteAssignmentIdFromRegistry();
                }

                if (backValue != null)
                {
                    // In recognition the server's IDs replace the GlobalData values; MandantId is
                    // replaced only when it parses as a GUID.
                    GlobalData.DeviceId = backValue.DeviceId;
                    /// Sobald der Unassigned Host im Plugin zugeordnet wird, wird der Unassigned Host an den neuen Server 
                    /// verschoben und eine IP zugeordnet. Nun kann die DeviceId die zugeordnet wird nicht mehr die alte sein, 
                    /// da zu dem Zeitpunkt der MAC Key nicht mehr zutreffend und eine neue Device ID erstellt wird.
                    ///
                    /// Quick&Dirty: Wenn ein Unassigned Host nun die DeviceId zurück gibt, kann nur folgendes Szenario vorliegen.
                    /// Sollte einer dieser Parameter anders sein, hat man entweder eine falsche DeviceID, oder einen ganz neuen Device. !!!!!!!
                    /// DON'T REFARRACTE THIS PART UNTIL WE HAVE A BETTER IDEA OF UNASSIGNED CLIENT, BECAUSE THE PROCESS OF SORTING IS HARD!!!!!!!!!
                    GlobalData.ResellerId = backValue.ResellerId;
                    GlobalData.CustomerId = backValue.CustomerId;
                    GlobalData.GroupId = backValue.CustomerGroupId;
                    Guid parsedMandantId;
                    if (Guid.TryParse(backValue.MandantId, out parsedMandantId))
                    {
                        GlobalData.MandantId = parsedMandantId;
                    }
                    // Reset before the server flag is read, so a missing IsGateway clears any
                    // earlier gateway state.
                    GlobalData.IsGatewayDevice = false;
                    GlobalData.IsBaremetalRollout = backValue.IsBaremetalDevice;
                    _logger.LogInformation($"AutoLicense: " + localMachineReseller.AutoLicense.ToString());
                    // The AutoLicense registry flag is removed only after the server confirms with
                    // true, so a failed attempt is retried on the next check.
                    if (localMachineReseller.AutoLicense != null && localMachineReseller.AutoLicense == true)
                    {
                        var licenseResult = await GlobalData.Connection.CheckOrSetDeviceLicense();
                        if (licenseResult == true)
                        {
                            _deviceInfo.DeleteAutoLicenseFromRegistry();
                        }
                    }

                    _logger.LogInformation($"AutoAutomateIt: " + localMachineReseller.AutoAutomateIt.ToString());

                    if (localMachineReseller.AutoAutomateIt != null && localMachineReseller.AutoAutomateIt == true)
                    {
                        // Same pattern for AutoAutomateIt: the flag is deleted only after the
                        // server reports success.
                        var AutomateItResult = await GlobalData.Connection.ApplyAllSettingsForCurrentDevice();
                        if (AutomateItResult == true)
                        {
                            _deviceInfo.DeleteAutoAutomateItFromRegistry();
                        }
                    }                  

                    if (backValue.IsEmergencyDevice != null)
                    {
                        GlobalData.IsEmergencyDevice = backValue.IsEmergencyDevice.Value;
                    }

                    if (backValue.IsTimetrackingDevice != null)
                    {
                        GlobalData.IsTimetrackingDevice = backValue.IsTimetrackingDevice.Value;
                    }

                    if (backValue.IsGateway != null)
                    {
                        GlobalData.IsGatewayDevice = backValue.IsGateway.Value;
                        _logger.LogInformation($"IsGateWay: " + GlobalData.IsGatewayDevice.ToString());
                        if (GlobalData.IsGatewayDevice)
                        {
                            HardwareLibrary.Utils.SetGatewayModel(new GatewayModel() { IsGateway = true, AlternateIPList = new() });
                        }

                    }
                    // The full server answer is stored before ChangeLimits and UpdateDevice read
                    // from it.
                    GlobalData.CurrentDeviceData = backValue;

                    /// Hier kommt der SchwellwertCheck bei einem bestehenden Gerät
                    //Triggers WarnLimitCheck in ChangeLimits.
                    ChangeLimits(backValue);

                    /// Vervollständigen der Devicedatenbank
                    UpdateDevice(backValue, true);

                    // Writes the DeviceId and every ID that differs from the local record to the
                    // registry.
                    ChangeRegistry(backValue, localMachineReseller);
                    _logger.LogInformation("Existing Device with Id: " + backValue.DeviceId.ToString());
                }
            }
            else
            {
                backValue = null;
                if (!hasValidAssignment)
                {
                    _logger.LogError("CheckDevice: Full registration requested, but ResellerId or MandantId is missing.");
                    _deviceLock = false;
                    return null;
                }

                // ResellerId and MandantId are non-null here because requiresFullRegistration
                // implies hasValidAssignment.
                askDto.ResellerId = localMachineReseller.ResellerId.Value;
                // An empty CustomerId is sent as null so the server does not tie the device to a
                // non-existent customer.
                askDto.CustomerId = localMachineReseller.CustomerId == Guid.Empty || localMachineReseller.CustomerId == null ? null : localMachineReseller.CustomerId;
                askDto.MandantId = localMachineReseller.MandantId.Value.ToString();
                askDto.TempAssignmentCode = localMachineReseller.AssignmentId;
                askDto.DeviceAgentMode = _deviceInfo.GetCurrentInstalledMsiMode();
                if (localMachineReseller.DeviceType != null)
                {
                    askDto.HardwareType = (DeviceType)localMachineReseller.DeviceType.Value;
                    askDto.ExplicitDeviceTypeAssignment = true;
                }
                else
                {
                    askDto.HardwareType = DeviceType.Unassigned;
                }

                // Same for the group: an empty or missing GroupId is sent as null.
                if (localMachineReseller.GroupId == Guid.Empty || localMachineReseller.GroupId == null)
                {
                    askDto.CustomerGroupId = null;
                }
                else
                {
                    askDto.CustomerGroupId = localMachineReseller.GroupId;
                }

                /// Hier die erste Device Anmeldung
                var deviceDto = await GlobalData.Connection.AddDevice(askDto);

                backValue = deviceDto;

                if (localMachineReseller.AssignmentId != string.Empty)
                {
                    _deviceInfo.DeleteAssignmentIdFromRegistry();
                }

                if (backValue != null)
                {
                    // The registration must return a DeviceId and exactly the requested IDs.
                    // MandantId is compared as a string, so a value in another GUID format or
                    // letter case also counts as a mismatch, and the DeviceId is then not stored.
                    if (backValue.DeviceId == Guid.Empty || backValue.ResellerId != askDto.ResellerId ||
                        backValue.CustomerId != askDto.CustomerId || backValue.MandantId != askDto.MandantId)
                    {
                        _logger.LogError("CheckDevice: Registration returned unexpected assignment. DeviceId={DeviceId}, ResellerId={ResellerId}, CustomerId={CustomerId}, MandantId={MandantId}",
                            backValue.DeviceId,
                            backValue.ResellerId,
                            backValue.CustomerId,
                            backValue.MandantId);
                        _deviceLock = false;
                        return null;
                    }

                    GlobalData.DeviceId = backValue.DeviceId;
                    // Reset before the server flag is read, as in the recognition branch.
                    GlobalData.IsGatewayDevice = false;
                    if (backValue.IsGateway != null)
                    {
                        GlobalData.IsGatewayDevice = backValue.IsGateway.Value;
                        _logger.LogInformation($"IsGateWay: " + GlobalData.IsGatewayDevice.ToString());
                        if (GlobalData.IsGatewayDevice)
                        {
                            HardwareLibrary.Utils.SetGatewayModel(new GatewayModel() { IsGateway = true, AlternateIPList = new() });
                        }
                    }
                    _logger.LogInformation("New Device added with Id: " + backValue.DeviceId.ToString());
                    GlobalData.CurrentDeviceData = backValue;
                    GlobalData.IsBaremetalRollout = backValue.IsBaremetalDevice;
                    if (backValue.IsTimetrackingDevice != null)
                    {
                        GlobalData.IsTimetrackingDevice = backValue.IsTimetrackingDevice.Value;
                    }



                    _logger.LogInformation($"AutoLicense: " + localMachineReseller.AutoLicense.ToString());
                    if (localMachineReseller.AutoLicense != null && localMachineReseller.AutoLicense == true)
                    {
                        var licenseResult = await GlobalData.Connection.CheckOrSetDeviceLicense();
                        if (licenseResult == true)
                        {
                            _deviceInfo.DeleteAutoLicenseFromRegistry();
                        }
                    }

                    _logger.LogInformation($"AutoAutomateIt: " + localMachineReseller.AutoAutomateIt.ToString());

                    if (localMachineReseller.AutoAutomateIt != null && localMachineReseller.AutoAutomateIt == true)
                    {
                        var AutomateItResult = await GlobalData.Connection.ApplyAllSettingsForCurrentDevice();
                        if (AutomateItResult == true)
                        {
                            _deviceInfo.DeleteAutoAutomateItFromRegistry();
                        }
                    }

                    // Unlike recognition, the full registration does not call ChangeLimits or
                    // UpdateDevice before the IDs are written to the registry.
                    ChangeRegistry(backValue, localMachineReseller);
                }
                else
                {
                    // Clearing DeviceId keeps TriggerTimer(false) on the validation path at its
                    // next call.
                    _logger.LogError($"backvalue is NULL.");
                    GlobalData.DeviceId = Guid.Empty;
                }
            }
            _deviceLock = false;
            return backValue;
            }
            finally
            {
                _deviceLock = false;
            }
        }


        /// <summary>
        /// Runs only when PManagement is true. Each of the three steps has its own try, so one
        /// failure does not skip the others. The registry flag is cleared only when hibernate,
        /// standby and fast startup all report disabled, so a partial result is retried on the next
        /// CheckDevice.
        /// </summary>
        private void ApplyPendingPowerManagement(Reseller? reseller)
        {
            if (!(reseller?.PManagement ?? false))
            {
                return;
            }

            _logger.LogInformation("PowerManagement flag detected. Disabling hibernate and fast startup.");

            bool hibernateDisabled = false;
            bool fastBootDisabled = false;
            bool standbyDisabled = false;

            try
            {
                var powerController = new PowerManagementController(_logger);
                hibernateDisabled = powerController.SetHibernateMode(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PowerManagement: Failed to disable hibernate.");
            }

            try
            {
                var powerController = new PowerManagementController(_logger);
                standbyDisabled = powerController.SetStandbyMode(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PowerManagement: Failed to disable StandbyeMode.");
            }

            try
            {
                RegistryPolicies.SetFastBoot(false);
                // Success of this step is judged by reading the fast-boot state back after the
                // write, not by the write call itself.
                fastBootDisabled = RegistryPolicies.CheckFastBoot(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PowerManagement: Failed to disable fast startup.");
            }

            // reseller is non-null here, because a null reseller already returned at the
            // PManagement check above.
            if (hibernateDisabled && fastBootDisabled && standbyDisabled)
            {
                _deviceInfo.DeletePManagementFromRegistry();
                reseller!.PManagement = false;
                _logger.LogInformation("PowerManagement: Hibernate and fast startup disabled successfully.");
                return;
            }

            _logger.LogWarning(
                "PowerManagement: Configuration incomplete. HibernateDisabled={HibernateDisabled}, FastBootDisabled={FastBootDisabled}. Registry flag will be retained for retry.",
                hibernateDisabled,
                fastBootDisabled);
        }

        /// <summary>
        /// The update is built synchronously but sent on a separate task. StartNew with an async
        /// lambda yields a nested task that is not awaited, so CheckDevice goes on at once and a
        /// failed send is not observed here.
        /// </summary>
        private void UpdateDevice(DeviceDto dto, bool first)
        {
            var updateDevice = _deviceInfo.UpdateInfo(dto, first);
            if (updateDevice != null)
            {
                Task.Factory.StartNew(async () =>
                {
                    bool isTrue = await GlobalData.Connection.UpdateDevice(updateDevice);
                    return isTrue;
                });
            }
        }

        /// <summary>
        /// A null BasicDevices list becomes an empty one. Services and websites are replaced only
        /// when at least one entry is watched or active. Example: all services with WatchStatus
        /// false leave GlobalData.Service unchanged.
        /// </summary>
        private void ChangeLimits(DeviceDto dto)
        {

            if (dto.Adapters != null)
            {
                Utils.ChangeAdapters(dto.Adapters);
            }

            if (dto.BasicDevices != null)
            {
                GlobalData.BasicDevices = dto.BasicDevices;
            }
            else
            {
                GlobalData.BasicDevices = new List<BasicDeviceDto>();
            }
            
            if (dto.MonitoringSettings != null)
            {
                if (dto.MonitoringSettings.MonitoringJson != null)
                {
                    Utils.ChangeMonitoringSetting(dto.MonitoringSettings.MonitoringJson);
                }

            }
            
            if (dto.Service != null)
            {
                if (dto.Service.Count(x => x.WatchStatus) > 0)
                {
                    GlobalData.Service = dto.Service.Where(x => x.WatchStatus).ToList();
                }
            }


            if (dto.WebSites != null)
            {
                if (dto.WebSites.Count(x => x.IsActiv) > 0)
                {
                    GlobalData.WebSites = dto.WebSites.Where(x => x.IsActiv).ToList();
                }
            }

          
        }

        /// <summary>
        /// The DeviceId is always written. With a local record, only values that differ are
        /// written, and a server null for the customer or group deletes that entry. Without a
        /// record, every non-empty server value is written, including LicenseId. Deletions run
        /// before writes.
        /// </summary>
        private void ChangeRegistry(DeviceDto dto, Reseller? reseller)
        {
            var addedParameters = new Dictionary<DeviceResellerBackupEnum, Guid>();
            var deleteParameters = new List<DeviceResellerBackupEnum>();

            GlobalData.DeviceId = dto.DeviceId;
            addedParameters.Add(DeviceResellerBackupEnum.DeviceId, dto.DeviceId);
            if (reseller != null)
            {
                if (dto.ResellerId != reseller.ResellerId)
                {
                    addedParameters.Add(DeviceResellerBackupEnum.ResellerId, dto.ResellerId);
                }

                // When reseller.MandantId is null its ToString gives an empty string, so any
                // server value is written. Guid.Parse throws here if the server string is not a
                // GUID, while the other branch uses TryParse.
                if (dto.MandantId != null && dto.MandantId != reseller.MandantId.ToString())
                {
                    addedParameters.Add(DeviceResellerBackupEnum.MandantId, Guid.Parse(dto.MandantId));
                }

                if (dto.CustomerId != reseller.CustomerId)
                {
                    if (dto.CustomerId == null)
                    {
                        deleteParameters.Add(DeviceResellerBackupEnum.CustomerId);
                    }
                    else
                    {
                        addedParameters.Add(DeviceResellerBackupEnum.CustomerId, dto.CustomerId.Value);
                    }
                }

                if (dto.CustomerGroupId != reseller.GroupId)
                {
                    if (dto.CustomerGroupId != null)
                    {
                        addedParameters.Add(DeviceResellerBackupEnum.CustomerGroupId, dto.CustomerGroupId.Value);
                    }
                    else
                    {
                        deleteParameters.Add(DeviceResellerBackupEnum.CustomerGroupId);
                    }
                }

            }
            else
            {
                // Without a local record, empty or unparsable server IDs are skipped instead of
                // being written as empty values.
                if (dto.ResellerId != Guid.Empty) addedParameters.Add(DeviceResellerBackupEnum.ResellerId, dto.ResellerId);


                if (!String.IsNullOrEmpty(dto.MandantId) && dto.MandantId != Guid.Empty.ToString())
                {
                    Guid result = Guid.Empty;
                    bool isConverted = Guid.TryParse(dto.MandantId, out result);
                    if (isConverted)
                    {
                        addedParameters.Add(DeviceResellerBackupEnum.MandantId, result);
                    }
                }

                if (dto.CustomerId != null)
                {
                    addedParameters.Add(DeviceResellerBackupEnum.CustomerId, dto.CustomerId.Value);
                }

                if (dto.CustomerGroupId != null)
                {
                    addedParameters.Add(DeviceResellerBackupEnum.CustomerGroupId, dto.CustomerGroupId.Value);
                }

                if (dto.LicenseId != null)
                {
                    addedParameters.Add(DeviceResellerBackupEnum.LicenseId, dto.LicenseId.Value);
                }
            }

            if (deleteParameters.Count > 0)
            {
                _deviceInfo.RemoveFromRegistry(deleteParameters);
            }

            if (addedParameters.Count > 0)
            {
                _deviceInfo.WriteNewIdToRegistry(addedParameters);
            }
        }

        /// <summary>
        /// Returns false when the policy key cannot be opened (for example without write rights),
        /// when it does not exist, or when writing the value fails; only a successful write returns
        /// true.
        /// </summary>
        public bool AllowCtrlAltDel()
        {
            RegistryKey? key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", true);
            }
            catch (Exception)
            {
                return false;
            }

            if (key != null)
            {
                try
                {
                    key.SetValue("SoftwareSASGeneration", "3", RegistryValueKind.DWord);
                    key.Close();
                    return true;
                }
                catch (Exception e)
                {
                    _logger.LogError($"AllowCtrlAltDel: " + e);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs only when the server confirms the update; exceptions are logged and swallowed so
        /// the startup sequence continues.
        /// </summary>
        public async Task CheckOsVersion()
        {
            try
            {
                var osVersion = _deviceInfo.GetOsVersion();
                var os = _deviceInfo.GetOs();
                if (await GlobalData.Connection.UpdateDeviceOsVersion(osVersion, os))
                {
                    _logger.LogInformation("Updated OsVersion: " + osVersion);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("CheckOsVersion: " + e);
            }
        }

        /// <summary>
        /// new Guid throws when MandantId is null or not in GUID format, after the other three IDs
        /// have already been assigned.
        /// </summary>
        private void SetReseller(DeviceDto dto)
        {
            GlobalData.ResellerId = dto.ResellerId;
            GlobalData.CustomerId = dto.CustomerId;
            GlobalData.GroupId = dto.CustomerGroupId;
            GlobalData.MandantId = new Guid(dto.MandantId!);
        }

        #endregion
    }
}
