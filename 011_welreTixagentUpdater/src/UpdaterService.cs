/*
 * Windows service that fills shared state in GlobalData at start and then runs three independent
 * System.Threading timers. One timer provisions and maintains the required .NET runtime every
 * minute, one checks for agent updates every five minutes after a start delay, and one passes the
 * runtime readiness flag to service monitoring every second. Each callback runs on a thread-pool
 * thread, skips the tick while the service is stopping or while its previous tick is still
 * running, and logs exceptions instead of rethrowing them. OnStop raises the stopping flag before
 * it disposes the timers.
 */
using welreTix.agent_Updater.Controller;
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Management;
using welreTix.agent_Updater.Data;

namespace welreTix.agent_Updater
{
    public class UpdaterService : ServiceBase
    {
        private UpdateController _updater;
        private NetCoreUpdateController _netCore;
        /// <summary>
        /// Held in fields so the timers stay referenced while they run; a System.Threading.Timer
        /// with no remaining reference can be garbage collected.
        /// </summary>
        private static Timer _updateTimer;
        private static Timer _serviceTimer;
        private Timer _runtimeTimer;
        /// <summary>
        /// One 0-or-1 guard flag per timer, swapped with Interlocked, so an overlapping tick of the
        /// same timer is skipped and never runs at the same time as the previous one.
        /// </summary>
        private int _runtimeChecking;
        private int _updateChecking;
        private int _serviceChecking;
        /// <summary>
        /// Volatile because the runtime timer thread writes it and the service timer thread reads
        /// it.
        /// </summary>
        private volatile bool _runtimeReady;
        private volatile bool _stopping;
        /// <summary>
        /// Stays true until the first CheckForUpdate that returns true; until then each update tick
        /// only retries that check.
        /// </summary>
        private bool _startCheck = true;
        private bool _isChecking = false;
        private IContainer components;

        public UpdaterService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The logger must exist before the unguarded logger.Info calls, and the registry values
        /// and OS facts are stored in GlobalData before the controllers and timers are created.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            //Create NLOG Logger for Updater
            GlobalData.logger = NLog.LogManager.GetCurrentClassLogger();

            //Save Download Path TO Global Vars
            GlobalData.DownloadFolder = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
            GlobalData.logger.Info("Downloadpath for MSI: " + GlobalData.DownloadFolder);

            //Read Machine GUID from registry
            GlobalData.GetDeviceIdFromLocalMachine();
            GlobalData.logger.Info("DeviceID: " + GlobalData.DeviceId.ToString());
            GlobalData.GetForceUpdateFromLocalMachine();

            //Check for Windows 10
            if (IsWindows10()) {
                GlobalData.OperationSystem = AgentOsType.Windows10;
            }
            else {
                GlobalData.OperationSystem = AgentOsType.Windows;
            }

            //Check if bitness
            GlobalData.RuntimeType = AgentRuntimeType.None;

            //64-bit
            if (Environment.Is64BitOperatingSystem)
            {
                GlobalData.RuntimeType = AgentRuntimeType.x64;
            }
            else
            {
                GlobalData.RuntimeType = AgentRuntimeType.x86;
            }

            GlobalData.logger.Info("Running OS: " + GlobalData.OperationSystem.ToString());

            _updater = new UpdateController();
            _netCore = new NetCoreUpdateController();

            int initialDelay = 0;
            // Without a forced update, the first update tick waits a random 0 to 15,000,000 ms,
            // which is up to about 250 minutes. With ForceUpdate the delay is 0 and the flag is
            // deleted from the registry, so it only affects this start.
            if (GlobalData.ForceUpdate == false)
            {
                Random rnd = new Random();
                initialDelay = rnd.Next(0, 15000000);
            }
            else
            {
                GlobalData.RemoveForceUpdateFromLocalMachine();
            }

