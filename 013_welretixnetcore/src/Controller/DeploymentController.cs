/*
 * Runs the agent's deployment cycle: each CheckForDeployments call refreshes gateway time-tracking
 * and socket state, reconciles leftover mapping states on the first call, periodically scans the
 * backend for mappings, then picks one current deployment held in deploymentHelper and advances it
 * according to its process name (MsiScript, ShellScript, Rdp/Sfp/stp installs or a pushed job).
 * Status changes go to the backend through GlobalData.Connection, and
 * ChangeStatusDeploymentMapping also keeps deployed mappings with a timed rollback in a local XML
 * file. CompleteWindowsUpdateDeploymentAsync settles a Windows Update result, keeping it pending
 * in GlobalData.DeploymentQueue until the cache, the inventory sync and the backend update have
 * all succeeded. The helper's current deployment, IsDeployed tri-state and retry counter are
 * shared by every method here, so each branch ends by either reporting the mapping or clearing the
 * current deployment.
 */
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Services;
using welreTix.netcore.Controller.DeploymentControllerHelper;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.Ldap;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.Ocsp;
using RestSharp;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using static welreTix.netcore.Controller.ManageServicesController;
using static welreTix.netcore.Interfaces.DeviceInfoProvider;

namespace welreTix.netcore.Controller
{
    public partial class DeploymentController
    {

        /// <summary>
        /// Starts false; while it stays false, CheckForDeployments sends the OnChangeGateway state
        /// over an open gateway socket on every call.
        /// </summary>
        private bool _isInterimTest = false;

        /// <summary>
        /// Holds the single current deployment, its mapping, the retry counter and the IsDeployed
        /// tri-state (null, true, false) that every method here reads and writes; built by
        /// CreateDeploymentHelper in the constructor.
        /// </summary>
        public AbstractDeploymentControllerHelper deploymentHelper;

        private readonly IActionButtonHelper _actionButtonHelper;
        /// <summary>
        /// Reset to 0 when the first check finds a mapping left in the Rebooting status.
        /// </summary>
        public int WaitForRestartCounter { get; set; } = 0;
        /// <summary>
        /// At 100 or more (with no current deployment and no force stop) the backend scan runs; a
        /// value above 100 lets the selection step run and is reset to 0 there, so after an idle
        /// call the counter is back at 0.
        /// </summary>
        public int CheckDeploymentCounter { get; set; } = 0;
        /// <summary>
        /// While true, no backend scan and no counter bump happen and no new deployment is picked
        /// up, but a deployment that is already current keeps being processed.
        /// </summary>
        public bool ForceStopCurrentDeployment { get; set; } = false;
        private readonly ITimeTrackingHelper _timetrackingHelper;
        private readonly RustDeskController.IRustDeskController _rustDeskController;
        private readonly welreTix.netcore.Interfaces.ISystemOperationHelper _systemOperationHelper;

        private readonly IGatewayHelper _gatewayHelper;

        private readonly lww.ILwwWorker _lwwWorker;

        /// <summary>
        /// Makes the DeploymentQueue initialization and the Running/Rebooting reconciliation happen
        /// only on the first CheckForDeployments call.
        /// </summary>
        private bool _isFirst = true;
        private readonly ILogger<object> _logger; 
        private readonly IDeviceInfo _deviceInfo;

        public WindowsUpdateController _updateController { get; set; } = null;

        /// <summary>
        /// Stores the injected services and creates the deployment helper before clearing its
        /// current deployment, so a new controller always starts with nothing in progress.
        /// </summary>
        public DeploymentController(ILogger<object> logger, IDeviceInfo deviceInfo,  IActionButtonHelper actionButtonHelper, RustDeskController.IRustDeskController rustDeskController, ITimeTrackingHelper timetrackingHelper, welreTix.netcore.Interfaces.ISystemOperationHelper systemOperationHelper, IGatewayHelper IgatewayHelper)
        {
            _actionButtonHelper = actionButtonHelper;
            _logger = logger; 
            _deviceInfo = deviceInfo;  
            _rustDeskController = rustDeskController;
            _timetrackingHelper = timetrackingHelper;
            _gatewayHelper = IgatewayHelper;
            // The helper is built from the logger alone; the other injected services are kept as
            // fields for this class's own use.
            deploymentHelper = CreateDeploymentHelper(logger);
            deploymentHelper.SetCurrentDeployment(null);
            _systemOperationHelper = systemOperationHelper;
        }

        /// <summary>
        /// Set to true whenever a backend scan makes a mapping current; in the second scan a
        /// NullPendingTimeout mapping is skipped while this flag is set.
        /// </summary>
        public bool ActivatedAssignmentModel { get; set; } = false;

        /// <summary>
        /// An IProgress that calls its callback directly on the reporting thread, unlike
        /// Progress&lt;T&gt;, which posts each report to the SynchronizationContext captured at
        /// construction.
        /// </summary>
        private sealed class InlineWindowsUpdateProgress : IProgress<WindowsUpdateProgressData>
        {
            private readonly Action<WindowsUpdateProgressData> _callback;

            public InlineWindowsUpdateProgress(Action<WindowsUpdateProgressData> callback)
            {
                // A null callback is rejected up front, so Report never needs to check it.
                _callback = callback ?? throw new ArgumentNullException(nameof(callback));
            }

            public void Report(WindowsUpdateProgressData value)
            {
                _callback(value);
            }
        }

        /// <summary>
        /// Settles a Windows Update result in stages: it decides whether the result is pending,
        /// syncs the cache and inventory when needed, reports the mapping and ticket, and only then
        /// removes the pending record. Any stage that fails saves a pending status in the
        /// DeploymentQueue and clears the current deployment, so a later call can resume from that
        /// status. installedUpdateIds decides whether an interactive scan is started, and
        /// completedController, when given, commits restart-pending targets before the inventory
        /// sync.
        /// </summary>
        private async Task CompleteWindowsUpdateDeploymentAsync(
            WindowsUpdateProgressData result,
            IReadOnlyCollection<string>? installedUpdateIds = null,
            WindowsUpdateController? completedController = null)
        {
            // A null code becomes empty, which matches none of the pending codes, so the outcome
            // then rests on result.Success alone.
            var code = result.WuApiResult ?? string.Empty;
            // These codes keep the deployment pending whatever Success says; for example Success
            // true with "WaitingForReboot" gives pending true and success false.
            var pending = code is "WaitingForReboot"
                or "VerificationPending"
                or "PrerequisitesInstalled"
                or "PrerequisiteRoundLimit"
                or "SearchFailed"
                or "NoResult"
                or "InventorySyncPending"
                or "TargetNotAvailable";
            var success = result.Success && !pending;
            // The status stored by an earlier round for this mapping id tells whether inventory
            // sync already succeeded (the Completion statuses) and whether a restart was needed.
            var pendingStatus = await GlobalData.DeploymentQueue.GetPendingWindowsUpdateStatusAsync(
                deploymentHelper.GetDeploymentMapping().MappingID).ConfigureAwait(false);
            // A restart is required if this result says so or if the stored status carries the
            // RestartRequired suffix, so the flag survives a round that ended at
            // InventorySyncPending.
            var requiresRestart = code == "InstalledRestartRequired"
                || pendingStatus is "InventorySyncPendingRestartRequired" or "CompletionPendingRestartRequired";
            // When the stored status is CompletionPending or CompletionPendingRestartRequired, the
            // cache and inventory work already succeeded and only the backend update is retried;
            // e.g. stored "CompletionPending" with success true skips straight to the mapping
            // update.
            var needsInventorySync = success
                && pendingStatus is not ("CompletionPending" or "CompletionPendingRestartRequired");

            if (needsInventorySync)
            {
                // Restart-pending targets are committed before the sync so that the inventory
                // reflects them; this happens only when the caller passed the finished controller.
                if (requiresRestart && completedController != null)
                {
                    completedController.CommitRestartPendingTargets();
                    _logger.LogInformation(
                        "WUAPI restart-pending targets committed before inventory sync: MappingId={MappingId}",
                        deploymentHelper.GetDeploymentMapping().MappingID);
                }

                // A thrown exception is treated the same as a false return: the deployment stays
                // pending rather than failing.
                bool cachePersisted;
                try
                {
                    cachePersisted = await GlobalData.CurrentLocalCache.CompareAndSendCacheData()
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex,
                        "WUAPI cache persistence failed; deployment stays pending: MappingId={MappingId}",
                        deploymentHelper.GetDeploymentMapping().MappingID);
                    cachePersisted = false;
                }

                var inventorySynchronized = false;
                // Inventory sync is only attempted once the cache was persisted; a separate
                // controller instance performs it.
                if (cachePersisted)
                {
                    var inventoryController = new WindowsUpdateController(_logger);
                    inventorySynchronized = await inventoryController.SynchronizeInventoryAsync()
                        .ConfigureAwait(false);
                }

                // A failed cache or inventory step rewrites the code to an InventorySync pending
                // status, keeping the restart suffix so the next round's pendingStatus still
                // reports it.
                if (!inventorySynchronized)
                {
                    code = requiresRestart
                        ? "InventorySyncPendingRestartRequired"
                        : "InventorySyncPending";
                    pending = true;
                    success = false;
                }
            }

