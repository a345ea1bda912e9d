/*
 * Runs the agent's generic host as a Windows service and reports the device's power and session
 * state to a server through GlobalData.Connection. OnStart starts the host, starts a watcher that
 * caches the latest User32 restart or shutdown event, relaunches the peldalin process, and
 * registers for preshutdown notification on a worker thread. On preshutdown or shutdown, one power
 * state is chosen and saved: the pending state, else the recent cached event, else plain shutdown.
 * After that the host is stopped. Two interlocked flags keep each of those steps to a single run
 * when several SCM controls arrive. Session changes resolve the signed-in users through Active
 * Directory, the local machine or the terminal services API, and send logon, logoff, lock and
 * unlock states.
 */
using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;
using welreTix.agent_WorkerService.Models;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Linq;
using static welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject.WTSAPI32;
using Timer = System.Timers.Timer;

namespace welreTix.agent_WorkerService
{
    /// <summary>
    /// Wraps an already built IHost so that the service control manager drives its lifetime; every
    /// SCM callback below blocks with a timeout on the host's async start or stop.
    /// </summary>
    public class AgentWorkerService : ServiceBase
    {
        /// <summary>
        /// Host whose StartAsync runs in OnStart and whose StopAsync runs once in StopHost.
        /// </summary>
        private readonly Microsoft.Extensions.Hosting.IHost _host;
        private readonly Microsoft.Extensions.Logging.ILogger<AgentWorkerService> _logger;
        /// <summary>
        /// The preshutdown control code is not one ServiceBase handles itself, so it reaches
        /// OnCustomCommand with this value.
        /// </summary>
        private const int SERVICE_CONTROL_PRESHUTDOWN = 0x0000000F;
        /// <summary>
        /// Bit ORed into the accepted-controls mask in RegisterPreShutdown so that the SCM sends
        /// the preshutdown control at all.
        /// </summary>
        private const uint SERVICE_ACCEPT_PRESHUTDOWN = 0x00000100;
        private const uint SC_MANAGER_CONNECT = 0x0001;
        private const uint SERVICE_CHANGE_CONFIG = 0x0002;
        private const uint SERVICE_QUERY_STATUS = 0x0004;
        /// <summary>
        /// Info level 0 asks QueryServiceStatusEx to fill a SERVICE_STATUS_PROCESS, the layout
        /// NativeServiceStatusProcess mirrors.
        /// </summary>
        private const int SC_STATUS_PROCESS_INFO = 0;
        /// <summary>
        /// Only these two states count as settled; while the service is still start-pending,
        /// RegisterPreShutdown keeps polling.
        /// </summary>
        private const uint SERVICE_RUNNING = 0x00000004;
        private const uint SERVICE_PAUSED = 0x00000007;
        /// <summary>
        /// ChangeServiceConfig2 info level that takes a NativeServicePreShutdownInfo carrying the
        /// preshutdown timeout.
        /// </summary>
        private const int SERVICE_CONFIG_PRESHUTDOWN_INFO = 7;
        /// <summary>
        /// Power state values sent to the server; 1 is also the fallback when neither a pending
        /// state nor a recent Windows event is known.
        /// </summary>
        private const int POWER_STATE_SHUTDOWN = 1;
        private const int POWER_STATE_REBOOT = 2;
        /// <summary>
        /// Event ID used only in log text; the watcher query below repeats the same number in its
        /// XPath filter.
        /// </summary>
        private const int WINDOWS_SHUTDOWN_EVENT_ID = 1074;
        /// <summary>
        /// A cached 1074 event older than this many seconds is ignored by
        /// GetCachedWindowsShutdownPowerState.
        /// </summary>
        private const int WINDOWS_SHUTDOWN_EVENT_MAX_AGE_SECONDS = 120;
        /// <summary>
        /// 30000 ms gives the service 30 seconds of preshutdown time before the system moves on.
        /// </summary>
        private const uint PRESHUTDOWN_TIMEOUT_MS = 30000;
        /// <summary>
        /// 0/1 flag switched by Interlocked.Exchange so that only the first of OnStop and
        /// OnShutdown actually stops the host.
        /// </summary>
        private int _hostStopStarted;
        /// <summary>
        /// 0/1 flag shared by HandlePreShutdown and OnShutdown so that the power state is processed
        /// by whichever runs first.
        /// </summary>
        private int _shutdownSequenceStarted;
        /// <summary>
        /// Null whenever no watcher is running; StopWindowsShutdownWatcher swaps it to null under
        /// the lock before disposing.
        /// </summary>
        private EventLogWatcher? _shutdownEventWatcher;
        /// <summary>
        /// Time and state of the last parsed 1074 event; both are written together and read
        /// together under _shutdownEventLock so a reader never sees a half-updated pair.
        /// </summary>
        private DateTimeOffset? _lastWindowsShutdownEventTime;
        private int? _lastWindowsShutdownPowerState;
        /// <summary>
        /// Called with ServiceBase's status handle, not an SCM handle, to republish the status with
        /// an extended accepted-controls mask.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(
            IntPtr serviceStatusHandle,
            ref NativeServiceStatus serviceStatus);
        /// <summary>
        /// Null machine and database names open the local SCM's default database.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(
            string? machineName,
            string? databaseName,
            uint desiredAccess);
        /// <summary>
        /// Returns a handle that must be released with CloseServiceHandle; RegisterPreShutdown does
        /// so in its finally block.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(
            IntPtr scmHandle,
            string serviceName,
            uint desiredAccess);
        /// <summary>
        /// The buffer size passed in must match the struct layout; the out bytesNeeded value is
        /// discarded.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatusEx(
            IntPtr serviceHandle,
            int infoLevel,
            out NativeServiceStatusProcess buffer,
            int bufferSize,
            out int bytesNeeded);
        /// <summary>
        /// Used only to set the preshutdown timeout; failure is logged as a warning and
        /// registration continues.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(
            IntPtr serviceHandle,
            int infoLevel,
            ref NativeServicePreShutdownInfo info);
        /// <summary>
        /// Closes both the service handle and the SCM handle, service handle first.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr serviceHandle);
        /// <summary>
        /// Guards the cached event pair and the detach of _shutdownEventWatcher, since the watcher
        /// callback runs on a different thread from the SCM callbacks.
        /// </summary>
        private readonly object _shutdownEventLock = new object();

        public AgentWorkerService(
            Microsoft.Extensions.Hosting.IHost host,
            Microsoft.Extensions.Logging.ILogger<AgentWorkerService> logger)
        {
            _host = host;
            _logger = logger;

            // These flags make ServiceBase accept the matching controls; without
            // CanPauseAndContinue, OnPause and OnContinue would never run to renew the preshutdown
            // registration.
            CanShutdown = true;
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
            CanStop = true;
            CanPauseAndContinue = true;
        }

        protected override void OnStart(string[] args)
        {
            _logger.LogInformation("zalriZa.agent OnStart");

            try
            {
                // Blocks the SCM start callback for up to 30 seconds; WaitAsync then throws
                // TimeoutException while the start task keeps running on its own.
                _host
                .StartAsync()
                .WaitAsync(TimeSpan.FromSeconds(30))
                .GetAwaiter()
                .GetResult();

                _logger.LogInformation("zalriZa.agent started");

                // The watcher starts only after the host is up, so events written before then are
                // never cached and the shutdown path falls back to other sources.
                StartWindowsShutdownWatcher();
                // Any earlier peldalin processes are killed and a fresh one is launched on every
                // service start.
                RunPeldalin();

                // The service is still start-pending until OnStart returns, so registration runs
                // on a pool thread and polls until the SCM reports running or paused.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    RegisterPreShutdown();
                });
            }
            catch (System.TimeoutException)
            {
                _logger.LogError("zalriZa.agent OnStart: Timeout while starting host.");
                // Rethrowing makes ServiceBase report a failed start; base.OnStart and the later
                // steps are then skipped.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "zalriZa.agent OnStart failed.");
                throw;
            }

            base.OnStart(args);
        }

        /// <summary>
        /// Sets the preshutdown timeout, waits up to about five seconds for the service to settle,
        /// then republishes the current status with the preshutdown bit added. Each failure is
        /// logged and ends the attempt early, and handles are closed in all cases. Run again after
        /// pause and continue.
        /// </summary>
        private void RegisterPreShutdown()
        {
            IntPtr scmHandle = IntPtr.Zero;
            IntPtr serviceHandle = IntPtr.Zero;

            try
            {
                // OpenService needs the registered service name; with none there is nothing to
                // open, so the method gives up before touching the SCM.
                if (string.IsNullOrWhiteSpace(ServiceName))
                {
                    _logger.LogError("RegisterPreShutdown: ServiceName is empty. Preshutdown cannot be registered.");
                    return;
                }

                // Connect access is enough here, because the rights needed for changes are
                // requested on the service handle itself.
                scmHandle = OpenSCManager(
                    null,
                    null,
                    SC_MANAGER_CONNECT);

                if (scmHandle == IntPtr.Zero)
                {
                    _logger.LogError(
                        "RegisterPreShutdown: OpenSCManager failed. Win32Error: {error}",
                        Marshal.GetLastWin32Error());

                    return;
                }

                // Change-config is needed for ChangeServiceConfig2 and query-status for
                // QueryServiceStatusEx; a handle missing either right makes that call fail.
                serviceHandle = OpenService(
                    scmHandle,
                    ServiceName,
                    SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS);

                if (serviceHandle == IntPtr.Zero)
                {
                    _logger.LogError(
                        "RegisterPreShutdown: OpenService failed for Service {serviceName}. Win32Error: {error}",
                        ServiceName,
                        Marshal.GetLastWin32Error());

                    return;
                }

                // Timeout from PRESHUTDOWN_TIMEOUT_MS, 30000 ms.
                var preShutdownInfo = new NativeServicePreShutdownInfo
                {
                    PreShutdownTimeout = PRESHUTDOWN_TIMEOUT_MS
                };

                var timeoutResult = ChangeServiceConfig2(
                    serviceHandle,
                    SERVICE_CONFIG_PRESHUTDOWN_INFO,
                    ref preShutdownInfo);

                // A failed timeout change is only logged; the accepted-controls change below is
                // still attempted.
                if (timeoutResult)
                {
                    _logger.LogInformation(
                        "RegisterPreShutdown: Preshutdown timeout set to {timeout} ms.",
                        PRESHUTDOWN_TIMEOUT_MS);
                }
                else
                {
                    _logger.LogWarning(
                        "RegisterPreShutdown: Could not set Preshutdown timeout. Win32Error: {error}",
                        Marshal.GetLastWin32Error());
                }

                // 50 attempts with a 100 ms sleep between them gives roughly the 5 seconds named
                // in the final error message.
                for (int i = 0; i < 50; i++)
                {
                    if (!QueryServiceStatusEx(
                            serviceHandle,
                            SC_STATUS_PROCESS_INFO,
                            out var processStatus,
                            Marshal.SizeOf<NativeServiceStatusProcess>(),
                            out _))
                    {
                        _logger.LogWarning(
                            "RegisterPreShutdown: QueryServiceStatusEx failed. Attempt: {attempt}, Win32Error: {error}",
                            i + 1,
                            Marshal.GetLastWin32Error());

                        Thread.Sleep(100);
                        continue;
                    }

                    // Example: right after OnStart returns the state may still read start-pending
                    // (2), so the loop sleeps and retries until it reads 4 or 7.
                    if (processStatus.CurrentState != SERVICE_RUNNING &&
                        processStatus.CurrentState != SERVICE_PAUSED)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    // Copies the live status and adds the preshutdown bit; for example an accepted
                    // mask of 0x7 (stop, pause/continue, shutdown) becomes 0x107.
                    var nativeStatus = new NativeServiceStatus
                    {
                        ServiceType = processStatus.ServiceType,
                        CurrentState = processStatus.CurrentState,
                        ControlsAccepted =
                            processStatus.ControlsAccepted |
                            SERVICE_ACCEPT_PRESHUTDOWN,
                        Win32ExitCode = processStatus.Win32ExitCode,
                        ServiceSpecificExitCode = processStatus.ServiceSpecificExitCode,
                        CheckPoint = processStatus.CheckPoint,
                        WaitHint = processStatus.WaitHint
                    };

                    // ServiceHandle is ServiceBase's status handle; the local serviceHandle from
                    // OpenService cannot be passed to SetServiceStatus.
                    if (!SetServiceStatus(ServiceHandle, ref nativeStatus))
                    {
                        _logger.LogError(
                            "RegisterPreShutdown: SetServiceStatus failed. Win32Error: {error}",
                            Marshal.GetLastWin32Error());

                        return;
                    }

                    _logger.LogInformation(
                        "RegisterPreShutdown: SERVICE_ACCEPT_PRESHUTDOWN registered successfully. ControlsAccepted: {controlsAccepted}",
                        nativeStatus.ControlsAccepted);

                    // Success ends the loop at once; the error below is reached only after all 50
                    // attempts have found an unsettled state or failed.
                    return;
                }

                _logger.LogError(
                    "RegisterPreShutdown: Service did not reach SERVICE_RUNNING or SERVICE_PAUSED within 5 seconds.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RegisterPreShutdown failed.");
            }
            finally
            {
                // Each handle is closed only if it was opened, so an early return after a failed
                // OpenSCManager closes nothing.
                if (serviceHandle != IntPtr.Zero)
                {
                    CloseServiceHandle(serviceHandle);
                }

                if (scmHandle != IntPtr.Zero)
                {
                    CloseServiceHandle(scmHandle);
                }
            }
        }

        /// <summary>
        /// Base pause handling reports a new status built from ServiceBase's own accepted-controls
        /// mask, which lacks the preshutdown bit, so registration is queued again after it.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                RegisterPreShutdown();
            });
        }

        /// <summary>
        /// Continue handling also republishes status from ServiceBase's own mask, so the
        /// preshutdown bit is added again here as well.
        /// </summary>
        protected override void OnContinue()
        {
            base.OnContinue();

            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                RegisterPreShutdown();
            });
        }

        protected override void OnCustomCommand(int command)
        {
            // Preshutdown is consumed here and never reaches base.OnCustomCommand; all other codes
            // are passed on.
            if (command == SERVICE_CONTROL_PRESHUTDOWN)
            {
                HandlePreShutdown();
                return;
            }

            base.OnCustomCommand(command);
        }

        /// <summary>
        /// Saves the power state once, then stops the service through Stop, which in turn runs
        /// OnStop and StopHost. Each step has its own catch, so a failed save still lets the stop
        /// go ahead.
        /// </summary>
        private void HandlePreShutdown()
        {
            // Exchange returns the old value: 1 means OnShutdown or an earlier preshutdown already
            // claimed the sequence.
            if (Interlocked.Exchange(ref _shutdownSequenceStarted, 1) == 1)
            {
                _logger.LogInformation("zalriZa.agent PreShutdown: Shutdown sequence already started.");
                return;
            }

            _logger.LogInformation("zalriZa.agent PreShutdown received.");

            try
            {
                // Runs before Stop so that GlobalData.Connection is still usable; StopHost would
                // stop the host that the connection may rely on.
                SavePendingPowerStateIfRequired("PreShutdown");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "zalriZa.agent PreShutdown: Unexpected error while processing PowerState.");
            }

            try
            {
                _logger.LogInformation("zalriZa.agent PreShutdown: Stopping service.");
                // ServiceBase.Stop drives OnStop, so the host stop happens there and sets
                // _hostStopStarted for any later OnShutdown.
                Stop();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "zalriZa.agent PreShutdown: Error while stopping service.");
            }
        }

        /// <summary>
        /// Fallback for shutdowns where no preshutdown control arrived. It saves the power state
        /// only if HandlePreShutdown has not claimed the sequence, then stops the host, which does
        /// nothing if OnStop already did it.
        /// </summary>
        protected override void OnShutdown()
        {
            _logger.LogInformation("zalriZa.agent OnShutdown");

            // Exchange both claims the sequence and reports whether it was free: 0 means
            // preshutdown never ran.
            var preShutdownWasNotTriggered = Interlocked.Exchange(ref _shutdownSequenceStarted, 1) == 0;
            if (preShutdownWasNotTriggered)
            {
                _logger.LogWarning(
                    "zalriZa.agent OnShutdown: PreShutdown was not executed. Using shutdown/restart fallback.");

                SavePendingPowerStateIfRequired("OnShutdown");
            }
            else
            {
                _logger.LogInformation(
                    "zalriZa.agent OnShutdown: Shutdown sequence was already handled by PreShutdown.");
            }

            // Runs on both branches; if preshutdown's Stop already ran OnStop, StopHost only logs
            // that the stop has started.
            StopHost("OnShutdown");
            base.OnShutdown();
        }

        /// <summary>
        /// Reached by an ordinary SCM stop and by Stop called from HandlePreShutdown; in both cases
        /// the host is stopped only once.
        /// </summary>
        protected override void OnStop()
        {
            _logger.LogInformation("zalriZa.agent OnStop");

            // Also detaches the event watcher before stopping the host.
            StopHost("OnStop");

            _logger.LogInformation("zalriZa.agent stopped");
            base.OnStop();
        }

        /// <summary>
        /// Chooses one power state and saves it unless an earlier save succeeded. Example: no
        /// pending state, and a cached "restart" event from 40 seconds ago, gives state 2; with no
        /// cached event it gives state 1.
        /// </summary>
        private void SavePendingPowerStateIfRequired(string source)
        {
            // The flag is set only by a successful TrySavePowerStateBeforeShutdown, so a failed or
            // timed-out save leaves later callers free to try again.
            if (welreTix.netcore.GlobalData.PowerStateBeforeShutdownSaved)
            {
                _logger.LogInformation(
                    "zalriZa.agent {Source}: PowerState was already processed before shutdown.",
                    source);

                return;
            }

            // Priorität 1: explizit gesetzter PendingPowerState.
            if (welreTix.netcore.GlobalData.PendingPowerState.HasValue)
            {
                var pendingState = welreTix.netcore.GlobalData.PendingPowerState.Value;

                _logger.LogInformation(
                    "zalriZa.agent {Source}: Using PendingPowerState {State} ({PowerAction}).",
                    source,
                    pendingState,
                    pendingState == POWER_STATE_REBOOT ? "Reboot" : "Shutdown");

                TrySavePowerStateBeforeShutdown(pendingState, source);
                return;
            }

            // Priorität 2: zwischengespeichertes Windows-Event als Preshutdown / Shutdown-Fallback.
            // User32 Event 1074 liefert ShutdownType, nicht PowerState.

            var cachedWindowsState = GetCachedWindowsShutdownPowerState();

            // Null when no 1074 event was parsed since the watcher started or when the event lies
            // outside the age window.
            if (cachedWindowsState.HasValue)
            {
                var windowsState = cachedWindowsState.Value;

                _logger.LogInformation(
                    "zalriZa.agent {Source}: Using cached Windows PowerState {State} ({PowerAction}).",
                    source,
                    windowsState,
                    windowsState == POWER_STATE_REBOOT ? "Reboot" : "Shutdown");

                TrySavePowerStateBeforeShutdown(windowsState, source);
                return;
            }

            _logger.LogInformation(
                "zalriZa.agent {Source}: No cached Windows shutdown/restart event available. Falling back to PowerState {State} (Shutdown).",
                source,
                POWER_STATE_SHUTDOWN);

            // With nothing better known, a shutdown (1) is reported rather than a reboot.
            TrySavePowerStateBeforeShutdown(POWER_STATE_SHUTDOWN, source);
        }

        /// <summary>
        /// Subscribes to new User32 1074 entries in the System log. A second call while a watcher
        /// exists does nothing, and a failed setup tears down any partly built watcher.
        /// </summary>
        private void StartWindowsShutdownWatcher()
        {
            try
            {
                if (_shutdownEventWatcher != null)
                    return;

                // The XPath filter makes the watcher deliver only records with ID 1074 from the
                // User32 provider, so the handler does not check the ID again.
                var query = new EventLogQuery(
                    "System",
                    PathType.LogName,
                    "*[System[(EventID=1074) and Provider[@Name='User32']]]");

                _shutdownEventWatcher = new EventLogWatcher(query);
                _shutdownEventWatcher.EventRecordWritten += ShutdownEventWatcher_EventRecordWritten;
                // Delivery starts only once Enabled is set, after the handler is attached.
                _shutdownEventWatcher.Enabled = true;

                _logger.LogInformation(
                    "Windows shutdown/restart EventLogWatcher started for User32 Event ID {EventId}.",
                    WINDOWS_SHUTDOWN_EVENT_ID);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Could not start Windows shutdown/restart EventLogWatcher.");

                // Clears _shutdownEventWatcher so a later start can try again instead of returning
                // early on a non-null field.
                StopWindowsShutdownWatcher();
            }
        }

        /// <summary>
        /// Parses the shutdown type from a 1074 record and caches it with the record's time.
        /// Records with an error, no XML, no type or an unknown type are logged and leave the cache
        /// unchanged.
        /// </summary>
        private void ShutdownEventWatcher_EventRecordWritten(
            object? sender,
            EventRecordWrittenEventArgs e)
        {
            if (e == null)
                return;

            // EventException is set when the watcher itself fails to read; such a call carries no
            // usable record.
            if (e.EventException != null)
            {
                _logger.LogWarning(
                    e.EventException,
                    "Windows shutdown/restart EventLogWatcher reported an error.");

                return;
            }

            if (e.EventRecord == null)
                return;

            try
            {
                // The using declaration disposes the record after the handler has finished with
                // it.
                using var eventRecord = e.EventRecord;

                var xml = eventRecord.ToXml();
                if (string.IsNullOrWhiteSpace(xml))
                {
                    _logger.LogWarning("Windows Event 1074 received but XML was empty.");
                    return;
                }

                // The data fields live in the event schema namespace, so a lookup of Data without
                // ns would find nothing.
                var document = XDocument.Parse(xml);
                XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";

                // Takes the Data element named param5, matched without regard to case; in this
                // event it holds the shutdown type as localized text.
                var shutdownTypeValue = document
                    .Descendants(ns + "Data")
                    .FirstOrDefault(x =>
                        string.Equals(
                            (string?)x.Attribute("Name"),
                            "param5",
                            StringComparison.OrdinalIgnoreCase))
                    ?.Value;

                var shutdownType = shutdownTypeValue?.Trim();

                if (string.IsNullOrWhiteSpace(shutdownType))
                {
                    _logger.LogWarning("Windows Event 1074 received but ShutdownType was empty.");
                    return;
                }

                // Example: the text "Neu starten" maps to 2 (reboot) and "Herunterfahren" to 1
                // (shutdown); any other wording returns null and is not cached.
                var powerState = ParseWindowsShutdownType(shutdownType);

                if (!powerState.HasValue)
                {
                    _logger.LogWarning(
                        "Windows Event 1074 received with unknown ShutdownType '{ShutdownType}'.",
                        shutdownType);

                    return;
                }

                // TimeCreated is local time, so the offset is the local offset; a missing time
                // falls back to now, which always counts as recent.
                var eventTime = eventRecord.TimeCreated.HasValue
                    ? new DateTimeOffset(eventRecord.TimeCreated.Value)
                    : DateTimeOffset.Now;

                // Both fields change together so GetCachedWindowsShutdownPowerState never pairs a
                // new state with an old time.
                lock (_shutdownEventLock)
                {
                    _lastWindowsShutdownEventTime = eventTime;
                    _lastWindowsShutdownPowerState = powerState.Value;
                }

                _logger.LogInformation(
                    "Windows Event 1074 cached. ShutdownType={ShutdownType}, PowerState={PowerState}, EventTime={EventTime}.",
                    shutdownType,
                    powerState.Value,
                    eventTime);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Error while processing Windows Event 1074.");
            }
        }

        /// <summary>
        /// Maps a localized shutdown type to a power state. Only the German and English wordings
        /// listed match, compared without regard to case after trimming; anything else gives null.
        /// </summary>
        private static int? ParseWindowsShutdownType(string shutdownType)
        {
            if (string.IsNullOrWhiteSpace(shutdownType))
                return null;

            // Trimmed again because this helper can be called without the trim the caller already
            // applies.
            var value = shutdownType.Trim();

            // Deutsch Windows
            if (
                string.Equals(value, "neu starten", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "neustart", StringComparison.OrdinalIgnoreCase))
            {
                return POWER_STATE_REBOOT;
            }

            if (
                string.Equals(value, "ausschalten", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "herunterfahren", StringComparison.OrdinalIgnoreCase))
            {
                return POWER_STATE_SHUTDOWN;
            }

            // Häufige englische Varianten
            if (
                string.Equals(value, "restart", StringComparison.OrdinalIgnoreCase))
            {
                return POWER_STATE_REBOOT;
            }

            if (
                string.Equals(value, "power off", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "shutdown", StringComparison.OrdinalIgnoreCase))
            {
                return POWER_STATE_SHUTDOWN;
            }

            return null;
        }

        /// <summary>
        /// Returns the cached state only if both fields are set and the event lies between 5
        /// seconds in the future and 120 seconds in the past.
        /// </summary>
        private int? GetCachedWindowsShutdownPowerState()
        {
            lock (_shutdownEventLock)
            {
                if (!_lastWindowsShutdownPowerState.HasValue ||
                    !_lastWindowsShutdownEventTime.HasValue)
                {
                    return null;
                }

                // Example: event cached at 10:00:00 and asked for at 10:01:30 gives an age of 90
                // s, so it is used; asked for at 10:02:30 gives 150 s, so null is returned.
                var age = DateTimeOffset.Now - _lastWindowsShutdownEventTime.Value;

                // Kleine negative Toleranz wegen Zeitstempel-/Zeitzonenunterschieden.
                if (age < TimeSpan.FromSeconds(-5) ||
                    age > TimeSpan.FromSeconds(WINDOWS_SHUTDOWN_EVENT_MAX_AGE_SECONDS))
                {
                    _logger.LogInformation(
                        "Cached Windows Event 1074 is not current. EventTime={EventTime}, AgeSeconds={AgeSeconds}.",
                        _lastWindowsShutdownEventTime.Value,
                        age.TotalSeconds);

                    return null;
                }

                return _lastWindowsShutdownPowerState.Value;
            }
        }

        /// <summary>
        /// Detaches the watcher under the lock, then disables, unsubscribes and disposes it outside
        /// the lock. A second or concurrent caller finds null and returns.
        /// </summary>
        private void StopWindowsShutdownWatcher()
        {
            EventLogWatcher? watcher = null;

            lock (_shutdownEventLock)
            {
                if (_shutdownEventWatcher == null)
                    return;

                // Only the caller that takes the watcher out of the field disposes it, so it is
                // never disposed twice.
                watcher = _shutdownEventWatcher;
                _shutdownEventWatcher = null;
            }

            try
            {
                // Disabling before unsubscribing stops new deliveries before the handler is
                // removed.
                watcher.Enabled = false;
                watcher.EventRecordWritten -= ShutdownEventWatcher_EventRecordWritten;
                watcher.Dispose();

                _logger.LogInformation(
                    "Windows shutdown/restart EventLogWatcher stopped.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "Error while stopping Windows shutdown/restart EventLogWatcher.");
            }
        }

        /// <summary>
        /// Sends one power state record and sets the saved flag only when the server call completes
        /// within 5 seconds. Timeouts and errors are logged and leave the flag false.
        /// </summary>
        private void TrySavePowerStateBeforeShutdown(int state, string source)
        {
            try
            {
                // With no connection nothing can be sent and the saved flag stays false.
                if (welreTix.netcore.GlobalData.Connection == null)
                {
                    _logger.LogWarning(
                        "zalriZa.agent {Source}: Connection is NULL. PowerState cannot be processed.",
                        source);

                    return;
                }

                // The timestamp is in Unix seconds UTC, and CurrentUser carries a fixed label so
                // the record shows whether a reboot (2) or a shutdown was reported.
                var powerStateDto = new welreTix.netcore.Data.DeviceDtoWithPowerState
                {
                    DeviceDto = welreTix.netcore.GlobalData.DeviceId,
                    State = state,
                    TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    CurrentUser = state == POWER_STATE_REBOOT
                        ? "Reboot @Windows"
                        : "Shutdown @Windows"
                };

                // Blocks the SCM callback for at most 5 seconds; after a timeout the send task is
                // left running and the flag is not set.
                welreTix.netcore.GlobalData.Connection
                    .SavePowerState(powerStateDto, false)
                    .WaitAsync(TimeSpan.FromSeconds(5))
                    .GetAwaiter()
                    .GetResult();

                welreTix.netcore.GlobalData.PowerStateBeforeShutdownSaved = true;

                _logger.LogInformation(
                    "zalriZa.agent {Source}: PowerState {State} processing completed.",
                    source,
                    state);
            }
            catch (System.TimeoutException)
            {
                _logger.LogWarning(
                    "zalriZa.agent {Source}: Timeout while processing PowerState {State}.",
                    source,
                    state);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "zalriZa.agent {Source}: Error while processing PowerState {State}.",
                    source,
                    state);
            }
        }

        /// <summary>
        /// Stops the watcher and then the host, once per process lifetime. A timeout after 10
        /// seconds or an error is logged and not rethrown, so the SCM callback still returns.
        /// </summary>
        private void StopHost(string source)
        {
            // Whichever of OnStop and OnShutdown arrives first does the work; the second only
            // logs.
            if (Interlocked.Exchange(ref _hostStopStarted, 1) == 1)
            {
                _logger.LogInformation(
                    "zalriZa.agent {Source}: Host stop already started.",
                    source);

                return;
            }

            try
            {
                // The watcher goes first so no event callback runs against a host that is shutting
                // down.
                StopWindowsShutdownWatcher();

                _logger.LogInformation(
                    "zalriZa.agent {Source}: Stopping host.",
                    source);

                // Waits at most 10 seconds; on TimeoutException the stop task continues in the
                // background.
                _host
                    .StopAsync()
                    .WaitAsync(TimeSpan.FromSeconds(10))
                    .GetAwaiter()
                    .GetResult();

                _logger.LogInformation(
                    "zalriZa.agent {Source}: Host stopped.",
                    source);
            }
            catch (System.TimeoutException)
            {
                _logger.LogWarning(
                    "zalriZa.agent {Source}: Timeout while stopping host.",
                    source);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "zalriZa.agent {Source}: Error while stopping host.",
                    source);
            }
        }

        /// <summary>
        /// async void: the SCM dispatcher does not wait for the awaits below, so
        /// base.OnSessionChange and the server calls finish after this method has returned control.
        /// Exceptions from the server calls are caught and logged here.
        /// </summary>
        protected override async void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // The user string lists every foreground session user found, not just the session
            // named in changeDescription.
            var userName = await GetUserString(changeDescription);

            _logger.LogInformation("OnSessionChange userName: " + userName);

            _logger.LogInformation($"{DateTime.Now.ToLongTimeString()} ••• OnSessionChange triggered = {changeDescription.Reason} SessionID: {changeDescription.SessionId.ToString()} CurrentSessionID: {GlobalData.RemoteSessionID} \r\n");

            // When StopPowerEvents is set no state is sent, but the change is still logged and
            // passed to the base class.
            if (!GlobalData.StopPowerEvents)
            {
                try
                {
                switch (changeDescription.Reason)
                {
                    // Connect and disconnect reasons send nothing; only logon, logoff, lock and
                    // unlock reach the server.
                    case SessionChangeReason.ConsoleConnect:
                        {
                            break;
                        }
                    case SessionChangeReason.ConsoleDisconnect:
                        {
                            break;
                        }
                    case SessionChangeReason.RemoteConnect:
                        {
                            break;
                        }
                    case SessionChangeReason.RemoteDisconnect:
                        {
                            break;
                        }
                    case SessionChangeReason.SessionLogon:
                        {
                            // Logon and logoff send a DeviceSessionState value together with the
                            // resolved user string, or an empty string if none was built.
                            await GlobalData.Connection.SavePowerState(new welreTix.netcore.Data.DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = (int)welreTix.netcore.Enum.DeviceSessionState.Logged, CurrentUser = userName ?? "" }, false);
                            break;
                        }
                    case SessionChangeReason.SessionLogoff:
                        {
                            await GlobalData.Connection.SavePowerState(new welreTix.netcore.Data.DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = (int)welreTix.netcore.Enum.DeviceSessionState.Inactiv, CurrentUser = userName ?? "" }, false);
                            break;
                        }
                    case SessionChangeReason.SessionLock:
                        {
                            // Lock and unlock send numeric states with no user name attached.
                            await GlobalData.Connection.SavePowerState(new welreTix.netcore.Data.DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = 4 }, false);
                            break;
                        }
                    case SessionChangeReason.SessionUnlock:
                        {
                            await GlobalData.Connection.SavePowerState(new welreTix.netcore.Data.DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = 3 }, false);
                            break;
                        }
                    default:
                        break;
                }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "OnSessionChange: Error while processing PowerState.");
                }
            }

            // Reached only after the awaits above complete, so the base call also runs after the
            // SCM callback has returned.
            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Builds a text listing the users of all foreground sessions. Each user is looked up in
        /// Active Directory first, then on the local machine, else kept as a bare name. An admin
        /// logon incident can be sent along the way. Failures at each stage are logged and skipped,
        /// so the result may be empty but is never null.
        /// </summary>
        public async Task<String> GetUserString(SessionChangeDescription sessionData)
        {
            string data = string.Empty;
            List<SessionUserData?> sessionUsers = new List<SessionUserData?>();

            try
            {
                // Forest laden
                Forest? currentForest = null;
                try
                {
                    // Throws ActiveDirectoryOperationException when no forest is reachable;
                    // currentForest then stays null and only local lookups are tried.
                    currentForest = Forest.GetCurrentForest();
                    _logger.LogInformation("GetUserString: current forest loaded successfully");
                }
                catch (ActiveDirectoryOperationException)
                {
                    _logger.LogInformation("GetUserString: no current forest available");
                }
                catch (Exception forestEx)
                {
                    _logger.LogError($"GetUserString: GetCurrentForest failed: {forestEx}");
                }

                // Sessions laden
                List<welreTix.netcore.Data.RemoteObjects.BackGroundModels.ForeGroundSession>? sessions = null;
                try
                {
                    // A failure here leaves sessions null, which leads to the same path as an
                    // empty list and then to the fallback through sessionData.SessionId.
                    sessions = welreTix.netcore.Data.RemoteObjects.BackGroundModels.ForeGroundSession.GetSessions();
                }
                catch (Exception semEx)
                {
                    _logger.LogError($"GetUserString: ForeGroundSession.GetSessions failed: {semEx}");
                }

                if (sessions == null || sessions.Count == 0)
                {
                    _logger.LogInformation("GetUserString: no foreground sessions found");
                }
                else
                {
                    _logger.LogInformation($"GetUserString: ForeGroundSession.GetSessions returned {sessions.Count} entries");

                    foreach (var sm in sessions)
                    {
                        if (sm == null) continue;

                        _logger.LogDebug($"GetUserString: session entry -> Name='{sm.Name}', SessionId='{sm.SessionId}', IsRdp='{sm.IsRdp}'");

                        // Session entries with an empty name are resolved through the terminal
                        // services API using their session ID.
                        string? userName = sm.Name;

                        // Fallback: Name leer -> versuche Username via SessionId aufzulösen
                        if (string.IsNullOrWhiteSpace(userName))
                        {
                            // Only a successful result with a user name is used; otherwise the
                            // entry is skipped below.
                            var resolved = GetUserNameFromSessionId(sm.SessionId);

                            if (resolved != null && resolved.Success)
                            {
                                userName = resolved.UserName;
                                _logger.LogDebug($"GetUserString: resolved session name from session id '{sm.SessionId}' -> '{resolved.FullName}'");
                            }
                        }

                        if (string.IsNullOrWhiteSpace(userName))
                        {
                            _logger.LogInformation($"GetUserString: skipping session '{sm.SessionId}' because no username could be resolved");
                            continue;
                        }

                        SessionUserData? newSessionUser = null;

                        try
                        {
                            // Domain lookup (nur wenn Forest vorhanden)
                            if (currentForest != null && currentForest.Domains != null && currentForest.Domains.Count > 0)
                            {
                                // Domain lookup runs only with a forest that has at least one
                                // domain; its result decides whether the local lookup is still
                                // needed.
                                newSessionUser = FindDomainUser(currentForest.Domains, userName);
                            }
                        }
                        catch (Exception domainEx)
                        {
                            _logger.LogError($"GetUserString: FindDomainUser failed for '{userName}': {domainEx}");
                        }

                        try
                        {
                            if (newSessionUser == null)
                            {
                                // Local accounts are tried only when the domain lookup found
                                // nothing or threw.
                                newSessionUser = FindLocalUser(userName);
                            }
                        }
                        catch (Exception localEx)
                        {
                            _logger.LogError($"GetUserString: FindLocalUser failed for '{userName}': {localEx}");
                        }

                        if (newSessionUser == null)
                        {
                            // Unresolved users are still listed by bare name, with no domain and
                            // no admin markers.
                            newSessionUser = new SessionUserData { UserName = userName, DomainName = string.Empty, UserLevel = string.Empty };
                            _logger.LogInformation("GetUserString: no domain/local user resolved for '" + userName + "', using fallback name");
                        }

                        // Reason-Handling: Admin logon incident
                        try
                        {
                            // An incident is sent only for users with an admin marker, only if the
                            // watcher settings ask for it, and only when the change reason is a
                            // logon. It is sent for each admin session user found, not only the
                            // one who logged on.
                            if (!string.IsNullOrWhiteSpace(newSessionUser.UserLevel) &&
                                GlobalData.PowerStateWatcher != null &&
                                GlobalData.PowerStateWatcher.IncidentOnAdminLogOn &&
                                sessionData.Reason == SessionChangeReason.SessionLogon)
                            {
                                await GlobalData.welretixRestClient.SendDeviceIncident(
                                    "Admin logon " + newSessionUser.UserName,
                                    "The admin account " + newSessionUser.UserName + " logged in on the device",
                                    welreTix.netcore.Data.TicketCustomNotificationType.AdminLogon,
                                    "",
                                    "ADMINLOGIN#" + newSessionUser.UserName
                                );
                            }
                        }
                        catch (Exception incidentEx)
                        {
                            _logger.LogError($"GetUserString: SendDeviceIncident failed for '{newSessionUser?.UserName}': {incidentEx}");
                        }

                        sessionUsers.Add(newSessionUser);
                        newSessionUser = null;
                    }
                }

                // Fallback 2: keine SessionUser ermittelt, aber aktueller SessionChange kennt SessionId
                if (sessionUsers.Count == 0 && sessionData.SessionId > 0)
                {
                    // Runs only when the loop found no users; session 0 is skipped because it is
                    // the non-interactive services session.
                    _logger.LogInformation($"GetUserString: trying direct fallback via sessionData.SessionId='{sessionData.SessionId}'");

                    var directUser = GetUserNameFromSessionId((uint)sessionData.SessionId);

                    if (directUser != null && directUser.Success)
                    {
                        SessionUserData? directSessionUser = null;

                        try
                        {
                            if (currentForest != null && currentForest.Domains != null && currentForest.Domains.Count > 0)
                            {
                                directSessionUser = FindDomainUser(currentForest.Domains, directUser.UserName);
                            }
                        }
                        catch (Exception directDomainEx)
                        {
                            _logger.LogError($"GetUserString: direct fallback FindDomainUser failed for '{directUser.UserName}': {directDomainEx}");
                        }

                        try
                        {
                            if (directSessionUser == null)
                            {
                                directSessionUser = FindLocalUser(directUser.UserName);
                            }
                        }
                        catch (Exception directLocalEx)
                        {
                            _logger.LogError($"GetUserString: direct fallback FindLocalUser failed for '{directUser.UserName}': {directLocalEx}");
                        }

                        if (directSessionUser == null)
                        {
                            // Unlike the loop above, this fallback keeps the domain name reported
                            // by the terminal services API.
                            directSessionUser = new SessionUserData
                            {
                                UserName = directUser.UserName,
                                DomainName = directUser.DomainName,
                                UserLevel = string.Empty
                            };
                        }

                        sessionUsers.Add(directSessionUser);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetUserString: {ex}");
            }

            data = string.Join("  ",
                sessionUsers
                    .Where(x => x != null)
                    .Select(x =>
                    {
                        var domain = string.IsNullOrWhiteSpace(x!.DomainName) ? string.Empty : x.DomainName + "\\";
                        var level = string.IsNullOrWhiteSpace(x.UserLevel) ? string.Empty : x.UserLevel;
                        return (domain + x.UserName + level).Trim();
                    })
                    .Where(x => !string.IsNullOrWhiteSpace(x)));

            _logger.LogInformation("GetUserString Result: " + data);

            return data;
        }

        /// <summary>
        /// Searches each forest domain for the user: first the exact SAM account name, then the
        /// stripped variants. The first match gets LA and DA markers from its authorization groups.
        /// An error in one domain only moves the search on to the next.
        /// </summary>
        public SessionUserData? FindDomainUser(DomainCollection domainCollection, string userName)
        {
            if (domainCollection == null || domainCollection.Count == 0)
            {
                _logger.LogInformation("FindDomainUser: domainCollection is null or empty");
                return null;
            }

            if (string.IsNullOrWhiteSpace(userName))
            {
                _logger.LogInformation("FindDomainUser: userName is null or empty");
                return null;
            }

            // Domains are tried in collection order and the first domain holding the account wins,
            // even if a later domain also holds it.
            foreach (Domain? domain in domainCollection)
            {
                try
                {
                    _logger.LogInformation($"FindDomainUser: checking domain '{domain.Name}' for user '{userName}'");

                    using (var context = new PrincipalContext(ContextType.Domain, domain.Name))
                    {
                        UserPrincipal? user = null;

                        // 1. Exaktes Format
                        try
                        {
                            // The raw name often still carries a prefix such as DOMAIN\ and then
                            // fails this exact match; the candidate loop below strips it.
                            user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName);
                        }
                        catch (Exception findEx)
                        {
                            _logger.LogWarning($"FindDomainUser: SamAccountName lookup failed for '{userName}' in domain '{domain.Name}': {findEx}");
                        }

                        // 2. Falls nicht gefunden: verschiedene Kandidaten testen
                        if (user == null)
                        {
                            foreach (var candidate in BuildUserNameCandidates(userName))
                            {
                                try
                                {
                                    // The raw name was already tried above, so it is skipped here.
                                    if (string.Equals(candidate, userName, StringComparison.OrdinalIgnoreCase))
                                        continue;

                                    _logger.LogInformation($"FindDomainUser: trying candidate '{candidate}' in domain '{domain.Name}'");

                                    user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, candidate);

                                    if (user != null)
                                        break;
                                }
                                catch (Exception candidateEx)
                                {
                                    _logger.LogWarning($"FindDomainUser: candidate lookup failed for '{candidate}' in domain '{domain.Name}': {candidateEx}");
                                }
                            }
                        }

                        if (user == null)
                        {
                            _logger.LogInformation($"FindDomainUser: user '{userName}' not found in domain '{domain.Name}'");
                            continue;
                        }

                        // Disposes the found principal once its groups are read.
                        using (user)
                        {
                            var sessionUser = new SessionUserData
                            {
                                UserName = !string.IsNullOrWhiteSpace(user.SamAccountName) ? user.SamAccountName : userName,
                                DomainName = domain.Name,
                                UserLevel = string.Empty
                            };

                            var groups = new List<string>();

                            try
                            {
                                // GetAuthorizationGroups also returns groups the user belongs to
                                // through nesting. A group that fails to read is skipped, and a
                                // failure of the whole call leaves the user with no admin markers.
                                foreach (var g in user.GetAuthorizationGroups())
                                {
                                    try
                                    {
                                        var groupName = g?.Name;

                                        if (string.IsNullOrWhiteSpace(groupName))
                                            groupName = g?.SamAccountName;

                                        if (string.IsNullOrWhiteSpace(groupName))
                                            groupName = g?.ToString();

                                        if (!string.IsNullOrWhiteSpace(groupName))
                                            groups.Add(groupName);
                                    }
                                    catch (Exception grpEx)
                                    {
                                        _logger.LogWarning($"FindDomainUser: failed reading authorization group for user '{userName}' in domain '{domain.Name}': {grpEx}");
                                    }
                                }
                            }
                            catch (Exception grpsEx)
                            {
                                _logger.LogWarning($"FindDomainUser: GetAuthorizationGroups failed for user '{userName}' in domain '{domain.Name}': {grpsEx}");
                            }

                            // Adminstatus an UserLevel anhängen
                            if (groups.Any(g =>
                                    string.Equals(g, "Administratoren", StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(g, "Administrators", StringComparison.OrdinalIgnoreCase)))
                            {
                                // German and English group names are both accepted; " | LA" is
                                // appended so the markers chain, for example " | LA | DA".
                                sessionUser.UserLevel += " | LA";
                            }

                            if (groups.Any(g =>
                                    string.Equals(g, "Domain Admins", StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(g, "Domänen-Admins", StringComparison.OrdinalIgnoreCase)))
                            {
                                sessionUser.UserLevel += " | DA";
                            }

                            _logger.LogInformation($"FindDomainUser: found domain user '{sessionUser.DomainName}\\{sessionUser.UserName}{sessionUser.UserLevel}'");

                            return sessionUser;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"FindDomainUser: error while checking domain '{domain?.Name}' for user '{userName}': {ex}");
                }
            }

            _logger.LogInformation("FindDomainUser: no domain user found for '" + userName + "'");
            return null;
        }

        /// <summary>
        /// Looks up the account on the local machine, trying every candidate including the raw
        /// name, and returns the first match with the machine name as domain. Only the local
        /// administrators marker is checked here.
        /// </summary>
        public SessionUserData? FindLocalUser(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                _logger.LogInformation("FindLocalUser: userName is null or empty");
                return null;
            }

            try
            {
                // A failure to open the machine context returns null at once.
                using (var context = new PrincipalContext(ContextType.Machine, Environment.MachineName))
                {
                    // Candidates are tried in order, so the raw name has priority over stripped
                    // forms.
                    foreach (var candidate in BuildUserNameCandidates(userName))
                    {
                        try
                        {
                            _logger.LogInformation($"FindLocalUser: trying candidate '{candidate}' on machine '{Environment.MachineName}'");

                            using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, candidate))
                            {
                                if (user == null)
                                    continue;

                                var sessionUser = new SessionUserData
                                {
                                    UserName = !string.IsNullOrWhiteSpace(user.SamAccountName) ? user.SamAccountName : candidate,
                                    DomainName = Environment.MachineName,
                                    UserLevel = string.Empty
                                };

                                var groups = new List<string>();

                                try
                                {
                                    foreach (var g in user.GetAuthorizationGroups())
                                    {
                                        try
                                        {
                                            var groupName = g?.Name;

                                            if (string.IsNullOrWhiteSpace(groupName))
                                                groupName = g?.SamAccountName;

                                            if (string.IsNullOrWhiteSpace(groupName))
                                                groupName = g?.ToString();

                                            if (!string.IsNullOrWhiteSpace(groupName))
                                                groups.Add(groupName);
                                        }
                                        catch (Exception grpEx)
                                        {
                                            _logger.LogWarning($"FindLocalUser: failed reading authorization group for candidate '{candidate}': {grpEx}");
                                        }
                                    }
                                }
                                catch (Exception grpsEx)
                                {
                                    _logger.LogWarning($"FindLocalUser: GetAuthorizationGroups failed for candidate '{candidate}': {grpsEx}");
                                }

                                if (groups.Any(g =>
                                        string.Equals(g, "Administratoren", StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals(g, "Administrators", StringComparison.OrdinalIgnoreCase)))
                                {
                                    sessionUser.UserLevel += " | LA";
                                }

                                _logger.LogInformation($"FindLocalUser: found local user '{sessionUser.DomainName}\\{sessionUser.UserName}{sessionUser.UserLevel}'");

                                return sessionUser;
                            }
                        }
                        catch (Exception candidateEx)
                        {
                            _logger.LogWarning($"FindLocalUser: lookup failed for candidate '{candidate}': {candidateEx}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"FindLocalUser: GetPrincipalContext failed for user '{userName}': {ex}");
                return null;
            }

            _logger.LogInformation("FindLocalUser: no local user found for '" + userName + "'");
            return null;
        }

        private IEnumerable<string> BuildUserNameCandidates(string rawUserName)
        {
            if (string.IsNullOrWhiteSpace(rawUserName))
                yield break;

            var candidates = new List<string>();

            // Local helper that drops blank values and case-insensitive duplicates;
            // "AzureAD\User1" thus yields just one "User1", although both the backslash rule and
            // the AzureAD rule produce it.
            void AddCandidate(string? value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                value = value.Trim();

                if (!candidates.Contains(value, StringComparer.OrdinalIgnoreCase))
                    candidates.Add(value);
            }

            AddCandidate(rawUserName);

            // DOMAIN\User → User
            if (rawUserName.Contains("\\"))
            {
                // Takes the text after the last backslash as the candidate.
                var parts = rawUserName.Split('\\');
                if (parts.Length > 1)
                    AddCandidate(parts[^1]);
            }

            // User@Domain → User
            if (rawUserName.Contains("@"))
            {
                // Takes the text before the first @ as the candidate.
                var parts = rawUserName.Split('@');
                if (parts.Length > 0)
                    AddCandidate(parts[0]);
            }

            // AzureAD\User → User
            if (rawUserName.StartsWith("AzureAD\\", StringComparison.OrdinalIgnoreCase))
            {
                var plain = rawUserName.Substring("AzureAD\\".Length);
                AddCandidate(plain);
            }

            foreach (var candidate in candidates)
                yield return candidate;
        }

        /// <summary>
        /// Kills every running process named peldalin, then starts the configured executable with
        /// the runas verb. Kill failures are logged; a failed start is swallowed. Returns true
        /// whenever it returns.
        /// </summary>
        public bool RunPeldalin()
        {
            Process[] processes = System.Diagnostics.Process.GetProcessesByName("peldalin");

            if (processes.Length > 0 && processes != null)
            {
                foreach (Process process in processes)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Kill Client: " + ex);
                    }
                }
            }

            try
            {
                // Disposing the Process object only releases the handle; the started program keeps
                // running.
                using (Process processPeldalinAgent = new System.Diagnostics.Process())
                {
                    processPeldalinAgent.StartInfo = new ProcessStartInfo
                    {
                        FileName = GlobalData.PATH_AGENT_PELDALIN,
                        Arguments = string.Empty,
                        UseShellExecute = true,
                        Verb = "runas"
                    };
                    // The runas verb needs UseShellExecute set to true, as done above.
                    processPeldalinAgent.Start();
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        #region User Session Resolution

        /// <summary>
        /// Fills UserName and DomainName from the terminal services API for one session. A failed
        /// query leaves that field null, and an exception is logged, not rethrown.
        /// </summary>
        private SessionUserNameResult GetUserNameFromSessionId(uint sessionId)
        {
            var result = new SessionUserNameResult();

            try
            {
                result.UserName = QuerySessionString(
                    (int)sessionId,
                    WTS_INFO_CLASS.WTSUserName);

                result.DomainName = QuerySessionString(
                    (int)sessionId,
                    WTS_INFO_CLASS.WTSDomainName);

                _logger.LogInformation(
                    $"GetUserNameFromSessionId: SessionId='{sessionId}', Domain='{result.DomainName}', User='{result.UserName}'");

                if (string.IsNullOrWhiteSpace(result.UserName))
                {
                    _logger.LogInformation(
                        $"GetUserNameFromSessionId: no username found for session '{sessionId}'");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    $"GetUserNameFromSessionId: failed for session '{sessionId}': {ex}");
            }

            return result;
        }

        /// <summary>
        /// Reads one string field of a session. Returns null on failure, on an empty buffer or on
        /// blank text, and otherwise returns the trimmed value. The native buffer is always freed.
        /// </summary>
        private string? QuerySessionString(int sessionId, WTS_INFO_CLASS infoClass)
        {
            IntPtr buffer = IntPtr.Zero;
            uint bytesReturned = 0;

            try
            {
                // The API allocates the buffer itself; it must be released with WTSFreeMemory,
                // which the finally block does.
                var success = WTSQuerySessionInformation(
                    WTS_CURRENT_SERVER_HANDLE,
                    (uint)sessionId,
                    infoClass,
                    ref buffer,
                    ref bytesReturned);

                if (!success)
                {
                    var win32Error = Marshal.GetLastWin32Error();

                    _logger.LogWarning(
                        $"QuerySessionString: WTSQuerySessionInformation failed. SessionId='{sessionId}', InfoClass='{infoClass}', Win32Error='{win32Error}'");

                    return null;
                }

                // One byte or less holds at most the terminating zero, so there is no text to
                // read.
                if (buffer == IntPtr.Zero || bytesReturned <= 1)
                    return null;

                // The buffer is read as ANSI text up to its terminating zero.
                var value = Marshal.PtrToStringAnsi(buffer);

                if (string.IsNullOrWhiteSpace(value))
                    return null;

                return value.Trim();
            }
            finally
            {
                // Runs on every path, including the early returns, whenever the API handed back a
                // buffer.
                if (buffer != IntPtr.Zero)
                {
                    WTSFreeMemory(buffer);
                }
            }
        }

        #endregion

        /// <summary>
        /// Mirrors the native preshutdown info struct: a single timeout in milliseconds.
        /// </summary>
        private struct NativeServicePreShutdownInfo
        {
            public uint PreShutdownTimeout;
        }

        /// <summary>
        /// Field order matches native SERVICE_STATUS, which SetServiceStatus reads field by field;
        /// seven uints make 28 bytes.
        /// </summary>
        private struct NativeServiceStatus
        {
            public uint ServiceType;
            public uint CurrentState;
            public uint ControlsAccepted;
            public uint Win32ExitCode;
            public uint ServiceSpecificExitCode;
            public uint CheckPoint;
            public uint WaitHint;
        }

        /// <summary>
        /// Native SERVICE_STATUS_PROCESS layout: the seven status fields followed by process ID and
        /// flags. Nine uints give the 36 bytes passed as the buffer size.
        /// </summary>
        private struct NativeServiceStatusProcess
        {
            public uint ServiceType;
            public uint CurrentState;
            public uint ControlsAccepted;
            public uint Win32ExitCode;
            public uint ServiceSpecificExitCode;
            public uint CheckPoint;
            public uint WaitHint;
            public uint ProcessId;
            public uint ServiceFlags;
        }
    }
}
