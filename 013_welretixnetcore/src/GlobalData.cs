/*
 * Holds the agent's process-wide state as static members: file paths, REST clients, hub
 * connectors, monitoring intervals and their random jitter, cached device data and task flags that
 * other parts of the agent read and write directly. The static constructor runs once before first
 * use. It starts a one-minute send timer, fills the platform-dependent values, sets default
 * monitoring intervals, draws the jitter and builds the connection workflow, in that order because
 * the jitter and the workflow read what came before them. Reports and tickets wait in two lists
 * guarded by one lock, and the timer, SendQueuedReportsAsync and AddTicket all send through a
 * one-slot semaphore, so only one send runs at a time and entries leave a list only after the
 * backend accepted them. A few helpers read WMI properties and text files and list command-line
 * patterns that carry credentials.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Timer = System.Threading.Timer;

namespace welreTix.netcore
{
    /// <summary>
    /// Every member is static, so all threads of the process share one copy. Only the report and
    /// ticket queues below take a lock; every other member is read and written without one.
    /// </summary>
    public class GlobalData
    {
        public static BasicDeviceWatcher BasicDeviceWatcher;
        /// <summary>
        /// Starts as null and stays null until some caller assigns a deployment.
        /// </summary>
        public static welreTix.netcore.Controller.AMTDeployment CurrentDeployments { get; set; } = null;
        /// <summary>
        /// Created during type initialization and exposed without a setter, so every caller works
        /// on this one queue instance for the life of the process.
        /// </summary>
        internal static Instance.Hubs.DataConnectors.TaskEventQueue Taskqueue { get; } = new Instance.Hubs.DataConnectors.TaskEventQueue();

        /// <summary>
        /// Built by the Windows branch of the static constructor; elsewhere on first use, from
        /// PATH_AGENT_DEPLOYMENTS as the agent has set it by then.
        /// </summary>
        internal static Instance.Hubs.DataConnectors.DeploymentQueue DeploymentQueue
        {
            // The null-coalescing assignment builds and keeps a queue only when none is stored.
            // Assigning null through the setter therefore makes the next read build a fresh queue
            // from whatever PATH_AGENT_DEPLOYMENTS holds at that moment.
            get => _deploymentQueue ??= new Instance.Hubs.DataConnectors.DeploymentQueue(PATH_AGENT_DEPLOYMENTS);
            set => _deploymentQueue = value;
        }
        private static Instance.Hubs.DataConnectors.DeploymentQueue _deploymentQueue;

        /// <summary>
        /// Created as the last step of the static constructor, from the ReceiverFlag value as it
        /// stands then. That value is HubInitState.WithRest unless something changed it during
        /// construction.
        /// </summary>
        internal static Instance.Hubs.ConnectionIncidentWorkflow CheckConnection;

        /// <summary>
        /// The jitter values below are random offsets. InitializeMonitoringJitter draws the ones it
        /// covers, and each keeps its previous value (0 at start) when its interval is null or not
        /// positive.
        /// </summary>
        public static int UpdateDeviceJitter { get; set; }
        public static int HeartbeatJitter { get; set; }
        public static int SoftwareReportJitter { get; set; }
        public static int ProzessReportJitter { get; set; }
        public static int ServiceReportJitter { get; set; }
        public static int HardwareReportJitter { get; set; }
        public static int DriverReportJitter { get; set; }
        public static int IntelSysInfoReportJitter { get; set; }
        public static int GpoReportJitter { get; set; }
        public static int ADReportJitter { get; set; }
        public static int UsageReportJitter { get; set; }
        public static string TLSInfo { get; set; }
        public static HttpStatusCode LastHeartBeatResponseStatus { get; set; }
        /// <summary>
        /// Matches the file name at the end of PATH_AGENT_AXHost, which the Windows branch of the
        /// static constructor builds.
        /// </summary>
        public static string AxHostProccessName = "welreTix.remoteHostServer.exe";
        public static int PingedDevicesTimeStamp = 900;
        public static List<welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent.EventWebSocketData> InterimEvenst = new List<welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent.EventWebSocketData>();

        public static Dictionary<int, welreTix.netcore.Data.DeviceActionButtonDto> RelevantEmergencyButtonIndexList { get; set; }
        /// <summary>
        /// Raised only by AddDeviceRenew, with a null sender and null arguments.
        /// </summary>
        public static event EventHandler AddDeviceAction;
        public static List<ServiceDto> servicesToWatch { get; set; }

        private static bool _authTokenFromGateway = false;
        /// <summary>
        /// Handlers of GatewayAdded receive the new bool boxed as the sender, with null event
        /// arguments.
        /// </summary>
        public static bool AuthTokenFromGateway
        {
            get { return _authTokenFromGateway; }
            set
            {
                if (IsGateway != value)
                {
                    GatewayAdded?.Invoke(value, null);
                }
                // The field is written after the handlers have run, so a handler that reads
                // AuthTokenFromGateway still sees the previous value.
                _authTokenFromGateway = value;
            }
        }
        public static welreTix.netcore.Controller.VirtualMachineController.GlobalVirtualMachineController GlobalVirtualMachineController
        { get; set; }
        /// <summary>
        /// Contains all relevant customerspecific configuration-properites like mapping-and-filters. Fetched from HUB or in case of failure from cached persisted configuration sets.
        /// </summary>
        public static welreTix.netcore.Data.DeviceManagerDataDto DeviceManagerData { get; set; }
        public static string DiscoveryScriptSource { get; set; }
        /// <summary>
        /// Base address of the backend for the hubs: the one the REST client was set up with.
        /// </summary>
        public static string sAppUrl => hardwareRestClient?.GetRestClientUrl();
        /// <summary>
        /// Activation state and gateway configurations of this device.
        /// </summary>
        public static welreTix.netcore.Data.Dto.Gateway.MoSiConfiguration CurrentMoSiConfiguration { get; set; } = new welreTix.netcore.Data.Dto.Gateway.MoSiConfiguration();
        /// <summary>
        /// VPN id of the deployment being run (or its WakeBeforeDeployment value).
        /// </summary>
        public static string IntraID { get; set; }
        /// <summary>
        /// Facts of this machine that deployment conditions are checked against.
        /// </summary>
        public static MachineInfo CurrentMachineInfo { get; set; } = new MachineInfo();
        /// <summary>
        /// Attendance bookings of this gateway's time-tracking terminals on their way to the backend.
        /// </summary>
        public static welreTix.netcore.TimeTracking.TimeTrackingResponseHelper TimeTrackingResponseHelper { get; set; } = new welreTix.netcore.TimeTracking.TimeTrackingResponseHelper();
        /// <summary>
        /// Devices of this device's customer, as the last deployment fetched them.
        /// </summary>
        public static List<DeviceDto> DevicesList { get; set; }
        /// <summary>
        /// The operating systems as CurrentOS holds them (GlobalData.OS.Windows ...).
        /// </summary>
        public static class OS
        {
            public const OSType Windows = OSType.Windows;
            public const OSType Linux = OSType.Linux;
            /// <summary>
            /// On macOS the static constructor stores OSType.MacOS, not OSType.Mac, in CurrentOS,
            /// so comparisons against CurrentOS should use MacOS.
            /// </summary>
            public const OSType Mac = OSType.Mac;
            public const OSType MacOS = OSType.MacOS;
        }
        public static string LastIp { get; set; }
        public static welreTix.netcore.SocketInstance.ConnectionsMediator Connection { get; set; }
        public static List<WebSocketDevices> DevicesToSearch { get; internal set; }
        public static List<DeviceToPing> BasicDevicesToSearch { get; set; }
        /// <summary>
        /// Where the SNMP discovery of basic devices sends its request: the broadcast address, or
        /// the agent's setting "SnmpDiscoveryAddress".
        /// </summary>
        public static IPAddress SnmpDiscoveryAddress { get; set; } = IPAddress.Broadcast;

        public static welreTix.netcore.WebAPI.HardwareRestClient hardwareRestClient { get; set; }
        public static welreTix.netcore.WebAPI.welretixRestClient welretixRestClient { get; set; }
        public static welreTix.netcore.WebAPI.RemoteRestClient remoteRestClient { get; set; }

        /// <summary>
        /// Indicator for the in-advance-check for Windows-11 Upgrade. Has no meaning for the actual upgrade.
        /// </summary>
        public static bool Windows11UpgradeCheck { get; set; }
        /// <summary>
        /// Results from the in-advance-check for Windows-11 Upgrade. Has no meaning for the actual upgrade.
        /// </summary>
        public static welreTix.netcore.Data.Windows11UpdateCheck Windows11UpgradeCheckData { get; set; }


        /// <summary>
        /// Session id of the current user session in RemoteKVMC-Thread
        /// </summary>
        public static uint RemoteSessionID { get; set; } = UInt32.MaxValue;
        /// <summary>
        /// Facilitator of downloadable files as mapped devices in local or remote network.
        /// </summary>
        public static bool StartHandleProvideFiles { get; set; } = false;
        /// <summary>
        /// Container for Backup- and Big-Deployment-Data. Holds metadata of saved ISOs in GateWay.
        /// </summary>
        public static welreTix.netcore.Controller.LocalCacheController CurrentLocalCache { get; set; }
        public static welreTix.netcore.Data.AgentMode CurrentAgentDeviceMode { get; set; }
        /// <summary>
        /// Backed by _receiverFlag. Its field initializer sets HubInitState.WithRest, and that
        /// initializer runs before the static constructor body reads the flag for CheckConnection.
        /// </summary>
        public static HubInitState ReceiverFlag { get { return _receiverFlag; } set { _receiverFlag = value; } }
        public static welreTix.netcore.Controller.DeploymentControllerHelper.ReturnInfo PowerShellUserSessionResult { get; set; }
        public static welreTix.netcore.Data.IntelvProDeviceInfoDto CurrentIntelDeviceInfo { get; set; }
        public static welreTix.netcore.Data.ChocoDeviceInfoDto CurrentChocoDeviceInfo { get; set; }
        public static welreTix.netcore.Data.MainboardInfo CurrentMainboardInfo { get; set; }
        public static welreTix.netcore.Controller.RdpController.BackgroundControl.AxHostController BackgroundSession { get; set; }
        public static welreTix.netcore.Data.RemoteObjects.Signalling.FileChannelClass FileChannelDownload { get; set; }
        public static welreTix.netcore.Data.RemoteObjects.Signalling.FileChannelClass FileChannelUpload { get; set; }
        public static welreTix.netcore.Data.DeviceDto CurrentDeviceData { get; set; }
        public static welreTix.netcore.Data.TouchData CurrentTouchData { get; set; }
        public static welreTix.netcore.Controller.SpdController CurrentSpdController { get; set; }
        public static welreTix.netcore.Controller.ProcessWatcherController CurrentProcessWatcherController { get; set; }
        public static welreTix.netcore.Controller.ChangeHistoryController ChangeHistoryControllerInstance { get; set; }
        public static Guid DeviceId { get; set; }
        public static welreTix.netcore.Enum.ArchitectureEnum DeviceArchitecture { get; set; }
        public static Guid? CustomerId { get; internal set; }
        public static Guid ResellerId { get; internal set; }
        public static Guid? MandantId { get; internal set; }
        public static Guid? OrderId { get; internal set; }
        public static Guid? LicenseID { get; internal set; }
        public static Guid? GroupId { get; internal set; }
        public static bool? RemoteBaseDeviceStarted { get; set; }
        public static welreTix.netcore.Instance.RemoteController RemoteController { get; set; }
        public static welreTix.netcore.Instance.CredentialsController CredentialsController { get; set; }
        public static welreTix.netcore.Controller.UserSessionDataController UserSessionController { get; set; }
        public static welreTix.netcore.DeviceInfo.HardwareLibrary.FileTransform File { get; set; }
        public static bool IsTest { get; set; } = false;
        public static string LastChocoResultString { get; set; }
        public static string PATH_AGENT_HOME { get; set; }
        public static string PATH_AGENT_DEPLOYMENTS { get; set; }
        public static string PATH_AGENT_LGPO { get; set; }
        public static string PATH_AGENT_PNPDATA { get; set; }
        public static string PATH_AGENT_PROVIDE { get; set; }
        public static string PATH_AGENT_DEPLOYMENTS_ISOCREATOR { get; set; }
        public static string PATH_AGENT_DEPLOYMENTS_GATEWAYFILES { get; set; }
        public static string PATH_AGENT_DEPLOYMENTS_ZTD { get; set; }
        public static string PATH_AGENT_PROVIDE_SHARE { get; set; }
        public static string PATH_AGENT_PROVIDE_SHARE_FILES { get; set; }
        public static string PATH_AGENT_PROVIDE_DROPZONE_ZTD { get; set; }
        public static string PATH_AGENT_PROVIDE_SHARE_ZTD { get; set; }
        public static string PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS { get; set; }
        public static string PATH_AGENT_POWERSTATES { get; set; }
        public static string PATH_AGENT_POWEREVENTS { get; set; }
        public static string PATH_AGENT_SOFTWARE { get; set; }
        public static string PATH_AGENT_WINDOWS_UPDATE_HISTORY { get; set; }
        public static string PATH_AGENT_PROCESSMONITORING { get; set; }
        public static string PATH_AGENT_HARDWARE { get; set; }
        public static string PATH_AGENT_LOCALDEPLOYMENTMAPPING { get; set; }
        public static string PATH_AGENT_SENDEDERRORLOGS { get; set; }
        public static string PATH_AGENT_REMOTE { get; set; }
        public static string PATH_AGENT_AXHost { get; internal set; }
        public static string PATH_AGENT_TDT { get; set; }
        public static string PATH_AGENT_TOOLS { get; set; }
        public static string PATH_AGENT_W11CHECKRESULT { get; set; }
        public static string PATH_AGENT_BIOSSETTINGSRESULT { get; set; }
        public static string PATH_AGENT_BIOSSETTINGSSCRIPT { get; set; }
        public static string PATH_AGENT_INTELSYSINFO { get; set; }
        public static string PATH_AGENT_LASTLOOKUP { get; set; }
        public static string PATH_AGENT_INTELUPDATES { get; set; }
        public static string PATH_AGENT_LASTWINDOWSUPDATES { get; set; }
        /// <summary>
        /// The setter is private, and only the Windows branch of the static constructor assigns
        /// this path. On other platforms it stays null.
        /// </summary>
        public static string PATH_AGETN_Gateway { get; private set; }
        public static string PATH_AGENT_MONITOREDDEPLOYMENTS { get; set; }
        public static string PATH_AGENT_PELDALIN { get; set; }
        public static string PATH_AGENT_LOCALCACHE { get; set; }

        public static string ServiceFolder { get; set; }
        public static List<DeviceTaskEventSubType> Tasks { get; set; }
        /// <summary>
        /// Holds the same twelve subtypes that the static constructor puts into Tasks. The two are
        /// separate list objects, so a change to one is not seen through the other.
        /// </summary>
        internal static List<DeviceTaskEventSubType> ClientTypes = new()
        {
            DeviceTaskEventSubType.RemoteSessionRecordStarted,
            DeviceTaskEventSubType.RemoteSessionRecordStopped,
            DeviceTaskEventSubType.RequestRemoteServicesAccess,
            DeviceTaskEventSubType.RequestRemoteServicesAccessCanceled,
            DeviceTaskEventSubType.MessageSend,
            DeviceTaskEventSubType.RemoteStarted,
            DeviceTaskEventSubType.RemoteStopped,
            DeviceTaskEventSubType.FiletransferStarted,
            DeviceTaskEventSubType.FiletransfareStopped,
            DeviceTaskEventSubType.BackgroundSessionEnded,
            DeviceTaskEventSubType.BackgroundSessionStarted,
            DeviceTaskEventSubType.GatewayStarted
        };
        /// <summary>
        /// Constructed during type initialization, so an exception from its constructor would
        /// surface as a TypeInitializationException at the first use of GlobalData.
        /// </summary>
        public static Instance.Hubs.DataConnectors.HubConnector Hub = new Instance.Hubs.DataConnectors.HubConnector();
        public static welreTix.netcore.Data.SpdEmergencyPlanTriggerDto CurrentEmergencyPlanTrigger { get; set; }
        public static welreTix.netcore.Data.SecurityState CurrentSecurityState { get; set; }
        public static DateTimeOffset LastEventLookup { get; set; }
        public static List<welreTix.netcore.Data.DeviceErrorLogDto> DeviceErrorLogs { get; set; }
        public static List<welreTix.netcore.Data.DeviceErrorLogDto> DeviceErrorLogsSended { get; set; }
        public static DateTime LastChocoAutoUpdate { get; set; }
        public static welreTix.netcore.Data.DevicePowerStateWatcherDto PowerStateWatcher { get; set; }

        public static DateTime LastHeartBeat { get; set; }
        public static bool IsEmergencyDevice { get; set; }
        public static bool IsTimetrackingDevice { get; set; }

        public static DateTimeOffset Date { get; set; }
        public static TimeSpan ServerTimeDifference { get; set; }

        /// <summary>
        /// Holding the timer in a static property keeps it referenced; a System.Threading.Timer
        /// that nothing references can be garbage-collected and stop firing.
        /// </summary>
        private static Timer SendTimer { get; set; }

        public static int MaintenanceModeCounter { get; set; }

        public static ILogger<object> logger { get; set; }

        /// <summary>
        /// Assigned by the static constructor on Linux, macOS and Windows. On any other platform it
        /// keeps the default value of OSType.
        /// </summary>
        public static OSType CurrentOS { get; set; }

        public static bool DeploymentControllerWaitForRestart { get; set; }

        public static bool IsFileTransferActiv { get; set; }
        public static bool IsTDTActiv { get; set; }

        public static bool UpdateRaidData { get; set; }
        public static bool UpdateDeviceInfo { get; set; }
        public static bool CancelCurrentDeployment { get; set; }
        public static DeploymentMappingDto SavedMappingForDeployment { get; set; }


        public static string RDPVersion { get; set; }
        public static string Manufacturer { get; set; }
        public static string GpoReportXmlString { get; set; }
        public static string RebootWindowResult { get; set; }
        public static List<UserNameDto> Names { get; set; }

        public static welreTix.netcore.Instance.SocketInstance.SocketClient.SocketServer GatewaySocket { get; set; }

        public static int EventTaskDelay { get; set; }
        public static bool EventTaskRunning { get; set; }

        public static bool WebsiteTaskRunning { get; set; }
        public static int WebsiteTaskDelay { get; set; }

        public static int BasicDeviceWatcherTaskDelay { get; set; }
        public static bool BasicDeviceWatcherTaskRunning { get; set; }

        public static int GatewayFilesTaskDelay { get; set; }

        public static int ZtdTaskDelay { get; set; }

        public static int IsoCreatorTaskDelay { get; set; }

        public static int DeploymentTaskDelay { get; set; }
        public static bool DeploymentTaskRunning { get; set; }
        public static int DeploymentMonitoringTaskDelay { get; set; }
        public static bool DeploymentMonitoringTaskRunning { get; set; }

        public static bool StopPowerEvents { get; set; }
        public static bool PowerStateBeforeShutdownSaved { get; set; }
        public static int? PendingPowerState { get; set; }
        public static bool ProcessReportThreadIsRunning { get; set; }
        public static int IntervalTaskDelay { get; set; }
        public static bool IntervalTaskRunning { get; set; }
        public static int TickTaskDelay { get; set; }
        public static bool TickTaskRunning { get; set; }
        public static int ReportTaskDelay { get; set; }
        public static bool ReportTaskRunning { get; set; }

        public static List<DeviceDtoWithPowerState> NotSendedPowerstates { get; set; }
        public static List<welreTix.netcore.Data.UrlWatchData> WebsitesToWatch { get; set; }
        public static List<AdapterDto> LocalAdapters { get; set; }
        public static List<SoftwareData> SoftwareDataList { get; set; }

        public static List<List<String>> ErrorLogs { get; set; }

        public static Dictionary<string, List<double>> FanSpeed = new Dictionary<string, List<double>>();

        public static Dictionary<string, List<double>> AccuUsage = new Dictionary<string, List<double>>();
        public static List<Rate> UsageRate = new List<Rate>();
        public static List<double> CpuUsage = new List<double>();

        public static List<double> RamUsage = new List<double>();

        public static Dictionary<string, List<double>> HddUsage = new Dictionary<string, List<double>>();

        public static Dictionary<string, List<double>> TempHddUsage { get; set; } = new Dictionary<string, List<double>>();
        public static Dictionary<string, List<double>> TempFanZoneUsage = new Dictionary<string, List<double>>();

        /// <summary>
        /// The static constructor replaces the instances created by these three field initializers
        /// with fresh, empty ones.
        /// </summary>
        public static Dictionary<ReportsType, ReportDto> OldReport = new Dictionary<ReportsType, ReportDto>();
        /// <summary>
        /// SendQueuedAsync removes sent entries from the list object it was handed. If this field
        /// is replaced while a send is running, that send removes entries from the old list and the
        /// new list keeps all of its entries.
        /// </summary>
        public static List<ReportDto> NotSendedReports = new List<ReportDto>();
        public static List<TicketDto> OldTickets = new List<TicketDto>();
        public static MonitoringClass MonitoringSettings { get; set; }
        public static bool Alert { get; internal set; }
        public static List<AdapterDto> Adapters { get; internal set; }
        public static List<BasicDeviceDto> BasicDevices { get; internal set; }
        public static List<ServiceDto> Service { get; internal set; }
        public static List<WebSiteAppDto> WebSites { get; internal set; }
        public static bool HddTempSensor { get; set; }
        public static bool FanTempSensor { get; set; }
        public static bool FanSpeedSensor { get; set; }
        public static bool? BackgroundConnectionEnded { get; internal set; }
        public static NewDeviceDto NewDeivice { get; internal set; }

        public static int Tick { get; set; }
        public static int ReportTick { get; set; }
        public static bool IsGALRINORTest { get; set; } = false;
        public static bool IsDeviceAdded { get; set; } = false;
        public static bool amtTestDevice { get; set; } = false;
        public static System.Threading.Tasks.TaskScheduler CurrentTask = null;
        public static welreTix.netcore.Enum.DeviceTaskEventSubType[] RemoteAcceptStartResponseTypes = new[]
        {
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteServicesAccessGranted,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteKVMAccessGranted,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteKVMStarted,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteStarted,
            welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionAccessGranded,
            welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionStarted,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RequestRemoteServicesAccessCanceled
        };
        public static welreTix.netcore.Enum.DeviceTaskEventSubType[] RemoteAcceptStopResponseTypes = new[]
        {
            welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionEnded,
            welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionEndConcluded,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteStopped,
            welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteKVMStopped,
        };
        /// <summary>
        /// Preview stays the environment until some caller assigns another value.
        /// </summary>
        public static EnviromentState CurrentEnviroment { get; set; } = EnviromentState.Preview;
        public static List<WarnLimitsDto> ActualWarnLimits { get; set; } = new List<WarnLimitsDto>();
        public static List<string> AlternativeIps { get; internal set; }
        internal static int StartedBackgroundSession = 0;

        /// <summary>
        /// Separate from IsTest: both start false, and setting one does not change the other.
        /// </summary>
        public static bool _isTest { get; set; } = false;
        private static HubInitState _receiverFlag = HubInitState.WithRest;
        public static welreTix.netcore.Controller.RdpHostController ExistedUserHost =  null;
        public static byte[] NewSequence = new byte[] { 184, 0, 1, 0, 0, 137, 129, 56, 6, 0, 0, 144 };

        /// <summary>
        /// These three helpers are built during type initialization. An exception thrown by any of
        /// their constructors makes every later access to GlobalData fail with a
        /// TypeInitializationException.
        /// </summary>
        public static welreTix.netcore.Data.ObjectConverter.OUIConverter Vendors = new welreTix.netcore.Data.ObjectConverter.OUIConverter();
        public static welreTix.netcore.Data.ObjectConverter.PortsNameConverter Ports = new welreTix.netcore.Data.ObjectConverter.PortsNameConverter();
        public static welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.RawPacketSniffer RawPacketSniffer = new welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.RawPacketSniffer();

        public static List<welreTix.netcore.Data.Dto.Gateway.GatewayConfiguration> GatewayConfigurations { get; set; } = new List<welreTix.netcore.Data.Dto.Gateway.GatewayConfiguration>();
        public static bool IsGatewayActivated { get; set; } = false;
        public static bool IsBaremetalRollout { get; set; } = false;

        public static List<DeploymentMappingDto> MonitoredDeployments = new List<DeploymentMappingDto>();
        public static UsbWatcherSettingsDeviceDto ActualUsbSettings = new();
        public static welreTix.netcore.Data.ChocoDeviceAutoUdpateInfoDto ChocoAutoUpdateSettings = new();

        public static List<FileWatchDto> ActualFileWatchData = new();
        /// <summary>
        /// Path.GetTempPath is read once, during type initialization. A later change to the temp
        /// location does not reach this value.
        /// </summary>
        public static string PATH_TEMP_DOWNLOADLOCATION = Path.GetTempPath();
        /// <summary>
        /// A fixed Windows-style path used on every platform. It is not derived from
        /// PATH_AGENT_DEPLOYMENTS.
        /// </summary>
        public static string PATH_TRANSFER_DOWNLOADLOCATION = "C:\\ProgramData\\ServiceSecurity";

        public static bool IsGatewayDevice { get; internal set; } = false;
        /// <summary>
        /// Two flags, both false until a caller sets them.
        /// </summary>
        public static bool[] Reconnected { get; internal set; } = new bool[2];
        #region IsGateway

        private static bool _isGateway = false;
        /// <summary>
        /// Handlers of GatewayAdded receive the new bool as the sender and must cast it back from
        /// object.
        /// </summary>
        public static bool IsGateway
        {
            get { return _isGateway; }
            internal set
            {
                // The event is raised on every assignment, even when the value does not change,
                // and before the field is stored. A handler reading IsGateway therefore still sees
                // the old value.
                GatewayAdded?.Invoke(value, null);
                _isGateway = value;
                // Writes the backing field directly rather than going through the
                // AuthTokenFromGateway setter, so assigning IsGateway raises GatewayAdded exactly
                // once.
                _authTokenFromGateway = false;
            }
        }

        /// <summary>
        /// Raised by the IsGateway and AuthTokenFromGateway setters, with the bool value as the
        /// sender and null event arguments.
        /// </summary>
        public static event EventHandler GatewayAdded;


        #endregion IsGateway
        public static bool? HasSession { get; internal set; }

        /// <summary>
        /// Runs once, on first access to GlobalData, after all field initializers have run in
        /// textual order. An exception thrown here leaves the type unusable: every later access
        /// throws a TypeInitializationException.
        /// </summary>
        static GlobalData()
        {
            // Contains the same twelve subtypes as ClientTypes, built as a separate list. The
            // public setter lets callers swap in a different set.
            Tasks = new List<welreTix.netcore.Enum.DeviceTaskEventSubType>()
            {
                welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteSessionRecordStarted,
                welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteSessionRecordStopped,
                welreTix.netcore.Enum.DeviceTaskEventSubType.RequestRemoteServicesAccess,
                welreTix.netcore.Enum.DeviceTaskEventSubType.RequestRemoteServicesAccessCanceled,
                welreTix.netcore.Enum.DeviceTaskEventSubType.MessageSend,
                welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteStarted,
                welreTix.netcore.Enum.DeviceTaskEventSubType.RemoteStopped,
                welreTix.netcore.Enum.DeviceTaskEventSubType.FiletransferStarted,
                welreTix.netcore.Enum.DeviceTaskEventSubType.FiletransfareStopped,
                welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionEnded,
                welreTix.netcore.Enum.DeviceTaskEventSubType.BackgroundSessionStarted,
                welreTix.netcore.Enum.DeviceTaskEventSubType.GatewayStarted
            };
            NotSendedPowerstates = new List<DeviceDtoWithPowerState>();


            // Due time 0 and period 60000 ms make the first tick fire at once and later ticks
            // every minute. Another thread that calls into GlobalData blocks until this
            // constructor finishes, so the first tick's work finds both queues empty and sends
            // nothing.
            SendTimer = new Timer(SendTimer_Elapsed, null, 0, 60000);
            CurrentSecurityState = new welreTix.netcore.Data.SecurityState();
            // Only the Windows branch sets the PATH_* values, the sensor flags and
            // DeploymentQueue. Elsewhere 009 sets the PATH_* values at start (SetLinuxPaths), the
            // sensor flags stay false and DeploymentQueue is built on first use.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                CurrentOS = welreTix.netcore.Enum.OSType.Linux;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                CurrentOS = welreTix.netcore.Enum.OSType.MacOS;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The paths below hang off three roots. PATH_AGENT_HOME, the application base
                // directory, holds binaries, tools and some XML caches. PATH_AGENT_DEPLOYMENTS,
                // under CommonApplicationData, holds state files. PATH_AGENT_PROVIDE holds shared
                // gateway files. Each root is assigned before any path combined from it.
                PATH_AGENT_HOME = AppDomain.CurrentDomain.BaseDirectory;
                PATH_AGENT_DEPLOYMENTS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity");
                PATH_AGENT_PNPDATA = Path.Combine(PATH_AGENT_DEPLOYMENTS, "PnPDeviceLocalData.xml");
                PATH_AGENT_LOCALCACHE = Path.Combine(PATH_AGENT_DEPLOYMENTS, "LocalDeviceCache.json");

                PATH_AGENT_POWERSTATES = Path.Combine(PATH_AGENT_HOME, "PowerStates.xml");
                PATH_AGENT_POWEREVENTS = Path.Combine(PATH_AGENT_DEPLOYMENTS, "PowerEvents.xml");
                PATH_AGENT_LOCALDEPLOYMENTMAPPING = Path.Combine(PATH_AGENT_DEPLOYMENTS, "LocalTimedDeploymentMapping.xml");
                PATH_AGENT_MONITOREDDEPLOYMENTS = Path.Combine(PATH_AGENT_DEPLOYMENTS, "monitored_deployments.json");
                PATH_AGENT_LASTWINDOWSUPDATES = Path.Combine(PATH_AGENT_DEPLOYMENTS, "lastwindowsupdates.json");

                PATH_AGENT_LASTWINDOWSUPDATES = Path.Combine(PATH_AGENT_DEPLOYMENTS, "lastwindowsupdates.json");
                PATH_AGETN_Gateway = Path.Combine(PATH_AGENT_DEPLOYMENTS, "gatewayinfo.json");
                
                PATH_AGENT_LASTLOOKUP = Path.Combine(PATH_AGENT_DEPLOYMENTS, "LastLookUp.txt");
                PATH_AGENT_INTELUPDATES = Path.Combine(PATH_AGENT_DEPLOYMENTS, "dsadata.json");
                PATH_AGENT_PROCESSMONITORING = Path.Combine(PATH_AGENT_DEPLOYMENTS, "LocalProcessMonitoring.xml");
                PATH_AGENT_SOFTWARE = Path.Combine(PATH_AGENT_HOME, "LocalSoftware.xml");
                PATH_AGENT_WINDOWS_UPDATE_HISTORY = Path.Combine(PATH_AGENT_DEPLOYMENTS, "windows_update_history.xml");
                PATH_AGENT_HARDWARE = Path.Combine(PATH_AGENT_HOME, "LocalHardware.xml");
                PATH_AGENT_SENDEDERRORLOGS = Path.Combine(PATH_AGENT_DEPLOYMENTS, "DeviceErrorLogsSended.xml");
                // Both remote executables lie in subfolders of PATH_AGENT_HOME. The file name of
                // PATH_AGENT_AXHost matches AxHostProccessName.
                PATH_AGENT_REMOTE = Path.Combine(PATH_AGENT_HOME, "remoteservices", "welreTix.remote.exe");
                PATH_AGENT_AXHost = Path.Combine(PATH_AGENT_HOME, "remoteChecker", "welreTix.remoteHostServer.exe");
                PATH_AGENT_TDT = Path.Combine(PATH_AGENT_HOME, "tdt");
                PATH_AGENT_TOOLS = Path.Combine(PATH_AGENT_HOME, "tools");
                // These three files and the IntelSysInfo folder depend on PATH_AGENT_TOOLS, which
                // must be assigned above them.
                PATH_AGENT_W11CHECKRESULT = Path.Combine(PATH_AGENT_TOOLS, "w11CheckResult.csv");
                PATH_AGENT_BIOSSETTINGSRESULT = Path.Combine(PATH_AGENT_TOOLS, "script-biosSettings.txt");
                PATH_AGENT_BIOSSETTINGSSCRIPT = Path.Combine(PATH_AGENT_TOOLS, "script-setBiosSettings.txt");
                PATH_AGENT_INTELSYSINFO = Path.Combine(PATH_AGENT_TOOLS, "IntelSysInfo");
                PATH_AGENT_LGPO = Path.Combine(PATH_AGENT_HOME, "lgpo");
                // Root of the shared gateway folders. The SHARED and DROPZONE paths below are
                // built from it step by step.
                PATH_AGENT_PROVIDE = Path.Combine("C:", "WELRETIX_gateway_files");
                PATH_AGENT_DEPLOYMENTS_ISOCREATOR = Path.Combine(PATH_AGENT_DEPLOYMENTS, "ISOCreator");
                PATH_AGENT_DEPLOYMENTS_ZTD = Path.Combine(PATH_AGENT_DEPLOYMENTS, "zero-touch-deployment");
                PATH_AGENT_DEPLOYMENTS_GATEWAYFILES = Path.Combine(PATH_AGENT_DEPLOYMENTS, "gateway");
                PATH_AGENT_PROVIDE_SHARE = Path.Combine(PATH_AGENT_PROVIDE, "SHARED");
                PATH_AGENT_PROVIDE_SHARE_FILES = Path.Combine(PATH_AGENT_PROVIDE_SHARE, "FILES");
                PATH_AGENT_PROVIDE_SHARE_ZTD = Path.Combine(PATH_AGENT_PROVIDE_SHARE, "ZTD");
                // Built from the chain above: PATH_AGENT_PROVIDE, then SHARED, then ZTD, then
                // DRIVERS. This is why PATH_AGENT_PROVIDE_SHARE and PATH_AGENT_PROVIDE_SHARE_ZTD
                // must be assigned first.
                PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS = Path.Combine(PATH_AGENT_PROVIDE_SHARE_ZTD, "DRIVERS");
                PATH_AGENT_PROVIDE_DROPZONE_ZTD = Path.Combine(PATH_AGENT_PROVIDE, "DROPZONE", "ZTD");
                // Lies inside the folder that PATH_AGENT_TDT names, since both combine
                // PATH_AGENT_HOME with "tdt".
                PATH_AGENT_PELDALIN = Path.Combine(PATH_AGENT_HOME, "tdt", "peldalin.exe");
                
                CurrentSecurityState = new welreTix.netcore.Data.SecurityState();
                LastHeartBeat = new DateTime();
                CurrentOS = welreTix.netcore.Enum.OSType.Windows;
                // These three sensor flags become true only in this branch. On Linux and macOS
                // they keep their default of false.
                HddTempSensor = true;
                FanTempSensor = true;
                FanSpeedSensor = true;

                // Goes through the DeploymentQueue setter after PATH_AGENT_DEPLOYMENTS is known,
                // so on Windows the getter's lazy construction is never needed.
                DeploymentQueue = new Instance.Hubs.DataConnectors.DeploymentQueue(PATH_AGENT_DEPLOYMENTS);
            }

            // These four assignments run on every platform, whichever branch was taken above.
            Names = new List<UserNameDto>();
            OldReport = new Dictionary<ReportsType, ReportDto>();
            NotSendedReports = new List<ReportDto>();
            OldTickets = new List<TicketDto>();

            // Default intervals that apply until a caller replaces MonitoringSettings. Most
            // reports use 3600, while HardwareReport and EvoltBackupReport use 21600, six times
            // that value. InitializeMonitoringJitter reads these values next.
            MonitoringSettings = new MonitoringClass()
            {
                DayWatch = 1,
                AdapterMonitoring = 900,
                DetailedHardwareReport = 0,
                GatewayPing = 900,
                HardwareReport = 21600,
                HeartBeat = 300,
                UpdateDevice = 900,
                ProcessReport = 3600,
                ServiceReport = 3600,
                SoftwareReport = 3600,
                DriverReport = 3600,
                IntelSysInfoReport = 3600,
                GpoReport = 3600,
                UsageReport = 900,
                WarnlimitMonitoring = 1,
                WebsiteAvailabilityReport = 3600,
                AdReport = 3600,
                EvoltBackupReport = 21600
            };
                

            // Must come after MonitoringSettings is assigned. The method reads its properties
            // without a null check and would throw a NullReferenceException if the settings were
            // missing.
            InitializeMonitoringJitter();
            // Created as the last step, once every other value it may read is in place.
            CheckConnection = new Instance.Hubs.ConnectionIncidentWorkflow(ReceiverFlag);
        }

        /// <summary>
        /// Draws a random offset for each report kind whose interval is set and positive, so that
        /// agents started at the same time spread out their reports. Random.Next excludes its upper
        /// bound. With UpdateDevice at 900, UpdateDeviceJitter lands in 0..899; with UsageReport at
        /// 900, UsageReportJitter lands in 0..299. An interval of 0 or null skips the draw, and
        /// that jitter keeps its earlier value. The method is public, so it can run again after
        /// MonitoringSettings is replaced.
        /// </summary>
        public static void InitializeMonitoringJitter()
        {
            // A new Random instance is created on each call, with a seed chosen by the runtime.
            // Repeated calls therefore draw independent offsets.
            Random r = new Random();
            if (MonitoringSettings.UpdateDevice != null && MonitoringSettings.UpdateDevice > 0)
            {
                UpdateDeviceJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.SoftwareReport != null && MonitoringSettings.SoftwareReport > 0)
            {
                SoftwareReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.ServiceReport != null && MonitoringSettings.ServiceReport > 0)
            {
                ServiceReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.ProcessReport != null && MonitoringSettings.ProcessReport > 0)
            {
                ProzessReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.HardwareReport != null && MonitoringSettings.HardwareReport > 0)
            {
                HardwareReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.DriverReport != null && MonitoringSettings.DriverReport > 0)
            {
                DriverReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.IntelSysInfoReport != null && MonitoringSettings.IntelSysInfoReport > 0)
            {
                IntelSysInfoReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.GpoReport != null && MonitoringSettings.GpoReport > 0)
            {
                GpoReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.AdReport != null && MonitoringSettings.AdReport > 0)
            {
                ADReportJitter = r.Next(0, 900);
            }
            if (MonitoringSettings.UsageReport != null && MonitoringSettings.UsageReport > 0)
            {
                // The usage report gets the narrower range of 0..299, unlike the 0..899 used for
                // every other report kind.
                UsageReportJitter = r.Next(0, 300);
            }
        }

        /// <summary>
        /// Guards the contents of NotSendedReports and OldTickets during short copy, add and remove
        /// steps. A lock block cannot contain an await, so whole sends are serialized by the
        /// semaphore below instead.
        /// </summary>
        private static readonly object _sendQueueLock = new object();
        /// <summary>
        /// A semaphore with one slot lets only one send run at a time, whether it starts from the
        /// timer, SendQueuedReportsAsync or AddTicket.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _sendQueueGate = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Sends a copy of the queue. On success the sent entries are removed from the queue and
        /// returned; on failure they stay queued and are offered again on the next tick, so reports
        /// and tickets are dropped only after a successful send.
        /// </summary>
        private static async Task<List<T>> SendQueuedAsync<T>(List<T> queue, Func<List<T>, Task<bool>> send)
        {
            List<T> sent;
            // Copies the queue under the lock so that the network call below runs without holding
            // it. QueueReport and AddTicket can keep adding entries while the send is in flight.
            lock (_sendQueueLock)
            {
                sent = new List<T>(queue);
            }
            // An empty snapshot skips the send delegate entirely, so Connection is not touched
            // while nothing is queued. If the delegate throws, the exception propagates to the
            // caller and the queue stays unchanged.
            if (sent.Count > 0 && await send(sent))
            {
                lock (_sendQueueLock)
                {
                    // Removes entries by reference, so anything added during the send survives.
                    // Example: the queue holds A and B, the snapshot is [A, B], and C is added
                    // while sending. After success the queue holds only C, and [A, B] is returned.
                    queue.RemoveAll(q => sent.Exists(s => ReferenceEquals(s, q)));
                }
                return sent;
            }
            // Null means either that nothing was queued or that the backend did not accept the
            // batch.
            return null;
        }

        /// <summary>
        /// Connection must be set by the time a ticket is queued, because the lambda dereferences
        /// it. The list of sent tickets is discarded here.
        /// </summary>
        private static Task SendTicketsAsync() => SendQueuedAsync(OldTickets, tickets => Connection.SendDeviceIncidents(tickets));

        /// <summary>
        /// Unlike SendTicketsAsync, this returns the reports that were sent, so
        /// SendQueuedReportsAsync can pass them on to its caller.
        /// </summary>
        private static Task<List<ReportDto>> SendReportsAsync() => SendQueuedAsync(NotSendedReports, reports => Connection.InsertNewReports(reports));

        /// <summary>
        /// Only appends the report. Sending happens on the next timer tick or through
        /// SendQueuedReportsAsync, and taking the lock keeps the append from racing a snapshot or a
        /// RemoveAll.
        /// </summary>
        internal static void QueueReport(ReportDto report)
        {
            lock (_sendQueueLock)
            {
                NotSendedReports.Add(report);
            }
        }

        /// <summary>
        /// Sends the queued reports once any send already running has ended; returns the sent
        /// reports, or null when nothing was sent.
        /// </summary>
        internal static async Task<List<ReportDto>> SendQueuedReportsAsync()
        {
            // Waits with no time limit, unlike the timer's zero-wait try, so this caller queues
            // behind a running send instead of skipping. The finally block releases the gate even
            // when the send throws.
            await _sendQueueGate.WaitAsync();
            try
            {
                return await SendReportsAsync();
            }
            finally
            {
                _sendQueueGate.Release();
            }
        }

        /// <summary>
        /// The sender is the null state object passed to the Timer constructor and is not used.
        /// </summary>
        private static void SendTimer_Elapsed(object sender)
        {
            // The timer callback only starts the work and returns. The timer does not wait for the
            // sends to finish; a callback that finds an earlier send still running skips its turn.
            Task.Factory.StartNew(async () =>
            {
                // WaitAsync(0) returns false at once while another send holds the gate, so this
                // tick does nothing and leaves the work to the next minute.
                if (!await _sendQueueGate.WaitAsync(0))
                {
                    return;
                }
                try
                {
                    // Reports go before tickets. If the report send throws, tickets wait for a
                    // later tick, and the finally block still releases the gate.
                    await SendReportsAsync();
                    await SendTicketsAsync();
                }
                finally
                {
                    _sendQueueGate.Release();
                }
            });
        }

        /// <summary>
        /// Returns a new array of 34 patterns on each call. Each pattern captures, in group 1, the
        /// text from a tool name to the end of the line when a password or credential option
        /// follows it; for example "cmdkey /add:srv /user:a /pass:b" matches from "cmdkey" onward.
        /// The patterns are case-sensitive, and "." does not cross a line break.
        /// </summary>
        public static Regex[] GetProcessCmdLineRegex()
        {
            return new[]
            {
                new Regex("(ConvertTo-SecureString.*AsPlainText.*)"),
                new Regex("(net(.exe)?.*user .*)"),
                new Regex("(net(.exe)?.*use .*)"),
                new Regex("(cmdkey(.exe)?.*/pass:.*)"),
                new Regex("(ssh(.exe)?.*-i .*)"),
                new Regex("(psexec(.exe)?.*-p .*)"),
                new Regex("(psexec64(.exe)?.*-p .*)"),
                new Regex("(winrm(.vbs)?.*-p .*)"),
                new Regex("(winrs(.exe)?.*/p(assword)? .*)"),
                new Regex("(putty(.exe)?.*-pw .*)"),
                new Regex("(pscp(.exe)?.*-pw .*)"),
                new Regex("(kitty(.exe)?.*(-pw|-pass) .*)"),
                new Regex("(bitsadmin(.exe)?.*(/RemoveCredentials|/SetCredentials) .*)"),
                new Regex("(bootcfg(.exe)?.*/p .*)"),
                new Regex("(certreq(.exe)?.*-p .*)"),
                new Regex("(certutil(.exe)?.*-p .*)"),
                new Regex("(driverquery(.exe)?.*/p .*)"),
                new Regex("(eventcreate(.exe)?.*/p .*)"),
                new Regex("(getmac(.exe)?.*/p .*)"),
                new Regex("(gpfixup(.exe)?.*/pwd:.*)"),
                new Regex("(gpresult(.exe)?.*/p .*)"),
                new Regex("(mapadmin(.exe)?.*-p .*)"),
                new Regex("(mount(.exe)?.*-p:.*)"),
                new Regex("(nfsadmin(.exe)?.*-p .*)"),
                new Regex("(openfiles(.exe)?.*/p .*)"),
                new Regex("(cscript.*-w .*)"),
                new Regex("(schtasks(.exe)?.*(/p|/rp) .*)"),
                new Regex("(setx(.exe)?.*/p .*)"),
                new Regex("(systeminfo(.exe)?.*/p .*)"),
                new Regex("(takeown(.exe)?.*/p .*)"),
                new Regex("(taskkill(.exe)?.*/p .*)"),
                new Regex("(tscon(.exe)?.*/password:.*)"),
                new Regex("(wecutil(.exe)?.*(/up|/cup|/p):.*)"),
                new Regex("(wmic(.exe)?.*/password:.*)"),
            };
        }
        /// <summary>
        /// Returns the WMI property value, or null when GetPropertyValue throws, for instance
        /// because the object has no property of that name. Callers cannot tell a missing property
        /// from a property whose value is null.
        /// </summary>
        public static object GetManagementObjectProperty(ManagementObject _mo, String _property)
        {
            try
            {
                return _mo.GetPropertyValue(_property);
            }
            catch (Exception)
            {
            }
            return null;
        }


        internal static void SaveToFile(List<ReportDto> reports, string v)
        {
        }

        /// <summary>
        /// Queues the ticket under the lock and then starts a background send. The caller does not
        /// wait for the send, and a ticket whose send fails stays queued for the timer's next tick.
        /// </summary>
        internal static void AddTicket(string subject, string discription)
        {
            lock (_sendQueueLock)
            {
                OldTickets.Add(new TicketDto
                {
                    Subject = subject,
                    Discription = discription
                });
            }
            // StartNew with an async lambda hands back a task that nothing awaits. This send waits
            // for the gate rather than skipping, so the new ticket goes out as soon as any running
            // send ends.
            Task.Factory.StartNew(async () =>
            {
                await _sendQueueGate.WaitAsync();
                try
                {
                    await SendTicketsAsync();
                }
                finally
                {
                    _sendQueueGate.Release();
                }
            });
        }
        /// <summary>
        /// Reads the whole file as text. Any failure, such as a missing file or denied access,
        /// returns an empty string, which callers cannot tell apart from an empty file.
        /// </summary>
        public static string ReadTextFile(string path)
        {
            try
            {
                var strCurFile = new System.IO.StreamReader(path);
                var _text = strCurFile.ReadToEnd();
                strCurFile.Close();
                strCurFile.Dispose();

                return _text;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Raises AddDeviceAction with a null sender and null arguments; without subscribers
        /// nothing happens.
        /// </summary>
        public static void AddDeviceRenew()
        {
            AddDeviceAction?.Invoke(null, null);
        }

    }
}