            // Evaluated synchronously so the service timer, which first fires at once, already
            // sees the current readiness.
            _runtimeReady = _netCore.IsRequiredRuntimeInstalled();
            _runtimeTimer = new Timer(_runtimeTimer_Elapsed, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            _updateTimer = new Timer(_updateTimer_Elapsed);
            _updateTimer.Change(initialDelay, 300000);

            _serviceTimer = new Timer(_serviceTimer_Elapsed);
            _serviceTimer.Change(0, 1000);

            GlobalData.logger.Info("UpdateTimer startet: " + 300000.ToString());
        }



        /// <summary>
        /// True only if the Caption of the first Win32_OperatingSystem instance contains "Windows
        /// 10"; any other caption, an empty result or a WMI error gives false.
        /// </summary>
        private bool IsWindows10()
        {
            try{
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection information = mos.Get())
                {

                    var enumer = information.OfType<ManagementObject>();
                    if (enumer != null)
                    {
                        if (enumer.FirstOrDefault()?.GetPropertyValue("Caption").ToString()?.Contains("Windows 10") == true)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("IsWindows10: " + ex );
            }
            return false;
        }

        private void _updateTimer_Elapsed(object sender)
        {
            if (_stopping || Interlocked.Exchange(ref _updateChecking, 1) == 1) return;
            try
            {
                if (_startCheck)
                {
                    if (_updater.CheckForUpdate())
                        _startCheck = false;
                    return;
                }

                // Once the start check has succeeded, a DevPreview value takes precedence: the
                // tick installs the preview and skips the regular check, and this repeats on every
                // tick while the value is present.
                string devPreviewString = GlobalData.GetDevPreviewTimeFromLocalMachine();
                if (devPreviewString != null)
                {
                    _updater.InstallDevPreview(devPreviewString);
                    return;
                }

                // Example: if LastUpdateCheck was 3 hours 58 minutes ago, this tick does nothing
                // and a tick at least 2 minutes later runs the check; a default LastUpdateCheck
                // gives a difference far above 4 hours.
                if ((DateTime.Now - GlobalData.LastUpdateCheck).TotalHours >= 4)
                {
                    _updater.CheckForUpdate();
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Update check failed: " + ex);
            }
            finally
            {
                Interlocked.Exchange(ref _updateChecking, 0);
            }
        }

        private void _runtimeTimer_Elapsed(object state)
        {
            if (_stopping || Interlocked.Exchange(ref _runtimeChecking, 1) == 1) return;
            try
            {
                // EnsureRequiredRuntimeInstalled is retried every minute until it succeeds; after
                // that, each tick checks the installed runtime for updates instead.
                if (!_runtimeReady)
                {
                    _runtimeReady = _netCore.EnsureRequiredRuntimeInstalled();
                    if (_runtimeReady)
                        GlobalData.logger.Info("Required .NET " + 9.ToString() + " runtime is ready; worker can start.");
                }
                else
                {
                    _netCore.CheckAndUpdateRequiredRuntime();
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Runtime provisioning failed: " + ex);
            }
            finally
            {
                Interlocked.Exchange(ref _runtimeChecking, 0);
            }
        }

        private void _serviceTimer_Elapsed(object sender)
        {
            if (_stopping || Interlocked.Exchange(ref _serviceChecking, 1) == 1) return;
            try
            {
                // Runs every second with the current readiness, so the controller learns when the
                // runtime has become ready.
                _updater.CheckServices(_runtimeReady);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Service monitoring failed: " + ex);
            }
            finally
            {
                Interlocked.Exchange(ref _serviceChecking, 0);
            }
        }


        protected override void OnStop()
        {
            // Set first so that callbacks already queued or still firing return early, since
            // disposing a timer does not wait for a running callback.
            _stopping = true;
            _runtimeTimer?.Dispose();
            _updateTimer?.Dispose();
            _serviceTimer?.Dispose();
            base.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "welreTix_updater";
        }
    }
}