            // Pending results are saved with their code and the current deployment is cleared;
            // neither the backend mapping nor the ticket is touched, so the ticket stays open
            // until a later round.
            if (pending)
            {
                deploymentHelper.SetIsDeployed(false);
                await GlobalData.DeploymentQueue.SavePendingWindowsUpdateAsync(
                    deploymentHelper.GetDeploymentMapping(),
                    code).ConfigureAwait(false);
                _logger.LogInformation(
                    "Windows Update deployment remains pending: MappingId={MappingId}, Status={Status}",
                    deploymentHelper.GetDeploymentMapping().MappingID, code);
                deploymentHelper.SetCurrentDeployment(null);
                return;
            }

            // Retry is reset, and IsDeployed becomes true on success or null on a final failure;
            // false is kept for the pending case above.
            deploymentHelper.SetCurrentRetry(0);
            deploymentHelper.SetIsDeployed(success ? true : null);
            // If the backend rejects the update, the CompletionPending status makes the next round
            // skip the cache and inventory steps and retry only this call.
            if (!await GlobalData.Connection
                .UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping()).ConfigureAwait(false))
            {
                await GlobalData.DeploymentQueue.SavePendingWindowsUpdateAsync(
                    deploymentHelper.GetDeploymentMapping(),
                    requiresRestart ? "CompletionPendingRestartRequired" : "CompletionPending")
                    .ConfigureAwait(false);
                deploymentHelper.SetCurrentDeployment(null);
                return;
            }

