/*
 * Detects which RAID controller families are present on a Windows host, registers one controller
 * object per detected family, and then passes update and monitor calls on to those objects.
 * InitGlobalRaidController runs detection in a fixed order. A WMI query for Smart Array
 * controllers runs first and stops everything else if it finds one. ARCConf-based detection
 * follows, with a WMI fallback, and StorCLI-based detection runs last. Both external tools run
 * through ExecuteDetectionTool, which returns an empty string on any failure or timeout, so a tool
 * error reads as "controller not present". Every registered controller receives the same logger
 * and the same RaidControllerStateCache, which InvalidateRaidUpdateCache clears for all of them at
 * once. Update and monitor calls made before initialization see an empty list and do nothing.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;

using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.RaidController
{
    /// <summary>
    /// Global RAID controller manager 
    /// - Initialized once at application startup
    /// - Owns all iRaidControllerX instances
    /// - Owns the shared RaidControllerStateCache
    /// </summary>
    public class GlobalRaidController
    {
        /// <summary>
        /// Handed to every registered controller as well. The static HasHpSmartArrayController
        /// cannot use it and logs through GlobalData.logger instead.
        /// </summary>
        private readonly ILogger<object> _logger;

        /// <summary>
        /// A single instance is created here and passed to each controller constructor, so clearing
        /// it affects every registered controller together.
        /// </summary>
        private readonly RaidControllerStateCache _raidStateCache;
        /// <summary>
        /// Filled in detection order, ARCConf family before StorCLI, and
        /// UpdateAllRaidControllerData and MonitorAllRaidControllerData walk it in that same order.
        /// </summary>
        public List<IRaidController> _raidControllers { get; set; }
        /// <summary>
        /// Set to true both after a normal detection pass and when a Smart Array is found. Only an
        /// exception during detection leaves it false, which lets a later call retry.
        /// </summary>
        public bool IsInitialized
        {
            get; private set;
        }
        /// <summary>
        /// Converted to 30000 milliseconds for Process.WaitForExit.
        /// </summary>
        private static readonly TimeSpan _toolDetectionTimeout = TimeSpan.FromSeconds(30);

        public GlobalRaidController(ILogger<object> logger)
        {
            _logger = logger;
            _raidStateCache = new RaidControllerStateCache();
            _raidControllers = new List<IRaidController>();
        }

        /// <summary>
        /// Returns true when detection completes, even with zero controllers, or when it already
        /// ran. Returns false when a Smart Array is found or detection throws. After a Smart Array
        /// result, a second call returns true through the early exit below.
        /// </summary>
        public bool InitGlobalRaidController()
        {
            if (IsInitialized)
            {
                _logger.LogDebug("GlobalRaidController: Already initialized.");
                return true;
            }

            // Rebuilt so that a retry after a failed pass does not keep controllers added before
            // the exception.
            _raidControllers = new List<IRaidController>();

            try
            {
                /*
                 * Reason: COMPAQ: Smart Array P410
                 */
                if (HasHpSmartArrayController())
                {
                    // Neither ARCConf nor StorCLI detection runs on this path. The list stays
                    // empty, so every later update or monitor call returns immediately.
                    _logger.LogInformation("GlobalRaidController: HP/HPE Smart Array controller detected. StorCLI/Adaptec initialization skipped.");
                    IsInitialized = true;
                    return false;
                }

                // Add Adaptec RAID contrller, if detected on system
                if (HasAdaptecController())
                {
                    // The two checks are independent, so both families can be registered on the
                    // same host.
                    _raidControllers.Add(new AdaptecRaidController(_logger, _raidStateCache));
                    _logger.LogInformation("GlobalRaidController: AdaptecRaidController registered.");
                }

                // Add StorCLI RAID contrller, if detected on system
                if (HasStorCliController())
                {
                    _raidControllers.Add(new StorCliRaidController(_logger, _raidStateCache));
                    _logger.LogInformation("GlobalRaidController: StorCliRaidController registered.");
                }


                // Set before the summary log, which takes its names from
                // GetRegisteredControllerNames.
                IsInitialized = true;
                if (_raidControllers.Count == 0)
                {
                    _logger.LogInformation("GlobalRaidController: No supported RAID controller detected.");
                }
                else
                {
                    _logger.LogInformation(
                        "GlobalRaidController: Initialization finished. RegisteredControllers: {ControllerCount}, Controllers: {Controllers}",
                        _raidControllers.Count,
                        string.Join(", ", GetRegisteredControllerNames()));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Left false so the next InitGlobalRaidController call runs detection again
                // instead of taking the early exit.
                IsInitialized = false;
                _logger.LogError(ex, "GlobalRaidController: Initialization failed.");
                return false;
            }
        }

        /// <summary>
        /// Detects an Adaptec RAID controller.
        /// Prefer ARCConf LIST when available, because it directly detects Adaptec/Microchip ARC controllers.
        /// Fallback to WMI SCSI controller detection.
        /// </summary>
        private bool HasAdaptecController()
        {
            // The method falls through to the WMI check when ARCConf is missing, prints nothing,
            // prints output that matches neither pattern, or throws. It returns directly only when
            // the output matches one of the two patterns.
            try
            {
                string arcconfPath = FindArcconfExecutable();
                if (!string.IsNullOrWhiteSpace(arcconfPath))
                {
                    _logger.LogInformation("GlobalRaidController: Checking ARCConf. Path: {Path}", arcconfPath);

                    string output = ExecuteDetectionTool(arcconfPath, "LIST", out int? exitCode);
                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        // Example: a line "Controllers found: 2" gives a count of 2 and returns
                        // true. "Controllers found: 0" returns false at once, and WMI is not
                        // consulted.
                        Match match = Regex.Match(
                           output,
                           @"Controllers\s+found\s*:\s*(?<count>\d+)",
                           RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                        if (match.Success && int.TryParse(match.Groups["count"].Value, out int controllerCount))
                        {
                            _logger.LogInformation("GlobalRaidController: ARCConf detected {ControllerCount} controller(s).", controllerCount);
                            return controllerCount > 0;
                        }

                        // Multiline pattern for output without the counter. It matches any line
                        // that starts with "Controller 1" or "Controller #1".
                        if (Regex.IsMatch(output, @"(?im)^\s*Controller\s+(?:#\s*)?\d+"))
                        {
                            _logger.LogInformation("GlobalRaidController: ARCConf controller entry detected.");
                            return true;
                        }

                        _logger.LogInformation(
                            "GlobalRaidController: ARCConf did not return a recognizable controller list. ExitCode: {ExitCode}. Falling back to WMI.",
                            exitCode);
                    }
                }
                else
                {
                    _logger.LogDebug("GlobalRaidController: ARCConf executable not found. Falling back to WMI.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GlobalRaidController: ARCConf detection failed. Falling back to WMI.");
            }

            // Reached on every path that did not return a definite ARCConf answer above.
            return HasAdaptecControllerViaWmi();
        }

        /// <summary>
        /// Fallback detection for Adaptec RAID controllers through WMI.
        /// </summary>
        private bool HasAdaptecControllerViaWmi()
        {
            try
            {
                // Uses the same Win32_SCSIController query as HasHpSmartArrayController, but
                // matches the rows against different names.
                using var searcher = new System.Management.ManagementObjectSearcher(
                    "root\\CIMV2",
                    "SELECT Name, Manufacturer, Description FROM Win32_SCSIController");

                // Returns on the first matching controller. Each ManagementObject is disposed by
                // the inner using, including when the loop returns early.
                foreach (System.Management.ManagementObject controller in searcher.Get())
                {
                    using (controller)
                    {
                        string name = controller["Name"]?.ToString()?.Trim() ?? string.Empty;
                        string manufacturer = controller["Manufacturer"]?.ToString()?.Trim() ?? string.Empty;
                        string description = controller["Description"]?.ToString()?.Trim() ?? string.Empty;
                        // The three fields are joined so that one substring check covers a keyword
                        // that appears in any of them. Missing fields become empty strings and
                        // only add spaces.
                        string combinedController = $"{manufacturer} {name} {description}";

                        _logger.LogInformation(
                            "GlobalRaidController: SCSI controller detected. Manufacturer: {Manufacturer}, Name: {Name}, Description: {Description}",
                            manufacturer,
                            name,
                            description);

                        // Every controller found is logged first, so the log shows non-matching
                        // devices as well.
                        if (IsAdaptecControllerName(combinedController))
                        {
                            _logger.LogInformation(
                                "GlobalRaidController: Adaptec/Microchip controller detected via WMI. {Controller}",
                                combinedController);

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GlobalRaidController: Adaptec WMI detection failed.");
            }

            return false;
        }

        /// <summary>
        /// Checks whether a controller name matches known Adaptec/Microchip ARC controller strings.
        /// </summary>
        private bool IsAdaptecControllerName(string value)
        {
            // Guards against an all-blank input. The combined string always contains two spaces,
            // so it is caught here only when all three fields are blank.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Any one of these four keywords matches on its own, in any letter case.
            if (ContainsIgnoreCase(value, "Adaptec") ||
                ContainsIgnoreCase(value, "SmartRAID") ||
                ContainsIgnoreCase(value, "SmartHBA") ||
                ContainsIgnoreCase(value, "AACRAID"))
            {
                return true;
            }

            // The vendor name alone is not enough and needs "RAID" somewhere in the same string.
            // Example: "Microchip SAS HBA" returns false, while "Microchip RAID Adapter" returns
            // true.
            if (ContainsIgnoreCase(value, "Microchip") &&
                ContainsIgnoreCase(value, "RAID"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detects a StorCLI supported RAID controller.
        /// StorCLI currently supports SAS2/SAS3/SAS4 MegaRAID controller models.
        /// </summary>
        private bool HasStorCliController()
        {
            // Only this one fixed file name is checked, with no wildcard search as for ARCConf and
            // no WMI fallback. A missing file means StorCLI is never registered.
            string storCliPath = Path.Combine(GlobalData.PATH_AGENT_TOOLS, "storcli64.exe");
            if (!File.Exists(storCliPath))
            {
                _logger.LogDebug(
                    "GlobalRaidController: StorCLI executable not found. Path: {Path}",
                    storCliPath);

                return false;
            }

            try
            {
                // Runs the tool's "show" command and parses the summary it prints.
                string output = ExecuteDetectionTool(storCliPath, "show", out int? exitCode);
                if (string.IsNullOrWhiteSpace(output))
                {
                    _logger.LogInformation(
                        "GlobalRaidController: StorCLI returned no output. ExitCode: {ExitCode}",
                        exitCode);

                    return false;
                }

                // Example: "Number of Controllers = 1" returns true, while "Number of Controllers
                // = 0" returns false without trying the table parser below.
                Match match = Regex.Match(
                    output,
                    @"Number\s+of\s+Controllers\s*=\s*(?<count>\d+)",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                if (match.Success && int.TryParse(match.Groups["count"].Value, out int controllerCount))
                {
                    _logger.LogInformation(
                        "GlobalRaidController: StorCLI detected {ControllerCount} controller(s).",
                        controllerCount);

                    return controllerCount > 0;
                }

                // Fallback: if StorCLI produced controller output but not the expected counter line,
                // try the existing parser before assuming that no controller is available.
                List<DeviceRaidControllerDto> parsedControllers = StorCliRaidController.ParseRaidControllerInfo(output);
                // The null check guards against the parser returning null instead of an empty
                // list.
                if (parsedControllers != null && parsedControllers.Count > 0)
                {
                    _logger.LogInformation(
                        "GlobalRaidController: StorCLI detected {ControllerCount} controller(s) through controller table parsing.",
                        parsedControllers.Count);

                    return true;
                }

                _logger.LogInformation(
                    "GlobalRaidController: StorCLI executable is available, but no supported controller was detected. ExitCode: {ExitCode}",
                    exitCode);

                return false;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GlobalRaidController: StorCLI detection failed.");
                return false;
            }
        }

        /// <summary>
        /// Searches for ARCConf executable in the configured tools path.
        /// Supports arcconf.exe, arcconf64.exe and version-specific filenames like arcconf664.exe.
        /// </summary>
        private string FindArcconfExecutable()
        {
            try
            {
                // An empty string returned from here is what HasAdaptecController treats as
                // "ARCConf not found".
                if (string.IsNullOrWhiteSpace(GlobalData.PATH_AGENT_TOOLS) ||
                    !Directory.Exists(GlobalData.PATH_AGENT_TOOLS))
                {
                    return string.Empty;
                }

                // The fixed names are tried first, in this order, so "arcconf.exe" wins over
                // "arcconf64.exe" when both exist.
                string[] preferredNames =
                {
                    "arcconf.exe",
                    "arcconf64.exe"
                };

                foreach (string preferredName in preferredNames)
                {
                    string preferredPath = Path.Combine(GlobalData.PATH_AGENT_TOOLS, preferredName);
                    if (File.Exists(preferredPath))
                    {
                        return preferredPath;
                    }
                }

                // Covers names such as arcconf664.exe. When several match, the first entry
                // returned is used, and Directory.GetFiles does not promise any order.
                string[] arcconfFiles = Directory.GetFiles(
                    GlobalData.PATH_AGENT_TOOLS,
                    "arcconf*.exe",
                    SearchOption.TopDirectoryOnly);

                if (arcconfFiles.Length > 0)
                {
                    return arcconfFiles[0];
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GlobalRaidController: Failed to search for ARCConf executable.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Starts an external RAID detection tool and returns its standard output.
        /// Returns an empty string when the executable cannot be started or does not exist.
        /// </summary>
        private string ExecuteDetectionTool(string executable, string arguments, out int? exitCode)
        {
            // Stays null unless the process is started and exits within the timeout. Callers only
            // log this value.
            exitCode = null;

            // Returns early for a blank path or a missing file, so callers can pass the possibly
            // empty result of FindArcconfExecutable straight in.
            if (string.IsNullOrWhiteSpace(executable) || !File.Exists(executable))
            {
                return string.Empty;
            }

            try
            {
                // Redirecting both streams requires UseShellExecute = false. The working directory
                // is the tool's own folder, so the tool runs from its install location.
                var startInfo = new ProcessStartInfo
                {
                    FileName = executable,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(executable)
                };

                using var process = new Process { StartInfo = startInfo };

                _logger.LogDebug(
                    "GlobalRaidController: Executing RAID detection tool. Executable: {Executable}, Arguments: {Arguments}",
                    executable,
                    arguments);

                if (!process.Start())
                {
                    _logger.LogWarning("GlobalRaidController: Process.Start returned false. Executable: {Executable}", executable);
                    return string.Empty;
                }

                // Captured right after start so the timeout and kill logs can name the process.
                int processId = process.Id;

                // Read stdout/stderr asynchronously to avoid deadlocks when the tool writes a lot of output.
                Task<string> stdOutReadTask = process.StandardOutput.ReadToEndAsync();
                // Both reads start before the wait. Waiting first could block on a full pipe
                // buffer, and the tool would never exit.
                Task<string> stdErrReadTask = process.StandardError.ReadToEndAsync();

                // WaitForExit returns false once the 30 seconds pass while the process is still
                // running.
                if (!process.WaitForExit((int)_toolDetectionTimeout.TotalMilliseconds))
                {
                    _logger.LogWarning(
                        "GlobalRaidController: RAID detection tool timed out. Executable: {Executable}, Arguments: {Arguments}, PID: {ProcessId}",
                        executable,
                        arguments,
                        processId);

                    try
                    {
                        if (!process.HasExited)
                        {
                            // Passing true terminates the whole process tree, including any child
                            // processes the tool started.
                            process.Kill(true);
                        }
                    }
                    catch (Exception killEx)
                    {
                        _logger.LogWarning(killEx, "GlobalRaidController: Failed to terminate RAID detection tool. PID: {ProcessId}", processId);
                    }

                    try
                    {
                        // Gives the kill up to 5 seconds to complete. Any partial output is
                        // discarded, an empty string is returned, and exitCode stays null.
                        process.WaitForExit(5000);
                    }
                    catch
                    {
                        // Ignore cleanup errors after timeout.
                    }

                    return string.Empty;
                }

                // The process has exited, so both read tasks finish shortly. Blocking on them is
                // acceptable because this method is synchronous.
                string output = stdOutReadTask.GetAwaiter().GetResult();
                string error = stdErrReadTask.GetAwaiter().GetResult();
                // The exit code is recorded but does not decide success. Output from a non-zero
                // exit is still returned and parsed.
                exitCode = process.ExitCode;

                // Stderr is only logged at debug level and truncated by LimitLogText, and it never
                // affects the result.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    _logger.LogDebug(
                        "GlobalRaidController: RAID detection tool stderr. Executable: {Executable}, Error: {Error}",
                        executable,
                        LimitLogText(error));
                }

                _logger.LogDebug(
                    "GlobalRaidController: RAID detection tool finished. Executable: {Executable}, ExitCode: {ExitCode}, OutputLength: {OutputLength}",
                    executable,
                    process.ExitCode,
                    output?.Length ?? 0);

                return output ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GlobalRaidController: RAID detection tool execution failed. Executable: {Executable}, Arguments: {Arguments}", executable, arguments);
                return string.Empty;
            }
        }

        /// <summary>
        /// Global check for Compaq SmartArray Raid Controllers
        /// Detects whether the system has a HP/HPE Smart Array controller.
        /// </summary>
        public static bool HasHpSmartArrayController()
        {
            // Static, so it logs through GlobalData.logger. It matches "Smart Array"
            // case-insensitively anywhere in the joined manufacturer, name and description, and
            // returns false when the WMI query throws.
            try
            {
                using var searcher = new System.Management.ManagementObjectSearcher(
                    "root\\CIMV2",
                    "SELECT Name, Manufacturer, Description FROM Win32_SCSIController");

                foreach (System.Management.ManagementObject controller in searcher.Get())
                {
                    using (controller)
                    {
                        // Not trimmed, unlike the ARCConf fallback. The substring test below gives
                        // the same result either way.
                        string name = controller["Name"]?.ToString() ?? string.Empty;
                        string manufacturer = controller["Manufacturer"]?.ToString() ?? string.Empty;
                        string description = controller["Description"]?.ToString() ?? string.Empty;

                        string combinedController = $"{manufacturer} {name} {description}";

                        if (combinedController.IndexOf("Smart Array", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            GlobalData.logger.LogInformation(
                                "GlobalRaidController: HP/HPE Smart Array detected. {Controller}",
                                combinedController);

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogWarning(ex, "GlobalRaidController: HP/HPE Smart Array detection failed.");
            }

            return false;
        }

        /// <summary>
        /// Supplies the concrete type names for the initialization summary log. It skips null
        /// entries and returns an empty list when the list itself is null.
        /// </summary>
        private List<string> GetRegisteredControllerNames()
        {
            var names = new List<string>();

            if (_raidControllers == null)
            {
                return names;
            }

            foreach (IRaidController controller in _raidControllers)
            {
                if (controller != null)
                {
                    names.Add(controller.GetType().Name);
                }
            }

            return names;
        }

        private static bool ContainsIgnoreCase(string source, string value)
        {
            // Returns false when either argument is null, empty or whitespace only, rather than
            // matching an empty keyword.
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }


        /// <summary>
        /// Example: a 5000-character stderr text becomes its first 4000 characters followed by "...
        /// [truncated, original length: 5000]". Text of 4000 characters or fewer is returned
        /// unchanged.
        /// </summary>
        private static string LimitLogText(string value, int maxLength = 4000)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength) + $"... [truncated, original length: {value.Length}]";
        }

        public void InvalidateRaidUpdateCache()
        {
            // Clears the one shared cache, so every registered controller starts from an empty
            // cache on its next update.
            _raidStateCache.Clear();

            _logger.LogDebug("GlobalRaidController: RAID update cache invalidated.");
        }

        /// <summary>
        /// With forceSync true, the cache is cleared before the normal update. With false, this
        /// behaves exactly like the parameterless overload.
        /// </summary>
        public async Task UpdateAllRaidControllerData(bool forceSync)
        {
            if (forceSync)
            {
                InvalidateRaidUpdateCache();
            }

            await UpdateAllRaidControllerData();
        }

        /// <summary>
        /// Controllers are updated one after another, never concurrently. An exception from one
        /// controller is logged and the loop moves on to the next.
        /// </summary>
        public async Task UpdateAllRaidControllerData()
        {
            if (_raidControllers == null || _raidControllers.Count == 0)
            {
                return;
            }

            foreach (IRaidController rcItem in _raidControllers)
            {
                try
                {
                    await rcItem.UpdateRaidData();
                }
                catch (Exception ex)
                {
                    _logger.LogError(
                        ex,
                        "GlobalRaidController: UpdateRaidData failed for {ControllerType}.",
                        rcItem.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Follows the same sequential, failure-isolated pattern as UpdateAllRaidControllerData,
        /// but calls MonitorRaidController instead.
        /// </summary>
        public async Task MonitorAllRaidControllerData()
        {
            if (_raidControllers == null || _raidControllers.Count == 0)
            {
                return;
            }

            foreach (IRaidController rcItem in _raidControllers)
            {
                try
                {
                    await rcItem.MonitorRaidController();
                }
                catch (Exception ex)
                {
                    _logger.LogError(
                        ex,
                        "GlobalRaidController: MonitorRaidController failed for {ControllerType}.",
                        rcItem.GetType().Name);
                }
            }
        }
    }
}
