/*
 * Starts the agent. Main creates the service folder and fills the static GlobalData with paths,
 * loop delays and the installed agent mode. It then builds a generic host whose container wires up
 * the agent's services and hosted background loops, reads the environment and SNMP settings from
 * the host configuration, and creates the REST clients and server connection through InitClient.
 * GlobalData is the state all of these share, so order matters: paths and delays are set before
 * the host is built and before any service first resolves, and InitClient runs after
 * GlobalData.logger is assigned. Finally the host runs either directly or wrapped as a Windows
 * service.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Helper.DependencyInjection;
using ZTD.Services;
using welreTix.netcore.WebAPI;

using NLog;

using welreTix.netcore.Controller.DownloadPackageController;
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.agent_WorkerService.BackgroudServices.Helpers;
using Microsoft.Extensions.Configuration;
using welreTix.netcore.Events;
using welreTix.netcore.Interfaces;
using welreTix.netcore;
using welreTix.netcore.Controller.Gateway;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.Interfaces.Gateway;
using welreTix.agent_WorkerService.BackgroudServices;
using Lww.Application;
using Lww.Core.Abstractions;
using Lww.Core.Models;
using Lww.Infrastructure.Commands;
using Lww.Infrastructure.Firewall;
using Lww.Worker;
using welreTix.netcore.Controller.ProcessService;
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using NLog.Extensions.Logging;
using System.ServiceProcess;

namespace welreTix.agent_WorkerService
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // The logger is configured from NLog.config before anything else, so a failure
            // anywhere in startup, including host building, reaches the catch below.
            var logger = NLog.LogManager.Setup().LoadConfigurationFromFile("NLog.config").GetCurrentClassLogger();
            try
            {
                logger.Info("welreTix.Agent Init started");
                GlobalData.ServiceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity");
                if (!Directory.Exists(GlobalData.ServiceFolder))
                {
                    // The subdirectory is created on the CommonApplicationData parent, which
                    // yields the same path as ServiceFolder above.
                    var dic = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    dic.CreateSubdirectory("ServiceSecurity");
                    // SC_Assignment.json is written only when the folder itself is new; if the
                    // folder exists without the file, nothing here creates it.
                    File.WriteAllText(Path.Combine(GlobalData.ServiceFolder, "SC_Assignment.json"), "{ \"Retailer\": \"00000000-0000-0000-0000-000000000000\", \"Customer\": \"00000000-0000-0000-0000-000000000000\"}");
                    logger.Info("ServiceSecurity folder created.");
                }

                if (!OperatingSystem.IsWindows())
                {
                    // This runs before the host is built, so every path is already in GlobalData
                    // when a service first resolves and reads it.
                    SetLinuxPaths();
                }
                // On any platform this falls back to FullControle when the registry gives no
                // usable value.
                GlobalData.CurrentAgentDeviceMode = GetCurrentInstalledMsiMode(logger);
                GlobalData.TickTaskDelay = 10000;
                // This is the only Running flag set true here; the report, event, deployment,
                // monitoring, website and interval flags all start false.
                GlobalData.TickTaskRunning = true;
                GlobalData.ReportTaskDelay = 10 * 1000; // 10 seconds
                GlobalData.ReportTaskRunning = false;
                // ReceiverFlag is read as GlobalData already holds it. For example,
                // Only_DEPLOYMENTS gives the event loop 30 s but the deployment loop 1 s, while
                // EVENTS_And_DEPLOYMENTS_Only gives both 1 s.
                if (GlobalData.ReceiverFlag == HubInitState.EVENTS_And_DEPLOYMENTS_Only || GlobalData.ReceiverFlag == HubInitState.Only_DEVENTS)
                {                   
                    GlobalData.EventTaskDelay = 1 * 1000; // 1 seconds
                }
                else
                {
                    GlobalData.EventTaskDelay = 30 * 1000; // 30 seconds
                }
                GlobalData.EventTaskRunning = false;
                // The deployment delay checks Only_DEPLOYMENTS, the event delay above Only_DEVENTS;
                // each loop gets the fast 1 second rate when the flag names its own kind or both.
                if (GlobalData.ReceiverFlag == HubInitState.EVENTS_And_DEPLOYMENTS_Only || GlobalData.ReceiverFlag == HubInitState.Only_DEPLOYMENTS)
                {
                    GlobalData.DeploymentTaskDelay = 1 * 1000; // 1 seconds
                }
                else
                {
                    GlobalData.DeploymentTaskDelay = 60 * 1000; // 60 seconds
                }
              
                GlobalData.DeploymentTaskRunning = false;
                // TotalMilliseconds is a double, so it is cast to int: 5 min is 300000, 4 h is
                // 14400000 and 8 h is 28800000 ms, all well inside int range.
                GlobalData.GatewayFilesTaskDelay = (int)TimeSpan.FromMinutes(5).TotalMilliseconds; // check repository every 5 minutes for Gateway files updates...
                GlobalData.ZtdTaskDelay = (int)TimeSpan.FromHours(4).TotalMilliseconds; // check repository every 4 hours for ztd updates...
                GlobalData.IsoCreatorTaskDelay = (int)TimeSpan.FromHours(8).TotalMilliseconds; // check repository every 8 hours for update files..
                GlobalData.DeploymentMonitoringTaskDelay = 60000;//60s
                GlobalData.DeploymentMonitoringTaskRunning = false;
                // 300000 ms is the same 5 minutes as the gateway files delay.
                GlobalData.WebsiteTaskDelay = 300000;//5min
                GlobalData.WebsiteTaskRunning = false;
                GlobalData.IntervalTaskDelay = 10000;//10s
                GlobalData.IntervalTaskRunning = false;

                GlobalData.LastEventLookup = DateTimeOffset.Now;
                logger.Info("welreTix.Agent Init finished");
                // The using declaration disposes the host when Main leaves the try, which is after
                // RunAsync or ServiceBase.Run returns.
                using var host = CreateHostBuilder(args).Build();

                // The backend environment is the host's setting "Enviroment" (environment variable
                // or --Enviroment Local|Preview|Productiv|Test); without it the agent stays on Preview.
                if (System.Enum.TryParse(host.Services.GetRequiredService<IConfiguration>()["Enviroment"], true, out EnviromentState enviroment))
                {
                    // With ignoreCase, names match in any case, and Enum.TryParse also accepts a
                    // numeric string such as "7", which yields that value even if no member has
                    // it.
                    GlobalData.CurrentEnviroment = enviroment;
                }
                logger.Info("welreTix.Agent Env : " + GlobalData.CurrentEnviroment.ToString());
                // IPAddress.TryParse returns false for a missing (null) setting or a non-address,
                // and GlobalData then keeps the value it already had.
                if (System.Net.IPAddress.TryParse(host.Services.GetRequiredService<IConfiguration>()["SnmpDiscoveryAddress"], out var snmpDiscoveryAddress))
                {
                    GlobalData.SnmpDiscoveryAddress = snmpDiscoveryAddress;
                }

                // assign logger
                GlobalData.logger = host.Services.GetRequiredService<ILogger<GlobalData>>();

                // The loggers come from the built host's container, so the REST clients and the
                // connection log through NLog like the hosted services.
                await InitClient(
                    host.Services.GetRequiredService<ILogger<ConnectionsMediator>>(),
                    host.Services.GetRequiredService<ILogger<HardwareRestClient>>(),
                    host.Services.GetRequiredService<ILogger<welretixRestClient>>(),
                    host.Services.GetRequiredService<ILogger<RemoteRestClient>>()
                );

                // Only an interactive run with a debugger attached runs as a console host;
                // otherwise ServiceBase.Run expects a service control manager start. Off Windows
                // there is no service control manager: the host runs directly.
                if ((Environment.UserInteractive && System.Diagnostics.Debugger.IsAttached) || !OperatingSystem.IsWindows())
                {
                    // RunAsync starts all hosted services and returns only after the host shuts
                    // down, for example on Ctrl+C or SIGTERM.
                    await host.RunAsync();
                }
                else
                {
                    // ServiceBase.Run blocks until the service control manager stops the service;
                    // AgentWorkerService receives the already built host.
                    ServiceBase.Run(new AgentWorkerService(host, host.Services.GetRequiredService<ILogger<AgentWorkerService>>()));
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown so the process ends with a failure, and the
                // finally block still flushes NLog.
                logger.Error(exception, "Stopped program because of exception");
                throw;
            }
            finally
            {
                NLog.LogManager.Shutdown();
            }
        }

        /// <summary>
        /// The agent's host: NLog logging, the services and the hosted services of the agent.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // CreateDefaultBuilder reads appsettings files, environment variables and command-line
            // arguments, which is how "Enviroment" and "SnmpDiscoveryAddress" reach IConfiguration
            // in Main.
            return Host
                    .CreateDefaultBuilder(args)
                    .ConfigureLogging(logging =>
                    {
                        // Clearing the default console, debug and event log providers leaves NLog
                        // as the only logging output.
                        logging.ClearProviders();
                        logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information); // Minimum log level
                        logging.AddNLog(); // NLog adapter for .NET 8/9
                    })
                    .ConfigureServices((_, services) =>
                    {
                        // RustDesk HttpClient with named client
                        services
                            .AddHttpClient("rustdesk")
                            .ConfigureHttpClient(c =>
                            {
                                // The same named client, with this 10 minute timeout, is also
                                // handed to the download package controllers below.
                                c.Timeout = TimeSpan.FromMinutes(10);
                            });

                        services.addDependencyInjection();
                        services.AddSingleton<IDataCore, DataCore>();


                        services.AddSingleton<ICommandRunner, CommandRunner>();

                        // MultiInstanceProcessService is registered once by its concrete type, and
                        // each of the three interfaces forwards to it, so all of them share one
                        // instance instead of getting three.
                        services.AddSingleton<MultiInstanceProcessService>();
                        services.AddSingleton<IMultiInstanceProcessService>(sp => sp.GetRequiredService<MultiInstanceProcessService>());
                        services.AddSingleton<ITrackedProcessService>(sp => sp.GetRequiredService<MultiInstanceProcessService>());
                        services.AddSingleton<IProcessLaunchModeService>(sp => sp.GetRequiredService<MultiInstanceProcessService>());
                        // The JSON path uses GlobalData.PATH_AGENT_DEPLOYMENTS at first
                        // resolve, after startup has set GlobalData.
                        services.AddSingleton<IManagedProcessStore>(sp => new JsonManagedProcessStore(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "managed-processes.json"), sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<JsonManagedProcessStore>>()));
                        services.AddSingleton<ManagedProcessSupervisor>();
                        // The hosted service is resolved from the singleton, so code that injects
                        // ManagedProcessSupervisor gets the instance the host starts and stops.
                        services.AddHostedService(sp => sp.GetRequiredService<ManagedProcessSupervisor>());

                        // Registering a ready-made instance means every consumer of
                        // ManagedProcessOptions shares exactly these four values.
                        services.AddSingleton(new welreTix.netcore.Controller.ProcessService.MultiInstanceProcess.ManagedProcessOptions
                        {
                            MonitorInterval = TimeSpan.FromSeconds(2),
                            CleanupTimeout = TimeSpan.FromSeconds(20),
                            RestartWindow = TimeSpan.FromMinutes(1),
                            MaxRestarts = 5
                        });
                        services.AddSingleton<lww.ILwwWorker, LwwWorker>();
                        services.AddSingleton<ZTDAssetService>();
                        services.AddSingleton<ZTDArgumentBuilder>();
                        services.AddSingleton<IZtdService, ZTDController>();
                        services.AddSingleton<IDeviceInfo, DeviceInfo_Windows>();
                        services.AddSingleton<IFileClient, FileWindows>();

                        services.AddSingleton<welreTix.agent_WorkerService.BackgroudServices.Helpers.IBluetoothButtonConnection, welreTix.agent_WorkerService.BackgroudServices.Helpers.BluetoothButtonConnection_Windows>();
                        services.AddSingleton<welreTix.agent_WorkerService.BackgroudServices.Helpers.IKeypadConnection, welreTix.agent_WorkerService.BackgroudServices.Helpers.KeypadConnection_Windows>();
                        services.AddSingleton<IDownloadPackageController, DownloadPackageController_Windows>();
                        services.AddSingleton<IFirewallService, WindowsFirewallService>();
                        services.AddSingleton<IGatewayFilesController, GatewayFilesController>();
                        services.AddSingleton<IisoCreatorController, ISOCreatorController>();
                        services.AddSingleton<IZtdHelper, ZtdHelper>();
                        services.AddSingleton<ITimeTrackingHelper, TimeTrackingHelper>();
                        services.AddSingleton<lww.ILwwWorker, LwwWorker>();
                        services.AddSingleton<IGatewayHelper, GatewayHelper>();
                        services.AddSingleton<IDeviceInfo_Core, DeviceInfo_Core>();
                        services.AddSingleton<IActionButtonHelper, ActionButtonHelper>();
                        services.AddSingleton<IDeviceTaskEvents_Core, DeviceTaskEvents_Core>();
                        services.AddSingleton<ILwwDeploymentService, LwwDeploymentService>();
                        services.AddSingleton<ILwwRequestFactory, LwwRequestFactory>();
                        // The host starts hosted services in registration order, by default one
                        // after another, and stops them in reverse order;
                        // ManagedProcessSupervisor, registered above, starts before these.
                        services.AddHostedService<CleanupHostedService>();
                        services.AddHostedService<MainTickService>();
                        services.AddHostedService<HeartBeatService>();
                        services.AddHostedService<ReportTickService>();
                        services.AddHostedService<IntervalLoopService>();
                        services.AddHostedService<CheckForDeviceEventsService>();
                        services.AddHostedService<CheckForDeploymentsService>();
                        services.AddHostedService<CheckForTimedRollbackDeploymentsService>();
                        services.AddHostedService<ActionButtonService>();
                        services.AddHostedService<WebsiteWatcherService>();
                        services.AddHostedService<GatewayWorkerService>();
                        services.AddHostedService<TimeTrackingService>();
                        services.AddHostedService<MonitorDeploymentsService>();
                        services.AddHostedService<GCIntervalLoopService>();
                        services.AddHostedService<BasicDeviceWatcherService>();

                        // A factory is used so the controller gets the "rustdesk" named client
                        // from IHttpClientFactory; being a singleton, it keeps that one HttpClient
                        // for the process lifetime.
                        services.AddSingleton<IRustDeskController>(sp =>
                        {
                            var http = sp
                                .GetRequiredService<IHttpClientFactory>()
                                .CreateClient("rustdesk");

                            var logger = sp.GetRequiredService<ILogger<RustDeskController_Windows>>();

                            return new RustDeskController_Windows(http, logger);
                        });
                        // This registration follows the type registration of
                        // IDownloadPackageController above, so a single resolve gets this
                        // factory-built instance with the named client.
                        services.AddSingleton<IDownloadPackageController>(sp =>
                        {
                            var http = sp
                                .GetRequiredService<IHttpClientFactory>()
                                .CreateClient("rustdesk");

                            var logger = sp.GetRequiredService<ILogger<DownloadPackageController_Windows>>();
                            return new DownloadPackageController_Windows(http, logger);
                        });

                        // Off Windows the Linux implementations stand in for the Windows ones (for a
                        // single resolve the last registration wins).
                        if (!OperatingSystem.IsWindows())
                        {
                            services.AddLinuxFunctionCoreServices();
                            services.AddSingleton<IDeviceInfo, DeviceInfo_Linux>();
                            services.AddSingleton<IFileClient, FileLinux>();
                            services.AddSingleton<IBluetoothButtonConnection, BluetoothButtonConnection_Linux>();
                            services.AddSingleton<IKeypadConnection, KeypadConnection_Linux>();
                            // On Linux this third IDownloadPackageController registration is the
                            // last one, so a single resolve gets the Linux controller with the
                            // same named client.
                            services.AddSingleton<IDownloadPackageController>(sp =>
                            {
                                var http = sp
                                    .GetRequiredService<IHttpClientFactory>()
                                    .CreateClient("rustdesk");

                                var logger = sp.GetRequiredService<ILogger<DownloadPackageController_Linux>>();
                                return new DownloadPackageController_Linux(http, logger);
                            });
                        }
                    });
        }

        /// <summary>
        /// GlobalData sets the agent's paths on Windows only; elsewhere they take the same layout:
        /// the agent's own files next to the executable, its data in the service folder.
        /// </summary>
        internal static void SetLinuxPaths()
        {
            // AppContext.BaseDirectory is the folder holding the application's assemblies and ends
            // with a directory separator.
            GlobalData.PATH_AGENT_HOME = AppContext.BaseDirectory;
            // Because deployments share the service folder, data files such as
            // LocalDeviceCache.json sit directly in ServiceFolder, while PowerStates.xml,
            // LocalSoftware.xml, LocalHardware.xml, the remote dll, tdt and tools sit next to the
            // executable.
            GlobalData.PATH_AGENT_DEPLOYMENTS = GlobalData.ServiceFolder;
            GlobalData.PATH_AGENT_PNPDATA = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "PnPDeviceLocalData.xml");
            GlobalData.PATH_AGENT_LOCALCACHE = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "LocalDeviceCache.json");
            GlobalData.PATH_AGENT_POWERSTATES = Path.Combine(GlobalData.PATH_AGENT_HOME, "PowerStates.xml");
            GlobalData.PATH_AGENT_POWEREVENTS = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "PowerEvents.xml");
            GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "LocalTimedDeploymentMapping.xml");
            GlobalData.PATH_AGENT_MONITOREDDEPLOYMENTS = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "monitored_deployments.json");
            GlobalData.PATH_AGENT_LASTWINDOWSUPDATES = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "lastwindowsupdates.json");
            GlobalData.PATH_AGENT_LASTLOOKUP = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "LastLookUp.txt");
            GlobalData.PATH_AGENT_PROCESSMONITORING = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "LocalProcessMonitoring.xml");
            GlobalData.PATH_AGENT_SOFTWARE = Path.Combine(GlobalData.PATH_AGENT_HOME, "LocalSoftware.xml");
            GlobalData.PATH_AGENT_HARDWARE = Path.Combine(GlobalData.PATH_AGENT_HOME, "LocalHardware.xml");
            GlobalData.PATH_AGENT_SENDEDERRORLOGS = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "DeviceErrorLogsSended.xml");
            GlobalData.PATH_AGENT_REMOTE = Path.Combine(GlobalData.PATH_AGENT_HOME, "welreTix.remote.dll");
            GlobalData.PATH_AGENT_TDT = Path.Combine(GlobalData.PATH_AGENT_HOME, "tdt");
            GlobalData.PATH_AGENT_TOOLS = Path.Combine(GlobalData.PATH_AGENT_HOME, "tools");
            // The lines from here on build a tree, and each one combines a path set just above it,
            // for example PROVIDE, then PROVIDE/SHARED, then SHARED/ZTD and finally ZTD/DRIVERS,
            // so their order must be kept.
            GlobalData.PATH_AGENT_PROVIDE = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "WELRETIX_gateway_files");
            GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "ISOCreator");
            GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "zero-touch-deployment");
            GlobalData.PATH_AGENT_DEPLOYMENTS_GATEWAYFILES = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "gateway");
            GlobalData.PATH_AGENT_PROVIDE_SHARE = Path.Combine(GlobalData.PATH_AGENT_PROVIDE, "SHARED");
            GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE, "FILES");
            GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE, "ZTD");
            GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD_DRIVERS = Path.Combine(GlobalData.PATH_AGENT_PROVIDE_SHARE_ZTD, "DRIVERS");
            GlobalData.PATH_AGENT_PROVIDE_DROPZONE_ZTD = Path.Combine(GlobalData.PATH_AGENT_PROVIDE, "DROPZONE", "ZTD");
        }

        /// <summary>
        /// The three REST clients and the connection are stored in GlobalData rather than returned.
        /// Main passes no token, so the default token is handed to every ConnectionsMediator
        /// created here.
        /// </summary>
        internal static async Task InitClient(Microsoft.Extensions.Logging.ILogger<ConnectionsMediator> logger, ILogger<HardwareRestClient> hardwareLogger, ILogger<welretixRestClient> zalriZaLogger, ILogger<RemoteRestClient> remoteLogger, CancellationToken cancellationToken = default)
        {
            GlobalData.hardwareRestClient = new HardwareRestClient(hardwareLogger);
            GlobalData.welretixRestClient = new welretixRestClient(zalriZaLogger);
            GlobalData.remoteRestClient = new RemoteRestClient(remoteLogger);

            GlobalData.Connection = new ConnectionsMediator(logger, cancellationToken, 80);
            // On a gateway the mediator is created but not initialised here.
            if (!GlobalData.IsGateway)
            {
                await GlobalData.Connection.Init();
            }

            // now add event for change in gateway file so we can re-init client.
            GlobalData.GatewayAdded += async (object e, EventArgs a) =>
            {
                // The sender must be a boxed bool; if it is false, the null check is skipped.
                // Because InitClient always assigns Connection above, a new mediator is created
                // only after Connection has been set back to null.
                if ((bool)e && GlobalData.Connection == null)
                {
                    GlobalData.Connection = new ConnectionsMediator(logger, cancellationToken, 80);
                    await GlobalData.Connection.Init();
                }
            };
        }

        /// <summary>
        /// Reads VersionX under HKEY_USERS\.DEFAULT\Software\ServiceClient. Both a DWORD and a
        /// numeric string pass through ToString and int.TryParse; for example, "2" gives
        /// (AgentMode)2, because Enum.ToObject does not check that the value is defined.
        /// </summary>
        private static AgentMode GetCurrentInstalledMsiMode(NLog.Logger logger)
        {
            try
            {
                // Each ?. step yields null when a subkey is missing, so a missing key at any level
                // leads to the fallback below.
                Microsoft.Win32.RegistryKey? l_Rsk2 = Microsoft.Win32.Registry.Users.OpenSubKey(@".DEFAULT")?.OpenSubKey(@"Software")?.OpenSubKey(@"ServiceClient");
                if (l_Rsk2 != null)
                {
                    string? versionStr = l_Rsk2.GetValue("VersionX")?.ToString();
                    if (int.TryParse(versionStr, out int versionXKey))
                    {
                        return (AgentMode)Enum.ToObject(typeof(AgentMode), versionXKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Off Windows the registry API throws PlatformNotSupportedException, so on Linux
                // this logs an error and the method returns FullControle.
                logger.Error("GetCurrentInstalledAgentMode: " + ex.Message);
            }
            return AgentMode.FullControle;
        }
    }
}