            // Interactive WUA state is only produced after the backend has returned
            // an installed result. Starting an earlier scan would show a terminal
            // job that the agent cannot send back to the backend.
            if (success && installedUpdateIds != null)
            {
                // The scan starts only when the current config parses as a non-empty GUID that
                // equals one of the installed ids; comparing parsed GUIDs ignores case and brace
                // format, so "{A1...}" matches "a1...".
                var currentUpdateId = deploymentHelper.GetCurrentConfig()?.Trim();
                if (Guid.TryParse(currentUpdateId, out var requestedGuid)
                    && requestedGuid != Guid.Empty
                    && installedUpdateIds.Any(id => Guid.TryParse(id, out var installedGuid)
                        && installedGuid == requestedGuid))
                {
                    // A failing scan is only logged; ticket closing and queue completion still
                    // run.
                    try
                    {
                        new WindowsUpdateController(_logger).StartInteractiveScan();
                        _logger.LogInformation(
                            "WUAPI interactive scan requested after backend confirmation: MappingId={MappingId}, UpdateId={UpdateId}",
                            deploymentHelper.GetDeploymentMapping().MappingID, currentUpdateId);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex,
                            "WUAPI interactive scan could not start: MappingId={MappingId}, UpdateId={UpdateId}",
                            deploymentHelper.GetDeploymentMapping().MappingID, currentUpdateId);
                    }
                }
            }

            // Unless the mapping is flagged to create no ticket, the ticket is marked Done or
            // Failed, with the result's ToString as its comment.
            if (!deploymentHelper.GetCurrentCreateNoTicket())
            {
                var stateModel = new ChanceDeviceTicketStateModel
                {
                    TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                    ChangedTaskState = success ? ChangedTicketState.Done : ChangedTicketState.Failed,
                    Comment = result.ToString()
                };
                await GlobalData.Connection.ChangeTicketState(stateModel).ConfigureAwait(false);
            }

            // The pending record is removed only after the backend update and the ticket change,
            // so a crash before this point leaves the record in the queue for another attempt.
            await GlobalData.DeploymentQueue.CompletePendingWindowsUpdateAsync(
                deploymentHelper.GetDeploymentMapping().MappingID).ConfigureAwait(false);
            deploymentHelper.SetCurrentDeployment(null);
        }

        #region deployment 

        /// <summary>
        /// Runs one agent cycle. It refreshes time tracking and the gateway socket, reconciles
        /// state on the first call and sends the AMT status. It then scans the backend when
        /// allowed, picks a current deployment (already current, pushed into the queue, or waiting
        /// at the backend) and advances it by process name. When idle it provisions LDAP and role
        /// users, handles time-tracking requests and may resume a running mapping whose first
        /// execution has expired. Several branches return early, skipping the later steps for that
        /// call.
        /// </summary>
        public async Task CheckForDeployments(CancellationToken ct = default)
        {
            // The gateway configurations the agent loaded for this gateway device (none otherwise).
            var GatewayConfigurations = GlobalData.IsGatewayDevice ? GlobalData.GatewayConfigurations : null;

            if (GatewayConfigurations is not null)
            {
                // The TimeTracking configuration is looked up first; its client is used when it
                // exists, otherwise the Default client.
                var timetrackingConfig = GatewayConfigurations.FirstOrDefault(x => x.ConfigurationType == GatewayConfigurationType.TimeTracking);

                var usedClient = timetrackingConfig is null
                    ? null
                    : GlobalData.Connection.GetClientWithConfigurationType(GatewayConfigurationType.TimeTracking);
                // The fallback also applies when a TimeTracking configuration exists but no client
                // is registered for that type.
                usedClient ??= GlobalData.Connection.GetClientWithConfigurationType(GatewayConfigurationType.Default);
                // The service built from the chosen client and configuration (which may be null)
                // replaces the current one on every call before any requests are fetched.
                GlobalData.TimeTrackingResponseHelper.CurrentTTService = await GlobalData.TimeTrackingResponseHelper.Client.InitializeClients(usedClient, timetrackingConfig);
                await GlobalData.TimeTrackingResponseHelper.FetchTimeTrackingRequests(ct);
            }

            // Without a gateway socket server on this device there is nothing to start or hand over.
            if (GlobalData.GatewaySocket != null && File.Exists(Path.Combine(GlobalData.PATH_AGENT_HOME, "websocket.cert")))
            {
                // With a certificate file present the secure scheme is tried first and plain ws on
                // port 80 is the fallback; if both fail the socket is dropped (set to null), so
                // the later socket steps are skipped.
                if (!await GlobalData.GatewaySocket.StartConnect("wss", 433))
                {
                    if (!await  GlobalData.GatewaySocket.StartConnect("ws", 80))
                    {
                        GlobalData.GatewaySocket = null;
                    }
                    else
                    {

                        // After a successful connect the device becomes a gateway: the model comes
                        // from the local IP lookup (or is a new empty one when that returns null)
                        // and is marked as an offline gateway.
                        var gwm = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.GetIPAddress();

                        if (gwm == null)
                            gwm = new GatewayModel();

                        gwm.IsOfflineGateway = true;

                        Utils.SetGatewayModel(gwm);
                        GlobalData.IsGateway = true;
                    }
                }
                else
                {
                    // Same gateway setup as the ws fallback, after the secure connect succeeded.
                    var gwm = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.GetIPAddress();

                    if (gwm == null)
                        gwm = new GatewayModel();

                    gwm.IsOfflineGateway = true;

                    Utils.SetGatewayModel(gwm);
                    GlobalData.IsGateway = true;
                }
            }
            else if (GlobalData.GatewaySocket != null)
            {
                // Without the certificate file only the plain ws connect on port 80 is tried.
                if (!await GlobalData.GatewaySocket.StartConnect("ws", 80))
                {
                    GlobalData.GatewaySocket = null;
                }
                else
                {


                    // Gateway setup as in the branches above.
                    var gwm = Utils.GetIPAddress();

                    if (gwm == null)
                        gwm = new GatewayModel();

                    gwm.IsOfflineGateway = true;

                    Utils.SetGatewayModel(gwm);
                    GlobalData.IsGateway = true;
                    
                }
            }
            
            // The terminal configuration is fetched on every call, whether or not this device is a
            // gateway.
            _gatewayHelper.FetchTerminalConfig();

            // Runs only when a socket survived the connect attempts above; LastIp travels with the
            // state change.
            if (!_isInterimTest && GlobalData.GatewaySocket != null)
            {
                await GlobalData.GatewaySocket.ChangeState(welreTix.netcore.Data.RemoteObjects.WebSocketsModel.StopGatewayEnum.OnChangeGateway, GlobalData.LastIp);
            }

            if (_isFirst)
            {
                // The queue must be initialized before the selection step reads it through
                // GetDeployment.
                await GlobalData.DeploymentQueue.Init(ct);
                var deploymentMapping = deploymentHelper.GetDeploymentMapping();
                if (deploymentMapping != null)
                {
                    var isChanged = false;
                    // A mapping left in Running or RustDeskInstall has its status cleared to null;
                    // one left in Rebooting is resumed as Running with the restart counter reset.
                    // Only a changed mapping is sent to the backend.
                    if (deploymentMapping.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.Running || deploymentMapping.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.RustDeskInstall)
                    {
                        deploymentMapping.Status = null;
                        isChanged = true;
                    }
                    else if (deploymentMapping.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.Rebooting)
                    {
                        WaitForRestartCounter = 0;
                        deploymentMapping.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.Running;
                        isChanged = true;
                    }

                    if (isChanged)
                        await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, ct);
                }

                _isFirst = false;
            }

            // The AMT status is sent on every call; only a successful send is logged.
            if (await GlobalData.Connection.InsertOrUpdateAmtStatus(GlobalData.CurrentIntelDeviceInfo))
                _logger.LogInformation("CheckForDeployments InsertOrUpdateAmtStatus successfully");

            // The full backend scan needs no current deployment, no force stop and a counter of at
            // least 100.
            if (!ForceStopCurrentDeployment && deploymentHelper.GetCurrentDeployment() == null && CheckDeploymentCounter >= 100)
            {
                // The first query passes false as its flag; the second query below passes true.
                var taskList = await GlobalData.Connection.GetDeploymentMapping(deploymentHelper.GetMachineIDList(), false, ct);
                var deploymentMappingList = new List<DeploymentMappingDto>();
                if (taskList != null)
                {
                    // Only these statuses are considered in the first pass; a NullPendingTimeout
                    // mapping qualifies only while its IsDeployed has no value.
                    deploymentMappingList = taskList.FindAll(x => x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.RdpInstall || x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.WindowsUpdateCheck ||
                        x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.WindowsUpdateInstall ||
                        x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.D2DAdapterInstall || x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.RustDeskRemoteControl ||
                        x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.RustDeskRestart || x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.InstallAlwaysOnSoft ||
                        x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.ExecuteMsiScript || x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.ExecuteShellScript ||
                        x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.ProcessCustomAgent || (x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout && !x.IsDeployed.HasValue));

                    // The loop runs over a snapshot. Windows Update statuses and
                    // NullPendingTimeout mappings without IsDeployed are skipped;
                    // ProcessCustomAgent mappings are taken only when no process named
                    // welreTix.diagnostics is running; every other filtered mapping is handed to
                    // CreateCurrentDeployment.
                    foreach (var deploymentMappingData in deploymentMappingList.ToArray())
                    {
                        if (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.WindowsUpdateCheck ||
                            deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.WindowsUpdateInstall)
                        {
                            continue;
                        }
                        else if (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.ProcessCustomAgent)
                        {
                            var processes = Process.GetProcesses();
                            var result = processes.FirstOrDefault(x => x.ProcessName == "welreTix.diagnostics");
                            if (result is null)
                            {
                                deploymentHelper.CreateCurrentDeployment(deploymentMappingData, null);
                                ActivatedAssignmentModel = true;
                            }
                        }
                        else if (deploymentMappingData is not null && (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout && !deploymentMappingData.IsDeployed.HasValue))
                        {
                            continue;
                        }
                        else
                        {
                            deploymentHelper.CreateCurrentDeployment(deploymentMappingData, null);
                            ActivatedAssignmentModel = true;
                        }
                    }


                    deploymentMappingList.Clear();
                }

                // InstallCustomScript mappings are handed over even when the first query returned
                // null (an empty list is used) and without setting ActivatedAssignmentModel.
                deploymentMappingList = taskList?.FindAll(x => x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.InstallCustomScript) ?? new List<DeploymentMappingDto>();

                foreach (var deploymentMapping in deploymentMappingList.ToArray())
                {
                    deploymentHelper.CreateCurrentDeployment(deploymentMapping, null);
                }

                // Second query with the flag set to true, again with the machine id list.
                taskList = await GlobalData.Connection.GetDeploymentMapping(deploymentHelper.GetMachineIDList(), true, ct);
                deploymentMappingList = new List<DeploymentMappingDto>();
                if (taskList != null)
                {
                    deploymentMappingList = taskList.FindAll(x => x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.ProcessCustomAgent);

                    foreach (var deploymentMappingData in deploymentMappingList.ToArray())
                    {
                        // A NullPendingTimeout mapping is skipped while a scan mapping has been
                        // activated or while its IsDeployed is not false.
                        if (deploymentMappingData is not null && (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout && (ActivatedAssignmentModel || deploymentMappingData.IsDeployed != false)))
                        {
                            continue;
                        }
                        
                        // As in the first pass, a custom-agent mapping is only taken while no
                        // welreTix.diagnostics process is running.
                        var processes = Process.GetProcesses();
                        var result = processes.FirstOrDefault(x => x.ProcessName == "welreTix.diagnostics");
                        if (result is null)
                        {
                            deploymentHelper.CreateCurrentDeployment(deploymentMappingData, null);
                            ActivatedAssignmentModel = true;
                        }
                    }

                    deploymentMappingList = taskList.FindAll(x => x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout && !x.IsDeployed.HasValue);

                    foreach (var deploymentMappingData in deploymentMappingList.ToArray())
                    {
                        if (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout && !deploymentMappingData.IsDeployed.HasValue)
                            continue;

                        deploymentHelper.CreateCurrentDeployment(deploymentMappingData, null);
                        ActivatedAssignmentModel = true;
                    }
                }
            }
            else if (!ForceStopCurrentDeployment && deploymentHelper.GetCurrentDeployment() == null)
            {
                // When idle with the counter below 100, it is set to 101 so the selection step
                // below runs on this call and resets it; e.g. a counter of 7 becomes 101, then 0.
                // The backend scan above therefore runs only on calls that begin with the counter
                // at 100 or more.
                CheckDeploymentCounter = 101;
            }

            // Selection runs when idle, allowed and with the counter above 100, or whenever a
            // deployment is already current, even under force stop.
            if ((!ForceStopCurrentDeployment && deploymentHelper.GetCurrentDeployment() == null && CheckDeploymentCounter > 100) ||
                deploymentHelper.GetCurrentDeployment() != null)
            {
                if (CheckDeploymentCounter > 100)
                    CheckDeploymentCounter = 0;



                // Deployments the hub pushed (ReceiveNewDeployments) come first, then those waiting at the backend.
                var queuedDeployment = deploymentHelper.GetCurrentDeployment() == null ? await GlobalData.DeploymentQueue.GetDeployment() : null;
                // The order is: the current deployment, then a queued one, then one waiting at the
                // backend; the backend is asked only when both are missing.
                var deploymentMappingData = deploymentHelper.GetCurrentDeployment() ?? queuedDeployment ?? await GlobalData.Connection.GetWaitingDeploymentMapping(deploymentHelper.GetMachineIDList(), ct);

                if (deploymentMappingData is not null)
                {
                    _logger.LogInformation($"CheckForDeployments Id:[{deploymentMappingData.MappingID}] Status: [{deploymentMappingData.Status}]");
                }

                // A NullPendingTimeout mapping is checked against its conditions twice, with its
                // own conditions and with those fetched again from the backend. If the fresh check
                // passes where the first did not, it is dropped for this call; e.g. first false
                // and then true drops it, while any other pair keeps it unless a CheckForLogin
                // entry is present and no user is logged in.
                if (deploymentMappingData is not null && deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout)
                {
                    var result = GlobalData.CurrentMachineInfo.CheckConditions(_logger, deploymentMappingData.Conditions);

                   
                    // The refreshed mapping may be null, in which case nothing becomes current
                    // here.
                    deploymentMappingData = await GlobalData.Connection.GetDeploymentMappingConditions(deploymentMappingData, ct);

                    if(deploymentMappingData is not null)
                    {

                        var result2 = GlobalData.CurrentMachineInfo.CheckConditions(_logger, deploymentMappingData.Conditions);

                        if(result2 && result2 != result)
                        {
                            deploymentMappingData = null; ;
                        }
                        else if(deploymentMappingData.MappingData.Content.FirstOrDefault(x => x.Name == "CheckForLogin") != null)
                        {
                            if (!GlobalData.CurrentMachineInfo.HasLoggedInUser())
                                deploymentMappingData = null;
                        }

                        if (deploymentMappingData is not null)
                        {
                            deploymentHelper.SetCurrentDeployment(deploymentMappingData);
                        }
                    }
                }
                // The helper's IsDeployed decides the next step. With false, the candidate becomes
                // current, or, if there is none, the helper's own mapping is reset. With true but
                // no open deployment, retry is raised to at least 1, the mapping is reset and the
                // candidate (or again the helper mapping) takes over. With null, the candidate
                // simply becomes current.
                if (deploymentHelper.GetIsDeployed().HasValue)
                {
                    if (deploymentHelper.GetIsDeployed().Value == false)
                    {
                        if (deploymentMappingData != null)
                            deploymentHelper.SetCurrentDeployment(deploymentMappingData);
                        else
                        {
                            deploymentHelper.SetCurrentDeployment(deploymentHelper.GetDeploymentMapping());
                            await ResetNotValidDeployment(true, ct);
                        }
                    }
                    else if (!deploymentHelper.CheckOpenDeployment())
                    {
                        if (deploymentHelper.GetCurrentRetry() == 0)
                            deploymentHelper.SetCurrentRetry(1);

                        // The reset clears the current deployment and sets IsDeployed to null, so
                        // the lines below start the candidate fresh.
                        await ResetNotValidDeployment(true, ct);

                        if (deploymentMappingData != null)
                            deploymentHelper.SetCurrentDeployment(deploymentMappingData);
                        else
                        {
                            deploymentHelper.SetCurrentDeployment(deploymentHelper.GetDeploymentMapping());
                            await ResetNotValidDeployment(true, ct);
                        }
                    }
                }
                else
                {
                    if (deploymentMappingData != null)
                        deploymentHelper.SetCurrentDeployment(deploymentMappingData);
                }

                // From here on the current deployment is advanced according to the helper's
                // process name.
                if (deploymentHelper.GetCurrentDeployment() != null)
                {
                    deploymentMappingData = deploymentHelper.GetCurrentDeployment();
                    _logger.LogInformation($"{deploymentHelper.GetProcessName()}: {deploymentHelper.GetCurrentConfig()} id:{deploymentMappingData.Status}");

                    // Any status other than Running is moved to Running and reported. The
                    // exception is RustDeskInstall while a user is logged in: the status is
                    // cleared, the deployment is dropped and the call returns, skipping every
                    // later step.
                    if (deploymentMappingData.Status != DeploymentMappingDto.DeploymentMappingStatusEnum.Running)
                    {
                        if (deploymentMappingData.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.RustDeskInstall && GlobalData.CurrentMachineInfo.HasLoggedInUser())
                        {

                            deploymentHelper.SetCurrentDeployment(null);
                            deploymentMappingData.Status = null;
                            await GlobalData.Connection.UpdateDeploymentMapping(deploymentMappingData, false, ct);


                            return;
                        }

                        deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.Running;
                        await GlobalData.Connection.UpdateDeploymentMapping(deploymentMappingData, false, ct);
                    }

                    // MsiScript: an open deployment ends the call. With IsDeployed null the
                    // package is checked and downloaded. With true, a stopped process is
                    // restarted. With false, the deployment is dropped.
                    if (deploymentHelper.GetProcessName() == "MsiScript")
                    {
                        if (deploymentHelper.CheckOpenDeployment())
                            return;

                        if (deploymentHelper.GetIsDeployed() == null)
                        {
                            deploymentHelper.SetCurrentRetry(0);
                            // When the package check fails, the thread blocks for 5 seconds on an
                            // event that is never signalled, and IsDeployed stays null, so the
                            // next call tries again.
                            if (await GlobalData.Connection.CheckDeploymentPackage(deploymentMappingData))
                            {
                                // A non-empty VPN id on the mapping replaces GlobalData.IntraID
                                // before the package mapping is requested.
                                if (!string.IsNullOrEmpty(deploymentMappingData.VPNID))
                                    GlobalData.IntraID = deploymentMappingData.VPNID;

                                var loaclDeploymentData = await GlobalData.Connection.GetDeploymentMappingToMsiPackage(deploymentMappingData, ct);
                                if (loaclDeploymentData != null)
                                {
                                    // IsDeployed true here means only that the asynchronous
                                    // download started; completion is handled by the helper's
                                    // DownloadFileCompleted handler.
                                    if (!DownloadMsiPackage(loaclDeploymentData.MappingData.Content.FirstOrDefault(x => x.Name == "FileName").Value))
                                        deploymentHelper.SetIsDeployed(false);
                                    else
                                        deploymentHelper.SetIsDeployed(true);

                                    await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                }
                                else
                                {
                                     deploymentHelper.SetIsDeployed(false);
                                }

                            }
                            else
                            {
                                var pause = new ManualResetEvent(false);
                                pause.WaitOne(5000);
                            }
                        }
                        else if (deploymentHelper.GetIsDeployed() == true)
                        {
                            // Each restart of a stopped process raises the retry count. A
                            // successful start records the previous status as LastStatus and moves
                            // the mapping to MsiInstall; a failed start reports the mapping as it
                            // is and drops it. Both outcomes notify the gateways with "MappingID="
                            // and the mapping id.
                            if (deploymentHelper.CheckProcessStatus() == WindowsDeploymentControllerHelper.ProcessStatus.Down)
                            {
                                deploymentHelper.SetCurrentRetry(deploymentHelper.GetCurrentRetry() + 1);

                                var processResult = deploymentHelper.ExecuteStartCommand();

                                if (processResult)
                                {
                                    deploymentMappingData.LastStatus = deploymentMappingData.Status;
                                    deploymentHelper.GetDeploymentMapping().MappingData.LastStatus = deploymentHelper.GetDeploymentMapping().MappingData.Status;
                                    deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.MsiInstall;

                                    await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                    await GlobalData.Connection.SendToGateways_OutofSchedule("MappingID=" + deploymentMappingData.MappingID, GlobalData.Connection.GetCompanyMarker(), ct);

                                }
                                else
                                {
                                    await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                    deploymentHelper.SetCurrentDeployment(null);
                                    await GlobalData.Connection.SendToGateways_OutofSchedule("MappingID=" + deploymentMappingData.MappingID, GlobalData.Connection.GetCompanyMarker(), ct);
                                }
                            }
                            else
                            {
                                // A process that is not stopped is left running; only the gateways
                                // are notified.
                                await GlobalData.Connection.SendToGateways_OutofSchedule("MappingID=" + deploymentMappingData.MappingID, GlobalData.Connection.GetCompanyMarker(), ct);
                            }
                        }
                        else if (deploymentHelper.GetIsDeployed() == false)
                        {
                            deploymentHelper.SetCurrentDeployment(null);
                        }
                    }
                    else if (deploymentHelper.GetProcessName() == "ShellScript")
                    {
                        if (deploymentHelper.GetIsDeployed() == null)
                        {
                            if (await GlobalData.Connection.CheckDeploymentPackage(deploymentMappingData))
                            {
                                if (!string.IsNullOrEmpty(deploymentMappingData.VPNID))
                                    GlobalData.IntraID = deploymentMappingData.VPNID;

                                var loaclDeploymentData = await GlobalData.Connection.GetDeploymentMappingToMsiPackage(deploymentMappingData, ct);
                                if (loaclDeploymentData != null)
                                {
                                    if (!DownloadMsiPackage(loaclDeploymentData.MappingData.Content.FirstOrDefault(x => x.Name == "FileName").Value))
                                        deploymentHelper.SetIsDeployed(false);
                                    else
                                        deploymentHelper.SetIsDeployed(true);
                                    await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                }
                                else
                                {
                                    deploymentHelper.SetIsDeployed(false);
                                }

                            }
                        }
                        else if (deploymentHelper.GetIsDeployed() == true)
                        {

                            {
                                // A restarted shell process also moves the mapping to the
                                // MsiInstall status.
                                if (deploymentHelper.CheckProcessStatus() == WindowsDeploymentControllerHelper.ProcessStatus.Down)
                                {
                                    deploymentHelper.SetCurrentRetry(deploymentHelper.GetCurrentRetry() + 1);

                                    var processResult = deploymentHelper.ExecuteStartCommand();

                                    if (processResult)
                                    {
                                        deploymentMappingData.LastStatus = deploymentMappingData.Status;
                                        deploymentHelper.GetDeploymentMapping().MappingData.LastStatus = deploymentHelper.GetDeploymentMapping().MappingData.Status;
                                        deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.MsiInstall;

                                        await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                        deploymentHelper.SetCurrentDeployment(null);
                                    }
                                }
                            }
                        }
                        else if (deploymentHelper.GetIsDeployed() == false)
                        {
                            deploymentHelper.SetCurrentDeployment(null);
                        }
                    }
                    else if (deploymentHelper.GetProcessName() == "RdpInstall" || deploymentHelper.GetProcessName() == "SfpInstall" || deploymentHelper.GetProcessName() == "stpInstall")
                    {
                        if (deploymentHelper.CheckOpenDeployment())
                            return;

                        if (deploymentHelper.GetIsDeployed() == null)
                        {
                            deploymentHelper.SetCurrentRetry(0);
                            await deploymentHelper.InitializeDeployment();
                        }
                        else if (deploymentHelper.GetIsDeployed() == true)
                        {
                            // A stopped process raises the retry count and moves the mapping to
                            // RdpAppInstall; no start command is issued in this branch.
                            if (deploymentHelper.CheckProcessStatus() == WindowsDeploymentControllerHelper.ProcessStatus.Down)
                            {
                                deploymentHelper.SetCurrentRetry(deploymentHelper.GetCurrentRetry() + 1);

                                deploymentMappingData.LastStatus = deploymentMappingData.Status;
                                deploymentHelper.GetDeploymentMapping().MappingData.LastStatus = deploymentHelper.GetDeploymentMapping().MappingData.Status;
                                deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.RdpAppInstall;

                                await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);

                            }
                            else
                            {
                                // The status is read again. Working resets the retry count; Error
                                // reruns the start command and drops the deployment only when that
                                // fails; any other status notifies the gateways and drops the
                                // deployment as finished.
                                var existingStatus = deploymentHelper.CheckProcessStatus();
                                if (existingStatus == WindowsDeploymentControllerHelper.ProcessStatus.Working)
                                    deploymentHelper.SetCurrentRetry(0);

                                if (existingStatus == WindowsDeploymentControllerHelper.ProcessStatus.Error)
                                {
                                    var processResult = deploymentHelper.ExecuteStartCommand();

                                    if (!processResult)
                                    {
                                        await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                                        deploymentHelper.SetCurrentDeployment(null);
                                    }
                                }
                                else
                                {
                                    await GlobalData.Connection.SendToGateways_OutofSchedule("MappingID=" + deploymentMappingData.MappingID, GlobalData.Connection.GetCompanyMarker(), ct);
                                    deploymentHelper.SetCurrentDeployment(null);
                                }
                            }
                        }
                        else if (deploymentHelper.GetIsDeployed() == false)
                        {
                            deploymentHelper.SetCurrentDeployment(null);
                        }
                    }
                    else if (deploymentMappingData == queuedDeployment && deploymentMappingData.DeploymentData != null)
                    {
                        // A pushed job (no package process) runs once; what it settled but left
                        // current is reported and closed, as the package processes do.
                        await DeployAsync(deploymentMappingData.DeploymentData, null, ct);
                        if (deploymentHelper.GetCurrentDeployment() == deploymentMappingData && deploymentHelper.GetIsDeployed() != null)
                        {
                            await ChangeStatusDeploymentMapping(deploymentMappingData).ConfigureAwait(false);
                            deploymentHelper.SetCurrentDeployment(null);
                        }
                    }
                }
            }

            // Each idle call provisions an LDAP user when the backend names a source device, then
            // provisions the operational role user.
            if (deploymentHelper.GetCurrentDeployment() == null)
            {
                var sourceDevice = await GlobalData.Connection.GetLdapImportNeedingSourceDevice(ct);
                if (sourceDevice is not null)
                    await AuthenticationHandler.ProvisionOperationalLdapUserAsync(sourceDevice, ct);

                AuthenticationHandler.ProvisionOperationalRoleUser();
            }

            // A second fetch runs after the deployment work, and all collected time-tracking
            // requests are processed.
            if (GatewayConfigurations != null &&
                GatewayConfigurations.Any(x => x.ConfigurationType == GatewayConfigurationType.TimeTracking))
            {
                if (GlobalData.TimeTrackingResponseHelper != null)
                {

                    await GlobalData.TimeTrackingResponseHelper.FetchTimeTrackingRequests(ct);

                    await GlobalData.TimeTrackingResponseHelper
                             .ProcessAllRequests(ct);
                }

            }

            // Resumes expired running mappings; it needs a counter above 100 with nothing current,
            // and resets the counter.
            if (deploymentHelper.GetCurrentDeployment() == null && CheckDeploymentCounter > 100)
            {
                CheckDeploymentCounter = 0;
                deploymentHelper.RunningDeploymentMappingList = await GlobalData.Connection.GetRunningDeploymentMapping(deploymentHelper.GetMachineIDList());

                if (deploymentHelper.GetCurrentDeployment() == null)
                {
                    if (deploymentHelper.RunningDeploymentMappingList != null && deploymentHelper.RunningDeploymentMappingList.Count > 0)
                    {
                        // Only the mapping with the latest FirstExecutionExpiration is considered,
                        // and it is taken only if that time has passed in UTC; e.g. with 10:00 and
                        // 12:00 at 11:00 the 12:00 entry is chosen, so nothing is started.
                        var runningDeploymentMapping = deploymentHelper.RunningDeploymentMappingList.OrderByDescending(x => x.FirstExecutionExpiration).FirstOrDefault();
                        if (runningDeploymentMapping != null && runningDeploymentMapping.FirstExecutionExpiration.HasValue && runningDeploymentMapping.FirstExecutionExpiration.Value <= DateTime.UtcNow)
                        {
                            var deploymentMappingData = await GlobalData.Connection.GetRunningDeploymentMappingByMappingId(runningDeploymentMapping.MappingID, ct);
                            if (deploymentMappingData != null)
                            {
                                deploymentHelper.SetCurrentDeployment(deploymentMappingData);

                                // Without a process name the gateway usage is searched. On a hit,
                                // the mapping is marked deployed and reset, the gateways are
                                // notified, the watched services are restarted in the background
                                // with their result stored as IsDeployed, and the call returns.
                                if (string.IsNullOrEmpty(deploymentHelper.GetProcessName()))
                                {
                                    if (deploymentHelper.GetAgent().SearchGatewayUsage(ct))
                                    {
                                        _logger.LogInformation("CheckForDeployments SearchGatewayUsage interrupted");
                                        deploymentHelper.SetIsDeployed(true);
                                        await ResetNotValidDeployment(true, ct);
                                        await GlobalData.Connection.SendToGateways_OutofSchedule("MappingID=" + deploymentMappingData.MappingID, GlobalData.Connection.GetCompanyMarker(), ct);
                                        _ = Task.Run(async () => deploymentHelper.SetIsDeployed(await ManageServicesController.RestartServicesToWatch()));
                                        return;
                                    }
                                    else
                                    {
                                        _logger.LogInformation($"CheckForDeployments nächste Deployment {deploymentMappingData.Status}");
                                    }
                                }

                                // RdpInstall resumes only when the error-package lookup passed
                                // through SetIsDeployed yields true. The package path becomes the
                                // mapping's Additional value plus "DeploymentFiles\", config and
                                // values are emptied, and the start command runs. Success sets the
                                // status to Running; failure drops the deployment.
                                if (deploymentHelper.GetProcessName() == "RdpInstall")
                                {
                                    _logger.LogInformation($"CheckForDeployments RdpInstall  ");

                                    if (!deploymentHelper.SetIsDeployed(await deploymentHelper.GetErrorMsiPackage()))
                                    {
                                        _logger.LogInformation($"CheckForDeployments SearchGatewayUsage SetCurrentDeployment(null)");

                                        deploymentHelper.SetCurrentDeployment(null);
                                    }
                                    else
                                    {
                                        _logger.LogInformation($"CheckForDeployments RdpInstall.4");
                                        deploymentHelper.CurrentActivePackagePath = deploymentHelper.GetDeploymentMapping().MappingData.Additional + @"DeploymentFiles\";
                                        deploymentHelper.SetCurrentConfig(string.Empty);
                                        deploymentHelper.SetCurrentValuesContent(string.Empty);
                                        var newValues = new List<KeyValuePair<string, string>>();
                                        deploymentHelper.SetCurrentValues(newValues.ToArray());

                                        var result = deploymentHelper.ExecuteStartCommand();
                                        _logger.LogInformation($"CheckForDeployments RdpInstall ExecuteStartCommand {result}");

                                        if (result)
                                        {
                                            deploymentHelper.SetCurrentRetry(0);
                                            deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.Running;
                                            var result3 = await GlobalData.Connection.UpdateDeploymentMapping(deploymentMappingData, false, ct);
                                            _logger.LogInformation($"CheckForDeployments RdpInstall UpdateDeploymentMapping {result3}");
                                        }
                                        else
                                        {
                                            _logger.LogInformation($"CheckForDeployments RdpInstall SetCurrentDeployment(null)");
                                            deploymentHelper.SetCurrentDeployment(null);
                                        }
                                    }
                                }
                                else if (deploymentHelper.GetProcessName() == "SfpInstall" || deploymentHelper.GetProcessName() == "stpInstall")
                                {
                                    _logger.LogInformation($"CheckForDeployments RdpInstall  ");



                                    if (!deploymentHelper.SetIsDeployed(await deploymentHelper.GetErrorMsiPackage()))
                                    {
                                        _logger.LogInformation($"CheckForDeployments SearchGatewayUsage SetCurrentDeployment(null)");

                                        deploymentHelper.SetCurrentDeployment(null);
                                    }
                                    else
                                    {
                                        // WakeBeforeDeployment wins over
                                        // WakeBeforeDeployment_SPF_Activation when both are
                                        // present; the value is trimmed.
                                        if (deploymentMappingData.MappingData.Content.FirstOrDefault(x => x.Name == "WakeBeforeDeployment") != null)
                                        {
                                            GlobalData.IntraID = deploymentMappingData.MappingData.Content.FirstOrDefault(x => x.Name == "WakeBeforeDeployment").Value?.Trim();
                                            Debug.WriteLine("WakeBeforeDeployment:" + GlobalData.IntraID);
                                        }
                                        else if (deploymentMappingData.MappingData.Content.FirstOrDefault(x => x.Name == "WakeBeforeDeployment_SPF_Activation") != null)
                                        {
                                            GlobalData.IntraID = deploymentMappingData.MappingData.Content.FirstOrDefault(x => x.Name == "WakeBeforeDeployment_SPF_Activation").Value?.Trim();
                                            Debug.WriteLine("WakeBeforeDeployment:" + GlobalData.IntraID);
                                        }

                                        var devicesResult = await GlobalData.Connection.GetDevices();

                                        if (devicesResult != null)
                                        {
                                            // The start command runs only when GetDevices
                                            // succeeded with a list; otherwise the mapping stays
                                            // current with nothing started.
                                            if (devicesResult.Result != ResultType.Success || devicesResult.DeviceList == null)
                                                _logger.LogInformation($"CheckForDeployments GetDevices Exception {devicesResult.ResultMessage}");
                                            else
                                            {
                                                _logger.LogInformation($"CheckForDeployments GetDevices ok");
                                                GlobalData.DevicesList = devicesResult.DeviceList;
                                                _logger.LogInformation($"deploymentHelper.ExecuteStartCommand");

                                                deploymentHelper.CurrentActivePackagePath = deploymentHelper.GetDeploymentMapping().MappingData.Additional + @"DeploymentFiles\";
                                                deploymentHelper.SetCurrentConfig(string.Empty);
                                                deploymentHelper.SetCurrentValuesContent(string.Empty);
                                                var newValues = new List<KeyValuePair<string, string>>();
                                                deploymentHelper.SetCurrentValues(newValues.ToArray());

                                                var result = deploymentHelper.ExecuteStartCommand();
                                                _logger.LogInformation($"CheckForDeployments RdpInstall ExecuteStartCommand {result}");

                                                if (result)
                                                {
                                                    deploymentHelper.SetCurrentRetry(0);
                                                    deploymentMappingData.Status = DeploymentMappingDto.DeploymentMappingStatusEnum.Running;
                                                    var result3 = await GlobalData.Connection.UpdateDeploymentMapping(deploymentMappingData, false, ct);
                                                    _logger.LogInformation($"CheckForDeployments RdpInstall UpdateDeploymentMapping {result3}");
                                                }
                                                else
                                                {
                                                    _logger.LogInformation($"CheckForDeployments RdpInstall SetCurrentDeployment(null)");
                                                    deploymentHelper.SetCurrentDeployment(null);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            else
                                _logger.LogInformation($"CheckForDeployments RdpInstall  GetRunningDeploymentMappingByMappingId IS NULL");
                        }
                        else
                            _logger.LogInformation($"CheckForDeployments RdpInstall  running IS NULL");
                    }
                }
            }
        }

        /// <summary>
        /// Reports the mapping's new status to the backend; a deployed mapping with a timed rollback
        /// is kept locally until its rollback is due (TimedRollbackDeploymentController).
        /// </summary>
        private async Task ChangeStatusDeploymentMapping(DeploymentMappingDto mappingData)
        {
            // The result of the backend update is not checked; the local copy below is written
            // either way.
            await GlobalData.Connection.UpdateDeploymentMapping(mappingData);

            // Only deployed mappings with a timed rollback are stored locally.
            if (mappingData.HasTimedRollback && mappingData.IsDeployed == true)
                SaveDeploymentMappingLocal(mappingData);
        }

        /// <summary>
        /// Marks the helper's mapping as not deployed at the backend, optionally fails its ticket,
        /// then clears the current deployment. When the helper has no mapping nothing happens, and
        /// the current deployment is not cleared either.
        /// </summary>
        private async Task ResetNotValidDeployment(bool resetTicket, CancellationToken ct = default)
        {
            if (deploymentHelper.GetDeploymentMapping() != null)
            {
                // IsDeployed is set to null before the ticket is built, so the check below always
                // yields Failed.
                deploymentHelper.SetIsDeployed(null);
                _logger.LogInformation($"zalriZaPackage UpdateDeploymentMapping: { await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, ct)}");

                if (resetTicket && !deploymentHelper.GetCurrentCreateNoTicket())
                {
                    var stateData = new ChanceDeviceTicketStateModel
                    {
                        TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                        ChangedTaskState = deploymentHelper.GetIsDeployed() == true ? ChangedTicketState.Done : ChangedTicketState.Failed,
                        Comment = $"Not supported feature"
                    };
                    await GlobalData.Connection.ChangeTicketState(stateData, ct);
                }

                deploymentHelper.SetCurrentDeployment(null);
            }
        }

        /// <summary>
        /// Reads the whole local list, puts this mapping in by MappingID and rewrites the file. A
        /// matching entry is removed and the new one appended, so it moves to the end. When loading
        /// fails (a missing file or bad XML returns null) a new list holding only this mapping
        /// overwrites the file. Returns false after logging any exception.
        /// </summary>
        private bool SaveDeploymentMappingLocal(DeploymentMappingDto mappingData)
        {
            try
            {
                var mappingDataCache = LoadDeploymentMappingLocal();

                if (mappingDataCache != null)
                {
                    var mappingDataCacheUpdate = mappingDataCache.FirstOrDefault(x => x.MappingID == mappingData.MappingID);
                    if (mappingDataCacheUpdate != null)
                    {
                        if (mappingDataCache.Remove(mappingDataCacheUpdate))
                            mappingDataCache.Add(mappingData);
                    }
                    else
                    {
                        mappingDataCache.Add(mappingData);
                    }
                }
                else
                {
                    mappingDataCache = new List<DeploymentMappingDto>();
                    mappingDataCache.Add(mappingData);
                }
                var xmlSerializer = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                // StreamWriter truncates the existing file, so the file always holds exactly the
                // serialized list.
                var writer = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                xmlSerializer.Serialize(writer, mappingDataCache);
                writer.Close();

                writer.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveDeploymentMappingLocal: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns null on any failure, including a missing file, and never an empty list from an
        /// error; SaveDeploymentMappingLocal treats null as "start a new list".
        /// </summary>
        private List<DeploymentMappingDto>? LoadDeploymentMappingLocal()
        {
            var mappingData = new List<DeploymentMappingDto>();
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                var reader = new StreamReader(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                mappingData = (List < DeploymentMappingDto >) xmlSerializer.Deserialize(reader);

                reader.Close();
                reader.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadDeploymentMappingLocal: " + ex.ToString());
                return null;
            }

            return mappingData;
        }

        private async Task<bool> StartUserDeploy(BaseRemoteModel baseRemote, BasicDeviceType type, Guid deviceId)
        {
            await Task.CompletedTask;
            return true;
        }

        #endregion

        /// <summary>
        /// The one device type tested here uses 443 for a non-admin connection and 11115 for admin;
        /// every other type gets 80.
        /// </summary>
        private int GetPort(BasicDeviceType type, bool isAdmin)
        {
            if (type == BasicDeviceType.SecurepointUTM)
            {
                if (!isAdmin)
                    return 443;

                return 11115;
            }

            return 80;
        }

        private List<string> GetPwds(X509Certificate2 x509)
        {
            var messages = new List<string>();
            var privateKey = x509.GetRSAPrivateKey();
            var publicKey = x509.GetRSAPublicKey();

            if (privateKey != null && publicKey != null)
            {
                Span<byte> privateKeyBuffer = default;
                Span<byte> publicKeyBuffer = default;
                var publicKeyLength = 0;

                if (privateKey.TryExportRSAPublicKey(privateKeyBuffer, out var privateKeyLength) && publicKey.TryExportRSAPublicKey(publicKeyBuffer, out publicKeyLength))
                {
                    if (privateKeyBuffer.Length == 0 || privateKeyLength == 0 || privateKeyBuffer.Length < privateKeyLength)
                        messages.Add("private keys null");

                    if (publicKeyBuffer.Length == 0 || publicKeyLength == 0 || publicKeyBuffer.Length < publicKeyLength)
                        messages.Add("public keys null");
                }

                if (privateKeyBuffer.Length > 0 && privateKeyLength > 0 && privateKeyBuffer.Length >= privateKeyLength)
                    messages.Add("private keys  cant exported");

                if (publicKeyBuffer.Length == 0 || publicKeyLength == 0 || publicKeyBuffer.Length < publicKeyLength)
                    messages.Add("public keys cant exported");
            }
            else
            {
                if (publicKey != null)
                    messages.Add("public key not found");

                if (privateKey != null)
                    messages.Add("private key not found");
            }

            return messages;
        }

        public async Task GetBasicDevicesReport()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Starts an asynchronous download of the named package into the deployments folder. True
        /// means only that the download started, and false means the name was rejected or setup
        /// threw; the helper's completion handler, built for this name, deals with the finished
        /// file.
        /// </summary>
        private bool DownloadMsiPackage(string msiname)
        {
            try
            {
                // An empty deployments path resolves against the working directory both here and
                // for the target below, so the containment check compares like with like.
                var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(GlobalData.PATH_AGENT_DEPLOYMENTS) ? "." : GlobalData.PATH_AGENT_DEPLOYMENTS);
                var targetPath = Path.GetFullPath(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, msiname));
                // Rejects names that leave the deployments folder; e.g. "..\x.msi" is refused
                // while "sub\a.msi" is accepted.
                if (!IsInsideFolder(baseFolder, targetPath))
                {
                    _logger.LogError("DownloadMsiPackage: invalid file name " + msiname);
                    return false;
                }

                // The Test environment fetches packages from the backend it talks to (the stand-in).
                var updateUrl = GlobalData.CurrentEnviroment == EnviromentState.Test ? GlobalData.sAppUrl + "Update/" : "https://service-agent.vendor.example/Update/";
                var uri = new Uri(updateUrl + msiname);

                var webClient = new WebClient();
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(deploymentHelper.DownloadFileCompleted(msiname, null));
                webClient.DownloadFileAsync(uri, targetPath);

                _logger.LogInformation("DownloadMsiPackage: STARTED " + msiname);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("DownloadMsiPackage: Exception =  " + ex);

                return false;
            }
        }

        /// <summary>
        /// Uses the relative path instead of a string prefix test, so a sibling such as C:\ab for
        /// base C:\a (relative "..\ab\x") is rejected. The folder itself ("."), a rooted result
        /// (another drive) and anything starting with ".." plus a separator are refused, while a
        /// file named "..foo" inside the folder is accepted.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fullPath)
        {
            var relative = Path.GetRelativePath(baseFolder, fullPath);
            return relative != "."
                && !Path.IsPathRooted(relative)
                && relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Runs deployMSA.ps1 from the agent home in PowerShell with the app id and logs its
        /// lowercased output; the exit code is not checked.
        /// </summary>
        public void DeployStoreApp(string appID)
        {
            string path = Path.Combine(GlobalData.PATH_AGENT_HOME, "deployMSA.ps1");

            _logger.LogInformation("-NoProfile -ExecutionPolicy unrestricted -file \"" + path + "\" -appID " + appID);

            using (Process proc = new Process())
            {
                // ArgumentList quotes each argument separately, so a path or app id with spaces
                // stays one argument; a null app id is passed as an empty string.
                proc.StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    ArgumentList = { "-NoProfile", "-ExecutionPolicy", "unrestricted", "-file", path, "-appID", appID ?? string.Empty },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                };
                proc.Start();
                string returnString = string.Empty;
                // Standard output is read to its end before WaitForExit, which keeps the child
                // from blocking on a full output pipe.
                while (!proc.StandardOutput.EndOfStream)
                {
                    returnString += proc.StandardOutput.ReadLine().ToLower() + "\n";
                }
                proc.WaitForExit();

                _logger.LogInformation("RESULT: " + returnString);

                proc.Close();
            }
        }
        /// <summary>
        /// Downloads the agent MSI synchronously into CommonApplicationData\ServiceSecurity, stops
        /// the client processes, then runs a quiet msiexec install with a verbose log through the
        /// helper. Returns false only when an exception is thrown; the msiexec result is only
        /// logged.
        /// </summary>
        public bool InstallBasicMode()
        {
            try
            {
                var PATH_DESTINATIONPATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ServiceSecurity\\";
                var LINK_DOWNLOADLINK = "https://update.vendor.example/Preview/welreTix.agent_Package_x64.msi";
                var pathToDownloadFile = PATH_DESTINATIONPATH + "welreTix.agent_Package_x64_GodMode.msi";

                _logger.LogInformation("Start Download MSI: " + LINK_DOWNLOADLINK);

                var uri = new Uri(LINK_DOWNLOADLINK);
                var webClient = new WebClient();
                // DownloadFile blocks until the file is written, so a failed download throws and
                // ends the method with false.
                webClient.DownloadFile(uri, pathToDownloadFile);
                Thread.Sleep(1000);
                webClient.Dispose();

                var notClosedClients = true;
                // The loop kills every process named welreTix.client, waits 5 seconds and repeats
                // until the name check at the end of the loop finds no process.
                do
                {
                    var clientList = Process.GetProcessesByName("welreTix.client");
                    if (clientList.Length > 0 && clientList != null)
                    {
                        foreach (Process g in clientList)
                        {
                            try
                            {
                                // A process that cannot be killed is logged and the loop moves on
                                // to the others.
                                g.Kill();
                            }
                            catch (Exception e)
                            {
                                _logger.LogError("Kill Client: " + e);
                            }
                        }
                    }

                    Thread.Sleep(5000);
                    var pvsnew1 = Process.GetProcessesByName("welreTix.client.exe");
                    if (pvsnew1.Length == 0)
                        notClosedClients = false;

                } while (notClosedClients);

                _logger.LogDebug("MSIexec localpath: " + pathToDownloadFile);

                // A missing file after the download is only logged, and the method still returns
                // true.
                if (System.IO.File.Exists(pathToDownloadFile))
                {
                    var resultDlp = deploymentHelper.CommandForDeployment("msiexec", "/i " + pathToDownloadFile + " /quiet /norestart /l*v msilogfile.txt");
                    _logger.LogDebug("MSIexec result: " + resultDlp);
                }
                else
                {
                    _logger.LogDebug("MSI not found: " + pathToDownloadFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("DownloadMsiPackage: ERROR " + ex);
                return false;
            }
            return true;
        }


        #region canreceiveVHD

        private List<string> CanRetriveNew(string name, string path, string pwd)
        {
            var res = new List<string>(new string[] { "not implimented" });

            return res;
        }
        //Überprüfen ob das zertifikat noch gültigit ist
        private bool CheckDate(X509Certificate2 x509)
        {
            DateTime now = DateTime.UtcNow;

            // Both bounds are inclusive: the check passes at exactly NotBefore and at exactly
            // NotAfter.
            if (now <= x509.NotAfter && now >= x509.NotBefore)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region COMMUNICATION

        /// <summary>
        /// Sends the ticket state and the mapping update, always both; returns true only if both
        /// succeeded.
        /// </summary>
        private async Task<bool> UpdateDeploymentStates(ChanceDeviceTicketStateModel ticketData, DeploymentMappingDto mappingData)
        {
            var updateTicket = await GlobalData.Connection.ChangeTicketState(ticketData);
            var updateMapping = await GlobalData.Connection.UpdateDeploymentMapping(mappingData);

            if (updateTicket && updateMapping)
                return true;


            var stateData = new UpdateDeploymentStateData();
            if (!updateTicket)
                stateData.TicketData = ticketData;

            if (!updateMapping)
                stateData.MappingData = mappingData;


            return false;
        }
        #region LocalHardwareData
        /// <summary>
        /// XML-serializes the state data, overwriting the monitored-deployments file; returns false
        /// after logging any exception.
        /// </summary>
        private bool SaveMonitoredDeploymentsLocal(UpdateDeploymentStateData stateData)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(UpdateDeploymentStateData));
                var writer = new StreamWriter(GlobalData.PATH_AGENT_MONITOREDDEPLOYMENTS);
                xmlSerializer.Serialize(writer, stateData);
                writer.Close();

                writer.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveMonitoredDeploymentsLocal: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the monitored-deployments file as a JSON list of mappings. A missing file or a
        /// parse failure (which is logged) yields an empty list.
        /// </summary>
        private List<DeploymentMappingDto> LoadMonitoredDeploymentsLocal(UpdateDeploymentStateData stateData)
        {
            var mappingDataCache = new List<DeploymentMappingDto>();
            try
            {
                if (File.Exists(GlobalData.PATH_AGENT_MONITOREDDEPLOYMENTS))
                {
                    mappingDataCache = JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(File.ReadAllText(GlobalData.PATH_AGENT_MONITOREDDEPLOYMENTS));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadMonitoredDeploymentsLocal: " + ex.ToString());
            }

            return mappingDataCache;
        }

        #endregion

        #endregion

    }
}
