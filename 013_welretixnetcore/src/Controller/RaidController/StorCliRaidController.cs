/*
 * Drives the storcli64.exe command-line tool from the agent tools folder, parses its text tables
 * with line scans and regular expressions, and sends the results to the server through
 * GlobalData.Connection. UpdateRaidData builds the controller list once from "show", then runs
 * "/cN show all" for each controller and fills the DTO with device, version and status JSON. A
 * fingerprint cache skips server calls when nothing relevant changed. MonitorRaidController
 * depends on that list and on the Monitor flag the server returns, so UpdateRaidData has to run
 * first. It opens one incident ticket per fault episode and clears the warning when the drive
 * reports Optl again. Every storcli call runs under one static semaphore with a two-minute
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace welreTix.netcore.Controller.RaidController {
    public class StorCliRaidController :IRaidController {
        private readonly ILogger _logger;
        /// <summary>
        /// Remembers what was last sent per controller so that unchanged data does not produce
        /// another API call.
        /// </summary>
        private readonly RaidControllerStateCache _stateCache;
        /// <summary>
        /// Key passed to the cache with every call, which keeps these entries apart from other
        /// providers' entries.
        /// </summary>
        private const string _stateCacheProvider = "StorCli";

        public StorCliRaidController(ILogger<object> logger)
            : this(logger, new RaidControllerStateCache()) {
        }

        /// <summary>
        /// Lets a caller inject a cache; if null is passed, a fresh empty cache is used, so the
        /// first pass reports every controller as changed.
        /// </summary>
        internal StorCliRaidController(ILogger<object> logger, RaidControllerStateCache stateCache) {
            _logger = logger;
            _stateCache = stateCache ?? new RaidControllerStateCache();
        }

        /// <summary>
        /// Stays null until the first UpdateRaidData call that gets non-blank overview output;
        /// after that, UpdateRaidData reuses the list and does not rediscover controllers.
        /// </summary>
        public List<DeviceRaidControllerDto> CurrentRaidController { get; set; }
        /// <summary>
        /// Returns false only when the overview is blank or an exception escapes the outer block; a
        /// failure on one controller is logged and the loop moves on, so the method still returns
        /// true.
        /// </summary>
        public async Task<Boolean> UpdateRaidData() {
            try {
                if (CurrentRaidController == null) {
                    String storCliOverview = ExecuteStorCliCommand("show");

                    if (String.IsNullOrWhiteSpace(storCliOverview)) {
                        _logger.LogWarning("StorCli UpdateRaidData: Controller overview is empty.");
                        return false;
                    }

                    // Non-blank output with no controller rows still yields an empty, non-null
                    // list, so later calls skip discovery and the loop below does nothing.
                    CurrentRaidController = ParseRaidControllerInfo(storCliOverview);
                    _logger.LogInformation("StorCli UpdateRaidData: Detected {ControllerCount} controller(s).", CurrentRaidController.Count);
                }

                foreach (DeviceRaidControllerDto controllerItem in CurrentRaidController) {
                    try {
                        controllerItem.DeviceId = GlobalData.DeviceId;

                        // Detailinformationen nur pro Controller einmalig abfragen.
                        String controllerDetails = ExecuteStorCliCommand($"/c{controllerItem.Index} show all");
                        // This one "show all" output feeds the device, version and status parsers
                        // below, so the tool runs once per controller on each pass instead of
                        // three times.
                        controllerItem.RAWInformation = controllerDetails;

                        List<PhysicalDeviceInfo> physicalDevices = ParseControllerDevices(controllerDetails);
                        controllerItem.RaidInfo = JsonConvert.SerializeObject(physicalDevices);

                        ControllerVersionInfo versionInfo = ParseControllerVersion(controllerDetails);
                        // ParseControllerVersion returns null only for blank input or an
                        // exception; missing keys show up as "Not Found" inside the JSON instead.
                        controllerItem.VersionInfo = versionInfo != null ? JsonConvert.SerializeObject(versionInfo) : null;

                        // Only the first virtual-drive row is used, so on a controller with
                        // several virtual drives the later ones do not affect Status.
                        ControllerStatusInfo controllerStatus = ParseControllerStatus(controllerDetails);
                        controllerItem.Status = controllerStatus != null ? JsonConvert.SerializeObject(controllerStatus) : null;
                        controllerItem.Log = GetControllerLog(controllerItem.Index);

                        // No parsing in this class sets SerialNumber, so unless it was set
                        // elsewhere, controller 0 becomes "unknown#0"; this value also ends up in
                        // the incident WarningType.
                        if (String.IsNullOrWhiteSpace(controllerItem.SerialNumber)) {
                            controllerItem.SerialNumber = $"unknown#{controllerItem.Index}";
                        }

                        _logger.LogDebug("StorCli UpdateRaidData: Controller {ControllerIndex} parsed. Name: {ControllerName}, PhysicalDevices: {PhysicalDeviceCount}, HasVirtualDrive: {HasVirtualDrive}",
                            controllerItem.Index,
                            controllerItem.Name,
                            physicalDevices.Count,
                            controllerStatus != null);

                        // Computed after every field above has been assigned, and the same string
                        // is handed to SendControllerUpdate, so the cache records exactly the
                        // state it compared.
                        String currentFingerprint = _stateCache.CreateFingerprint(controllerItem);

                        if (!_stateCache.HasChanged(_stateCacheProvider, controllerItem, currentFingerprint)) {
                            _logger.LogDebug("StorCli UpdateRaidData: No important changes for controller {ControllerIndex}. API update skipped.", controllerItem.Index);
                            continue;
                        }

                        DeviceRaidControllerDto savedController =
                            await SendControllerUpdate(controllerItem, currentFingerprint);

                        if (savedController != null) {
                            // Adopts the server's Monitor flag, which MonitorRaidController
                            // checks; if the server returns null, the previous flag is kept.
                            controllerItem.Monitor = savedController.Monitor;
                        }

                        _logger.LogInformation("StorCli UpdateRaidData: Important change detected for controller {ControllerIndex}. RAID data synchronized.", controllerItem.Index);
                    }
                    catch (Exception controllerUpdateException) {
                        _logger.LogError(controllerUpdateException, "StorCli UpdateRaidData: Failed to process controller {ControllerIndex}.", controllerItem.Index);
                    }
                }

                return true;
            }
            catch (Exception updateRaidDataException) {
                _logger.LogError(updateRaidDataException, "StorCli UpdateRaidData failed.");
                return false;
            }
        }

        public string GetControllerLog(int controllerIndex) {

            return string.Empty;
        }

        /// <summary>
        /// Returns raw "show all" text, or an empty string when the executable is missing, fails to
        /// start, times out or throws.
        /// </summary>
        public string GetRawInformation(int controllerIndex) {
            return ExecuteStorCliCommand($"/c{controllerIndex} show all");
        }

        /// <summary>
        /// Always returns a JSON array string: "[]" for blank tool output or any exception,
        /// otherwise the parsed drive list.
        /// </summary>
        public string GetControllerDevices(int controllerIndex) {
            try {
                String input = ExecuteStorCliCommand($"/c{controllerIndex} show all");

                if (string.IsNullOrWhiteSpace(input)) {
                    _logger.LogWarning("StorCli GetControllerDevices: Empty result for controller {ControllerIndex}.", controllerIndex);
                    return "[]";
                }

                List<PhysicalDeviceInfo> physicalDevices = ParseControllerDevices(input);

                _logger.LogDebug("StorCli GetControllerDevices: Controller {ControllerIndex}, PhysicalDevices: {PhysicalDeviceCount}",
                    controllerIndex,
                    physicalDevices.Count);

                return JsonConvert.SerializeObject(physicalDevices);
            }
            catch (Exception getControllerDevicesException) {
                _logger.LogError(getControllerDevicesException, "StorCli GetControllerDevices failed for controller {ControllerIndex}.", controllerIndex);
                return "[]";
            }
        }

        /// <summary>
        /// Static, so it logs through GlobalData.logger; it reads only the text after the first "PD
        /// LIST :" marker and stops at the "EID=" legend line, so drives listed after that point
        /// are never reached.
        /// </summary>
        public static List<PhysicalDeviceInfo> ParseControllerDevices(string input) {
            List<PhysicalDeviceInfo> physicalDevices = new List<PhysicalDeviceInfo>();

            if (String.IsNullOrWhiteSpace(input)) {
                return physicalDevices;
            }

            const string physicalDriveListMarker = "PD LIST :";

            int physicalDriveListIndex = input.IndexOf(
                physicalDriveListMarker,
                StringComparison.OrdinalIgnoreCase);

            if (physicalDriveListIndex < 0) {
                return physicalDevices;
            }

            // Everything before the marker is cut away, so a matching drive-like line earlier in
            // the output cannot be picked up.
            String physicalDriveSection = input.Substring(
                physicalDriveListIndex + physicalDriveListMarker.Length);

            String[] lines = physicalDriveSection.Split(
                new[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (String rawLine in lines) {
                String line = rawLine.Trim();

                if (string.IsNullOrWhiteSpace(line)) {
                    continue;
                }

                // Ende der relevanten Blank/EID-Tabelle.
                if (line.StartsWith("EID=", StringComparison.OrdinalIgnoreCase)) {
                    break;
                }

                // Trennlinien überspringen.
                if (line.StartsWith("-") ||
                    line.StartsWith("EID:Slt", StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }

                // Needs thirteen columns; Size takes a number plus a unit, and the lazy Model
                // group takes everything up to the last two tokens. For example, "252:0 5 Onln 0
                // 1.818 TB SATA HDD N N 512B DISK MODEL A U -" gives DID 5, State Onln, Size
                // "1.818 TB" and Model "DISK MODEL A".
                Match match = _physicalDriveRegex.Match(line);

                if (!match.Success) {
                    GlobalData.logger.LogDebug(
                        "StorCli ParseControllerDevices: Unrecognized PD line: {Line}",
                        line);

                    continue;
                }

                // The DID group is all digits, so this fails only when the number is too large for
                // an Int32.
                if (!Int32.TryParse(match.Groups["DID"].Value, out int deviceNumber)) {
                    GlobalData.logger.LogDebug(
                        "StorCli ParseControllerDevices: Invalid DID: {DID}",
                        match.Groups["DID"].Value);

                    continue;
                }

                PhysicalDeviceInfo physicalDevice = new PhysicalDeviceInfo {
                    DeviceNumber = deviceNumber,
                    State = match.Groups["State"].Value,
                    TotalSize = match.Groups["Size"].Value,
                    Model = match.Groups["Model"].Value.Trim()
                };

                physicalDevices.Add(physicalDevice);
            }

            return physicalDevices;
        }

        /// <summary>
        /// Uses the shorter "/cN show" output rather than "show all"; it returns null when that
        /// output is blank, when no virtual-drive row matches, or when an exception occurs.
        /// </summary>
        public string GetControllerStatus(int controllerIndex) {

            try {
                String input = ExecuteStorCliCommand($"/c{controllerIndex} show");

                if (String.IsNullOrWhiteSpace(input)) {
                    return null;
                }

                ControllerStatusInfo controllerStatus = ParseControllerStatus(input);

                if (controllerStatus == null) {
                    return null;
                }

                return JsonConvert.SerializeObject(controllerStatus);
            }
            catch (Exception getControllerStatusException) {
                _logger.LogError(getControllerStatusException, "StorCli GetControllerStatus failed for controller {ControllerIndex}.", controllerIndex);
                return null;
            }
        }

        /// <summary>
        /// Returns a status built from the first line that matches the virtual-drive regex, or null
        /// if no line matches; it is an instance method so that parse failures can go to _logger.
        /// </summary>
        public ControllerStatusInfo ParseControllerStatus(String input) {

            if (string.IsNullOrWhiteSpace(input)) {
                return null;
            }

            try {
                String[] lines = input.Split(
                    new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (String rawLine in lines) {
                    String line = rawLine.Trim();

                    // For example, "0/0 RAID1 Optl RW Yes RWBD - ON 1.818 TB vd0" gives DGVD
                    // "0/0", State "Optl" and Name "vd0"; lines with fewer columns or no size do
                    // not match.
                    Match match = _virtualDriveRegex.Match(line);

                    if (!match.Success) {
                        continue;
                    }

                    String raidLevel = match.Groups["RaidLevel"].Value;

                    if (raidLevel.StartsWith("RAID", StringComparison.OrdinalIgnoreCase)) {
                        // Strips the prefix, so "RAID1" becomes "1" and "raid10" becomes "10"; a
                        // level without the prefix is kept as it is.
                        raidLevel = raidLevel.Substring(4);
                    }

                    String logicalDeviceName = match.Groups["Name"].Value.Trim();

                    if (string.IsNullOrWhiteSpace(logicalDeviceName)) {
                        // The Name column is optional in the regex, so an unnamed drive is
                        // labelled with its group/drive pair, such as "0/0".
                        logicalDeviceName = match.Groups["DGVD"].Value;
                    }

                    return new ControllerStatusInfo {
                        Status = match.Groups["State"].Value,
                        RaidLevel = raidLevel,
                        LogicalDeviceName = logicalDeviceName
                    };
                }
            }
            catch (Exception parseException) {
                _logger.LogError(
                    parseException,
                    "StorCli ParseControllerStatus failed.");
            }

            return null;
        }

        /// <summary>
        /// Runs the same "show all" command as UpdateRaidData and returns the version JSON, or null
        /// when the output is blank or parsing fails.
        /// </summary>
        public String GetVersionInfo(int controllerId) {
            try {
                String input = ExecuteStorCliCommand($"/c{controllerId} show all");

                if (string.IsNullOrWhiteSpace(input)) {
                    return null;
                }

                ControllerVersionInfo versionInfo = ParseControllerVersion(input);

                if (versionInfo == null) {
                    return null;
                }

                return JsonConvert.SerializeObject(versionInfo);
            }
            catch (Exception getVersionInfoException) {
                _logger.LogError(getVersionInfoException, "StorCli GetVersionInfo failed for controller {ControllerIndex}.", controllerId);
                return null;
            }
        }

        /// <summary>
        /// For non-blank input, the result is never null unless ExtractValue throws, because each
        /// missing key comes back as "Not Found".
        /// </summary>
        public ControllerVersionInfo ParseControllerVersion(String input) {
            if (string.IsNullOrWhiteSpace(input)) {
                return null;
            }

            try {
                ControllerVersionInfo info = new ControllerVersionInfo {
                    Firmware = ExtractValue(input, "Firmware Version"),
                    BIOS = ExtractValue(input, "BIOS Version"),
                    Driver = ExtractValue(input, "Driver Version"),
                };

                return info;
            }
            catch (Exception parseControllerVersionException) {
                _logger.LogError(parseControllerVersionException, "StorCli ParseControllerVersion failed.");
                return null;
            }
        }

        /// <summary>
        /// Finds the first line that starts with the key, has optional spaces around "=" and a
        /// non-empty value; "Firmware Version = 1.2.3" yields "1.2.3". The key must be at column 0,
        /// because Multiline anchors ^ to line starts and no leading space is allowed.
        /// </summary>
        private string ExtractValue(string input, string key) {
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(key)) {
                return "Not Found";
            }

            Match match = Regex.Match(
                input,
                @"^" + Regex.Escape(key) + @"\s*=\s*(.+)$",
                RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
            );

            if (!match.Success) {
                return "Not Found";
            }

            // With CRLF output, $ matches only before "\n", so the captured group ends in "\r";
            // Trim removes it.
            return match.Groups[1].Value.Trim();
        }

        public String GetRaidControllersString() {
            return ExecuteStorCliCommand("show");
        }

        /// <summary>
        /// A small state machine: lines are ignored until a header starting with "Ctl " appears,
        /// the next dash line opens the table, and a second dash line or a "Ctl=" line ends it. So
        /// a leading dash line before the header is skipped, and only rows between the two
        /// separators count.
        /// </summary>
        public static List<DeviceRaidControllerDto> ParseRaidControllerInfo(string input) {
            List<DeviceRaidControllerDto> controllers = new List<DeviceRaidControllerDto>();

            if (string.IsNullOrWhiteSpace(input)) {
                return controllers;
            }

            String[] lines = input.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool headerFound = false;
            bool separatorStarted = false;

            foreach (String rawLine in lines) {
                String line = rawLine.Trim();

                if (string.IsNullOrWhiteSpace(line)) {
                    continue;
                }

                // Header erkennen
                if (line.StartsWith("Ctl ", StringComparison.OrdinalIgnoreCase)) {
                    headerFound = true;
                    continue;
                }

                if (!headerFound) {
                    continue;
                }

                // Separator erkennen
                if (line.StartsWith("-")) {
                    if (separatorStarted) {
                        break; // zweiter Block -> fertig
                    }
                    separatorStarted = true;
                    continue;
                }

                // Nach dem ersten Separator beginnen Controller-Zeilen
                if (separatorStarted) {
                    // Nach der Controller-Tabelle beginnt Host/PCI-Local-Bus-Information.
                    // Diese Sektion muss ignoriert werden.
                    if (line.StartsWith("Ctl=", StringComparison.OrdinalIgnoreCase)) {
                        break;
                    }

                    // Splits on whitespace, so Name gets only the second token; a row such as "0
                    // ABC 9361-8i ..." becomes Index 0, Name "ABC". Rows whose first token is not
                    // an integer are dropped.
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length >= 2 && Int32.TryParse(parts[0], out int index)) {
                        String name = parts[1].Trim();

                        if (string.IsNullOrWhiteSpace(name)) {
                            name = $"Controller#{index}";
                        }

                        controllers.Add(new DeviceRaidControllerDto {
                            Index = index,
                            Name = name
                        });
                    }
                }
            }

            return controllers;
        }

        /// <summary>
        /// Returns stdout as-is even when the exit code is non-zero, which is only logged. It
        /// returns an empty string when the executable is missing, the start fails, the run times
        /// out or an exception occurs, and callers treat that empty string as "no data".
        /// </summary>
        public string ExecuteStorCliCommand(string command)
        {
            string programPath = Path.Combine(GlobalData.PATH_AGENT_TOOLS, "storcli64.exe");

            if (!File.Exists(programPath))
            {
                _logger.LogWarning(
                    "StorCli executable not found. Path: {Path}",
                    programPath);

                return string.Empty;
            }

            // Taken after the existence check and outside the try block, so the finally block
            // releases it only once it has been acquired, and a missing executable never waits on
            // the lock.
            _storCliExecutionLock.Wait();

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = programPath,
                    Arguments = command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(programPath)
                };

                using Process process = new Process();
                process.StartInfo = startInfo;

                Stopwatch stopwatch = Stopwatch.StartNew();

                _logger.LogDebug(
                    "StorCli: Starting command '{Command}'.",
                    command);

                if (!process.Start())
                {
                    _logger.LogError(
                        "StorCli: Failed to start command '{Command}'.",
                        command);

                    return string.Empty;
                }

                int processId = process.Id;

                // Output/Error frühzeitig asynchron lesen, damit Windows-Pipe-Buffer
                // nicht vollläuft und WaitForExit blockiert.
                var standardOutputTask = process.StandardOutput.ReadToEndAsync();
                var standardErrorTask = process.StandardError.ReadToEndAsync();

                // Two minutes, which is 120000 ms; the cast is safe because the value is far below
                // Int32.MaxValue.
                bool exited = process.WaitForExit((int)_storCliTimeout.TotalMilliseconds);

                if (!exited)
                {
                    stopwatch.Stop();

                    _logger.LogError(
                        "StorCli: Command '{Command}' timed out after {Timeout}. PID: {ProcessId}",
                        command,
                        _storCliTimeout,
                        processId);

                    try
                    {
                        if (!process.HasExited)
                        {
                            // Kills the whole tree so that child processes of the tool do not
                            // outlive the timeout; the bounded wait that follows gives the kill up
                            // to 5 s to finish before the Process is disposed.
                            process.Kill(entireProcessTree: true);
                        }
                    }
                    catch (Exception killException)
                    {
                        _logger.LogError(
                            killException,
                            "StorCli: Failed to kill timed out process. Command: {Command}, PID: {ProcessId}",
                            command,
                            processId);
                    }

                    try
                    {
                        process.WaitForExit(5000);
                    }
                    catch
                    {
                        // Prozess wurde möglicherweise bereits beendet.
                    }

                    return string.Empty;
                }

                // A true result from WaitForExit(int) does not mean the redirected streams are
                // fully read, so waiting on these tasks makes sure all output is collected.
                string standardOutput = standardOutputTask.GetAwaiter().GetResult();
                string standardError = standardErrorTask.GetAwaiter().GetResult();

                stopwatch.Stop();

                _logger.LogDebug(
                    "StorCli: Command '{Command}' finished. ExitCode: {ExitCode}, DurationMs: {DurationMs}, OutputLength: {OutputLength}, ErrorLength: {ErrorLength}",
                    command,
                    process.ExitCode,
                    stopwatch.ElapsedMilliseconds,
                    standardOutput?.Length ?? 0,
                    standardError?.Length ?? 0);

                // Any stderr text is logged as an error even when the exit code is 0, trimmed by
                // LimitLogText.
                if (!string.IsNullOrWhiteSpace(standardError))
                {
                    _logger.LogError(
                        "StorCli command '{Command}' stderr: {Error}",
                        command,
                        LimitLogText(standardError));
                }

                if (!string.IsNullOrWhiteSpace(standardOutput))
                {
                    _logger.LogDebug(
                        "StorCli command '{Command}' stdout: {Output}",
                        command,
                        LimitLogText(standardOutput));
                }

                if (process.ExitCode != 0)
                {
                    _logger.LogWarning(
                        "StorCli: Command '{Command}' returned ExitCode {ExitCode}.",
                        command,
                        process.ExitCode);
                }

                return standardOutput ?? string.Empty;
            }
            catch (Exception exec)
            {
                _logger.LogError(
                    exec,
                    "StorCli ExecuteStorCliCommand failed. Command: {Command}",
                    command);

                return string.Empty;
            }
            finally
            {
                _storCliExecutionLock.Release();
            }
        }
        /// <summary>
        /// Caps logged output; for example, a 10000-character value becomes its first 8000
        /// characters followed by "... [truncated, original length: 10000]".
        /// </summary>
        private static string LimitLogText(string value, int maxLength = 8000) {
            if (string.IsNullOrEmpty(value)) {
                return string.Empty;
            }

            if (value.Length <= maxLength) {
                return value;
            }

            return value.Substring(0, maxLength) + $"... [truncated, original length: {value.Length}]";
        }
        /// <summary>
        /// The cache is marked only after the server call returns, so a thrown exception leaves the
        /// old state and the next pass retries the send.
        /// </summary>
        private async Task<DeviceRaidControllerDto> SendControllerUpdate(
            DeviceRaidControllerDto controllerItem,
            string knownFingerprint = null) {

            DeviceRaidControllerDto savedController =
                await GlobalData.Connection.InsertOrUpdateDeviceRaidController(controllerItem);

            _stateCache.MarkAsSent(_stateCacheProvider, controllerItem, knownFingerprint);

            return savedController;
        }
        /// <summary>
        /// Always returns true, because each controller's errors are caught and logged. It loops
        /// over a copy so that replacing or changing CurrentRaidController during the awaits cannot
        /// break the enumeration.
        /// </summary>
        public async Task<Boolean> MonitorRaidController() {

            if (CurrentRaidController == null || CurrentRaidController.Count == 0) {

                return true;
            }

            List<DeviceRaidControllerDto> controllers =
                new List<DeviceRaidControllerDto>(CurrentRaidController);

            foreach (DeviceRaidControllerDto rcItem in controllers) {

                try {

                    // Monitor comes from the server response saved in UpdateRaidData; it is
                    // skipped until the server enables it.
                    if (!rcItem.Monitor) {
                        continue;
                    }

                    String controllerStatusString =
                        GetControllerStatus(rcItem.Index);

                    if (String.IsNullOrWhiteSpace(controllerStatusString)) {
                        continue;
                    }

                    // Deserializes the JSON that GetControllerStatus just built so the state token
                    // can be read back as a typed value.
                    ControllerStatusInfo statusInfo =
                        JsonConvert.DeserializeObject
                        <ControllerStatusInfo>(
                            controllerStatusString);

                    if (statusInfo == null) {
                        continue;
                    }

                    rcItem.Status =
                        JsonConvert.SerializeObject(statusInfo);

                    // Controller ist gesund.
                    if (String.Equals(
                            statusInfo.Status,
                            "Optl",
                            StringComparison.OrdinalIgnoreCase)) {

                        // Sends an update only when the warning level actually changes back to 0,
                        // so a drive that stays healthy causes no API traffic here.
                        if (rcItem.WarningStatus != 0) {

                            rcItem.WarningStatus = 0;

                            // Stabilen Zustand wieder synchronisieren.
                            await SendControllerUpdate(rcItem);
                        }

                        continue;
                    }

                    // Aktuelle Störung schon bekannt.
                    if (rcItem.WarningStatus != 0) {
                        continue;
                    }

                    // A non-zero WarningStatus blocks new tickets until an Optl reading resets it,
                    // so there is one ticket per fault episode; if this call returns null, the
                    // status stays 0 and the next cycle tries again.
                    galrinorTicketDto ticketDto =
                        await GlobalData.Connection
                        .SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            Name =
                           $"RAIDCONTROLLER ({rcItem.Name}, {statusInfo.LogicalDeviceName}) {statusInfo.Status}",
                            Description =
                            controllerStatusString,
                            WarningType =
                            "DeviceRaidController" +
                            rcItem.SerialNumber
                        },
                            TicketCustomNotificationType.RaidWatcher);

                    if (ticketDto == null) {
                        continue;
                    }

                    // The drive list is fetched only after a ticket exists, then saved in RaidInfo
                    // and posted as that ticket's first comment.
                    String controllerDevicesString =
                        GetControllerDevices(rcItem.Index);

                    rcItem.RaidInfo =
                        controllerDevicesString;

                    CreateCommentDto commentDto =
                        new CreateCommentDto()
                        {
                            Content = controllerDevicesString,
                            UserId = Guid.Empty,
                            Username = "System",
                            ReferenceId = ticketDto.TaskId,
                            ViewRestriction =
                            CommentRestriction.None
                        };

                    await GlobalData.Connection
                        .SendTicketComment(commentDto);

                    // Dgrd = Degraded, Pdgd = Partially Degraded
                    if (String.Equals(
                            statusInfo.Status,
                            "Dgrd",
                            StringComparison.OrdinalIgnoreCase) ||
                        String.Equals(
                            statusInfo.Status,
                            "Pdgd",
                            StringComparison.OrdinalIgnoreCase)) {

                        // Mapping: Dgrd and Pdgd give 1, Flt gives 2, and any other state that is
                        // not Optl also gives 1.
                        rcItem.WarningStatus = 1;
                    }
                    // Fail
                    else if (String.Equals(
                                statusInfo.Status,
                                "Flt",
                                StringComparison.OrdinalIgnoreCase)) {

                        rcItem.WarningStatus = 2;
                    }
                    // Offl = Offline
                    else {
                        rcItem.WarningStatus = 1;
                    }

                    // Sent without a fingerprint, so this path passes null to MarkAsSent instead
                    // of the fingerprint that UpdateRaidData computes.
                    await SendControllerUpdate(rcItem);
                }
                catch (Exception exception) {

                    _logger.LogError(
                        exception,
                        "StorCli MonitorRaidController failed for controller {ControllerIndex}.",
                        rcItem.Index);
                }
            }

            return true;
        }

        /// <summary>
        /// Static, so every instance shares it and at most one storcli process runs at a time.
        /// </summary>
        private static readonly SemaphoreSlim _storCliExecutionLock = new SemaphoreSlim(1, 1);
        private static readonly TimeSpan _storCliTimeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Named groups map the storcli physical-drive columns; only DID, State, Size and Model are
        /// read, and the rest are there only so the columns line up.
        /// </summary>
        private static readonly Regex _physicalDriveRegex = new Regex(
            @"^\s*(?<EIDSlt>\S+)\s+" +
            @"(?<DID>\d+)\s+" +
            @"(?<State>\S+)\s+" +
            @"(?<DG>\S+)\s+" +
            @"(?<Size>[\d.,]+\s+\S+)\s+" +
            @"(?<Intf>\S+)\s+" +
            @"(?<Med>\S+)\s+" +
            @"(?<SED>\S+)\s+" +
            @"(?<PI>\S+)\s+" +
            @"(?<SeSz>\S+)\s+" +
            @"(?<Model>.+?)\s+" +
            @"(?<Sp>\S+)\s+" +
            @"(?<Type>\S+)\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The last group is optional, so rows without a name still match; Size is a number plus a
        /// unit, such as "1.818 TB".
        /// </summary>
        private static readonly Regex _virtualDriveRegex = new Regex(
            @"^\s*(?<DGVD>\d+/\d+)\s+" +
            @"(?<RaidLevel>\S+)\s+" +
            @"(?<State>\S+)\s+" +
            @"(?<Access>\S+)\s+" +
            @"(?<Consist>\S+)\s+" +
            @"(?<Cache>\S+)\s+" +
            @"(?<Cac>\S+)\s+" +
            @"(?<SCC>\S+)\s+" +
            @"(?<Size>[\d.,]+\s+\S+)" +
            @"(?:\s+(?<Name>.+?))?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }
}
