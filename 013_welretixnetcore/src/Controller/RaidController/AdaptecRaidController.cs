/*
 * Reads Adaptec RAID controller state by running the arcconf command-line tool and parsing its
 * "key : value" text output into DTOs, then pushes the results through GlobalData.Connection.
 * UpdateRaidData finds the controllers once through LIST. For each controller it then runs
 * GETCONFIG, parses the physical and logical devices and works out a warning level. It sends an
 * update only when the state cache reports a changed fingerprint. MonitorRaidController revisits
 * the controllers whose Monitor flag is set, and either opens an incident with a device comment or
 * updates the stored warning level as it changes or clears. Every arcconf call goes through
 * ExecuteArcconfCommand, which uses a static semaphore so that one process runs at a time across
 * all instances, and kills any run that exceeds the timeout.
 */
using welreTix.netcore.Data;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace welreTix.netcore.Controller.RaidController
{
    public class AdaptecRaidController : IRaidController
    {
        /// <summary>
        /// Static, so every instance shares it. With an initial and maximum count of 1, at most one
        /// arcconf process runs at any moment.
        /// </summary>
        private static readonly SemaphoreSlim _arcconfExecutionLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Applies to each arcconf call. A run that is still going after this long has its process
        /// tree killed, and the call returns an empty string.
        /// </summary>
        private static readonly TimeSpan _arcconfTimeout = TimeSpan.FromMinutes(2);
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Decides whether a controller's data differs from what was last sent. Entries are scoped
        /// by the provider name below.
        /// </summary>
        private readonly RaidControllerStateCache _stateCache;
        private const string _stateCacheProvider = "Adaptec";
        /// <summary>
        /// Stays null until the first UpdateRaidData call with non-empty LIST output fills it.
        /// After that the same list and DTO objects are reused on every pass, and discovery does
        /// not run again, even when parsing found no controllers.
        /// </summary>
        public List<DeviceRaidControllerDto> CurrentRaidController { get; set; }
        /// <summary>
        /// Holds the level of the controller most recently parsed in UpdateRaidData, where it is
        /// reset to 0 once that controller is handled. GetControllerStatus also overwrites it.
        /// </summary>
        public int _currentWarnLevel { get; set; }

        public AdaptecRaidController(ILogger<object> logger)
            : this(logger, new RaidControllerStateCache())
        {
        }

        /// <summary>
        /// Lets a caller supply the state cache. A null cache falls back to a new one, so
        /// _stateCache is never null.
        /// </summary>
        internal AdaptecRaidController(ILogger<object> logger, RaidControllerStateCache stateCache)
        {
            _logger = logger;
            _stateCache = stateCache ?? new RaidControllerStateCache();
        }

        /// <summary>
        /// Returns false only when discovery yields no output or throws outside the per-controller
        /// loop. A failure on one controller is logged, and the loop moves on to the next.
        /// </summary>
        public async Task<bool> UpdateRaidData()
        {
            try
            {
                if (CurrentRaidController == null)
                {
                    // Runs arcconf LIST. An empty result comes back both when the tool is missing
                    // and when it fails, so both cases return false here and discovery is retried
                    // on the next call.
                    string controllerList = GetRaidControllersString();

                    if (string.IsNullOrWhiteSpace(controllerList))
                    {
                        _logger.LogWarning("Adaptec UpdateRaidData: ARCConf LIST returned no output.");
                        return false;
                    }

                    CurrentRaidController = ParseRaidControllerInfo(controllerList);
                    _logger.LogInformation("Adaptec UpdateRaidData: Detected {ControllerCount} controller(s).",
                        CurrentRaidController.Count);
                }

                foreach (var controllerItem in CurrentRaidController)
                {
                    try
                    {
                        // Set on every pass, so each DTO carries the current device id before it
                        // is fingerprinted and sent.
                        controllerItem.DeviceId = GlobalData.DeviceId;

                        string rawController = ExecuteArcconfCommand($"GETCONFIG {controllerItem.Index}");
                        if (string.IsNullOrWhiteSpace(rawController))
                        {
                            _logger.LogWarning("Adaptec UpdateRaidData: GETCONFIG returned no output for controller {ControllerIndex}.",
                                controllerItem.Index);
                            // Skipping keeps the controller's data from the previous pass, and no
                            // update is sent for it this time.
                            continue;
                        }

                        controllerItem.RAWInformation = rawController;

                        // RaidInfo receives the physical devices as JSON and Status receives the
                        // logical devices as JSON. These values, with RAWInformation, feed the
                        // fingerprint below.
                        var physicalDevices = ParseControllerDevices(rawController);
                        controllerItem.RaidInfo = JsonConvert.SerializeObject(physicalDevices);

                        var logicalDevices = GetLogicalDevices(rawController);
                        controllerItem.Status = JsonConvert.SerializeObject(logicalDevices);

                        int warningLevel = GetWarningLevel(logicalDevices);
                        _currentWarnLevel = warningLevel;

                        controllerItem.VersionInfo = GetVersionInfo(controllerItem.Index);

                        // While Monitor is true, MonitorRaidController owns WarningStatus. This
                        // pass leaves the field alone, so a warning already reported is not
                        // overwritten.
                        if (!controllerItem.Monitor)
                        {
                            controllerItem.WarningStatus = warningLevel;
                        }

                        _logger.LogDebug(
                            "Adaptec UpdateRaidData: Controller {ControllerIndex} parsed. Name: {ControllerName}, PhysicalDevices: {PhysicalDeviceCount}, LogicalDevices: {LogicalDeviceCount}, WarningLevel: {WarningLevel}",
                            controllerItem.Index,
                            controllerItem.Name,
                            physicalDevices.Count,
                            logicalDevices.Count,
                            warningLevel);

                        // The fingerprint is taken before the log is fetched, so the GETLOGS call
                        // only runs when an update is actually going to be sent.
                        string fingerprint = _stateCache.CreateFingerprint(controllerItem);

                        if (!_stateCache.HasChanged(_stateCacheProvider, controllerItem, fingerprint))
                        {
                            _logger.LogDebug(
                                "Adaptec UpdateRaidData: No important changes for controller {ControllerIndex}. API update skipped.",
                                controllerItem.Index);

                            _currentWarnLevel = 0;
                            continue;
                        }

                        controllerItem.Log = GetControllerLog(controllerItem.Index);

                        // Passes the fingerprint just computed, so the cache records exactly the
                        // state that was sent.
                        var storedController = await SendControllerUpdate(controllerItem, fingerprint);
                        if (storedController != null)
                        {
                            // When the server has turned monitoring on for this controller,
                            // WarningStatus is cleared to 0. MonitorRaidController treats a
                            // nonzero value as already reported, so the next warning is seen as
                            // new and raises an incident.
                            if (storedController.Monitor && !controllerItem.Monitor)
                            {
                                controllerItem.WarningStatus = 0;
                            }

                            // The server's Monitor flag replaces the local one, and it decides
                            // whether MonitorRaidController watches this controller.
                            controllerItem.Monitor = storedController.Monitor;
                        }

                        _logger.LogInformation(
                            "Adaptec UpdateRaidData: Important change detected for controller {ControllerIndex}. RAID data synchronized.",
                            controllerItem.Index);
                        _currentWarnLevel = 0;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex,
                            "Adaptec UpdateRaidData failed for controller {ControllerIndex}.",
                            controllerItem.Index);
                        _currentWarnLevel = 0;
                    }
                }

                // Returns true even when individual controllers failed inside the loop.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec UpdateRaidData failed.");
                return false;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to watch, including before UpdateRaidData has
        /// discovered any controllers.
        /// </summary>
        public async Task<bool> MonitorRaidController()
        {
            if (CurrentRaidController == null || CurrentRaidController.Count == 0)
            {
                return true;
            }

            // Iterates over a copy, so the loop cannot throw if the shared list is changed while
            // this method is awaiting network calls.
            var controllerList = new List<DeviceRaidControllerDto>(CurrentRaidController);

            foreach (var rcItem in controllerList)
            {
                try
                {
                    if (!rcItem.Monitor)
                    {
                        continue;
                    }

                    // Runs GETCONFIG with LD and returns the logical devices as JSON, or null when
                    // there is no output or the call fails. That JSON is deserialized again here.
                    string controllerStatusJson = GetControllerStatus(rcItem.Index);

                    if (string.IsNullOrWhiteSpace(controllerStatusJson))
                    {
                        continue;
                    }

                    var statusList = JsonConvert.DeserializeObject<List<ControllerStatusInfo>>(controllerStatusJson);
                    if (statusList == null)
                    {
                        continue;
                    }

                    rcItem.Status = JsonConvert.SerializeObject(statusList);

                    // 0 means every status is Optimal or blank, 1 means any other non-optimal
                    // status, and 2 means some status contains Failed.
                    int warningLevel = GetWarningLevel(statusList);

                    // Der RAID Controller ist wieder OK -> Status im DB-Datensatz zurücksetzen
                    if (warningLevel == 0)
                    {
                        // An update is sent only on the transition back from a warning.
                        // Controllers that stay healthy therefore cause no traffic.
                        if (rcItem.WarningStatus != 0)
                        {
                            rcItem.WarningStatus = 0;
                            await SendControllerUpdate(rcItem);

                            _logger.LogInformation(
                                "Adaptec MonitorRaidController: Controller {ControllerIndex} returned to Optimal.",
                                rcItem.Index);
                        }

                        continue;
                    }

                    var worstStatus = GetWorstStatus(statusList);
                    if (worstStatus == null)
                    {
                        continue;
                    }

                    // Bereits gemeldeter Warnfall -> Warnstatus im DB-Datensatz aktualisieren
                    if (rcItem.WarningStatus != 0)
                    {
                        if (rcItem.WarningStatus != warningLevel)
                        {
                            rcItem.WarningStatus = warningLevel;
                            await SendControllerUpdate(rcItem);
                        }

                        continue;
                    }

                    // The ticket name combines the controller name with the worst logical device's
                    // name and status. WarningType carries the controller serial number.
                    var ticket = await GlobalData.Connection.SendDeviceIncident(
                        new CreateDeviceTicketDto
                        {
                            Name = $"RAIDCONTROLLER ({rcItem.Name}, {worstStatus.LogicalDeviceName}) {worstStatus.Status}",
                            Description = controllerStatusJson,
                            WarningType = "DeviceRaidController" + rcItem.SerialNumber
                        },
                        TicketCustomNotificationType.RaidWatcher);

                    // When no ticket comes back, WarningStatus stays 0, so the next monitoring run
                    // tries to open the incident again.
                    if (ticket == null)
                    {
                        _logger.LogWarning(
                            "Adaptec MonitorRaidController: Incident creation returned null for controller {ControllerIndex}.",
                            rcItem.Index);
                        continue;
                    }

                    // Reads the physical devices fresh with GETCONFIG PD. The resulting JSON is
                    // stored on the DTO and also posted as a system comment on the ticket's
                    // TaskId.
                    string controllerDevices = GetControllerDevices(rcItem.Index);

                    rcItem.RaidInfo = controllerDevices;

                    var comment = new CreateCommentDto
                    {
                        Content = controllerDevices,
                        UserId = Guid.Empty,
                        Username = "System",
                        ReferenceId = ticket.TaskId,
                        ViewRestriction = CommentRestriction.None
                    };

                    await GlobalData.Connection.SendTicketComment(comment);

                    // WarningStatus is set only after both the ticket and the comment calls
                    // return. If the comment call throws, the catch below logs it, the level stays
                    // 0, and the next run opens another ticket.
                    rcItem.WarningStatus = warningLevel;
                    await SendControllerUpdate(rcItem);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex,
                        "Adaptec MonitorRaidController failed for controller {ControllerIndex}.",
                        rcItem.Index);
                }
            }

            return true;
        }

        /// <summary>
        /// MarkAsSent runs only after InsertOrUpdateDeviceRaidController completes without
        /// throwing. A failed send therefore leaves the cache unmarked, and the next UpdateRaidData
        /// pass still sees a change. Callers in the monitoring path pass no fingerprint.
        /// </summary>
        private async Task<DeviceRaidControllerDto> SendControllerUpdate(
            DeviceRaidControllerDto controllerItem,
            string knownFingerprint = null)
        {
            var storedController = await GlobalData.Connection.InsertOrUpdateDeviceRaidController(controllerItem);
            _stateCache.MarkAsSent(_stateCacheProvider, controllerItem, knownFingerprint);
            return storedController;
        }

        /// <summary>
        /// Besides returning the JSON, this call updates _currentWarnLevel as a side effect.
        /// </summary>
        public string GetControllerStatus(int controllerIndex)
        {
            try
            {
                string arcconfOutput = ExecuteArcconfCommand(
                    $"GETCONFIG {controllerIndex} LD");

                if (string.IsNullOrWhiteSpace(arcconfOutput))
                {
                    return null;
                }

                var statusList = GetLogicalDevices(arcconfOutput);
                _currentWarnLevel = GetWarningLevel(statusList);

                return JsonConvert.SerializeObject(statusList);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec GetControllerStatus failed for controller {ControllerIndex}.",
                    controllerIndex);
                return null;
            }
        }

        /// <summary>
        /// Splits the output at each "Logical Device number" header. Part 0, the text before the
        /// first header, is skipped. A logical device without a name is dropped. Errors are logged
        /// and whatever was parsed so far is returned.
        /// </summary>
        public List<ControllerStatusInfo> GetLogicalDevices(string input)
        {
            var logicalDevices = new List<ControllerStatusInfo>();

            if (string.IsNullOrWhiteSpace(input))
            {
                return logicalDevices;
            }

            try
            {
                string[] logicalDeviceParts =
                    Regex.Split(input, "Logical Device number\\s+", RegexOptions.IgnoreCase);

                for (int i = 1; i < logicalDeviceParts.Length; i++)
                {
                    string section = logicalDeviceParts[i];

                    int physicalDeviceStart = section.IndexOf(
                        "Physical Device information",
                        StringComparison.OrdinalIgnoreCase);

                    // The section is cut at the physical device block, so that physical-disk keys
                    // such as Size or Status cannot be read as logical-device values.
                    if (physicalDeviceStart >= 0)
                    {
                        section = section.Substring(0, physicalDeviceStart);
                    }

                    // The split removed the header, so it is rebuilt in "key : value" form. For
                    // example, the section "0\n Logical Device name : data" becomes "Logical
                    // Device number : 0\n Logical Device name : data", and ExtractValue can then
                    // read the number 0.
                    var logicalDevice = ParseControllerStatus(
                        "Logical Device number : " + section);

                    if (logicalDevice != null)
                    {
                        logicalDevices.Add(logicalDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec GetLogicalDevices failed.");
            }

            return logicalDevices;
        }

        /// <summary>
        /// Returns null when the input is blank, when there is no Logical Device name, or when an
        /// exception occurs. A number that cannot be parsed becomes 0, and a missing key leaves its
        /// field null.
        /// </summary>
        public ControllerStatusInfo ParseControllerStatus(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            try
            {
                string logicalDeviceName = ExtractValue(
                    input,
                    "Logical Device name");

                if (string.IsNullOrWhiteSpace(logicalDeviceName))
                {
                    return null;
                }

                int.TryParse(
                    ExtractValue(input, "Logical Device number"),
                    out int logicalDeviceNumber);

                return new ControllerStatusInfo
                {
                    LogicalDeviceNumber = logicalDeviceNumber,
                    LogicalDeviceName = logicalDeviceName,
                    BlockSize = ExtractValue(input, "Block Size of member drives"),
                    RaidLevel = ExtractValue(input, "RAID level"),
                    UniqueIdentifier = ExtractValue(input, "Unique Identifier"),
                    Status = ExtractValue(input, "Status of Logical Device"),
                    AdditionalDetails = ExtractValue(input, "Additional details"),
                    Size = ExtractValue(input, "Size"),
                    ParitySpace = ExtractValue(input, "Parity space"),
                    StripeUnitSize = ExtractValue(input, "Stripe-unit size"),
                    InterfaceType = ExtractValue(input, "Interface Type"),
                    DeviceType = ExtractValue(input, "Device Type"),
                    ReadCacheSetting = ExtractValue(input, "Read-cache setting"),
                    ReadCacheStatus = ExtractValue(input, "Read-cache status"),
                    WriteCacheSetting = ExtractValue(input, "Write-cache setting"),
                    WriteCacheStatus = ExtractValue(input, "Write-cache status"),
                    Partitioned = ExtractValue(input, "Partitioned"),
                    ProtectedByHotSpare = ExtractValue(input, "Protected by Hot-Spare"),
                    Bootable = ExtractValue(input, "Bootable"),
                    FailedStripes = ExtractValue(input, "Failed stripes"),
                    PowerSettings = ExtractValue(input, "Power settings")
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec ParseControllerStatus failed.");
                return null;
            }
        }

        /// <summary>
        /// Always returns a JSON array string. It is "[]" when there is no output or the call
        /// fails, so callers can store it unchanged.
        /// </summary>
        public string GetControllerDevices(int controllerIndex)
        {
            try
            {
                string arcconfOutput = ExecuteArcconfCommand(
                    $"GETCONFIG {controllerIndex} PD");

                if (string.IsNullOrWhiteSpace(arcconfOutput))
                {
                    return "[]";
                }

                var physicalDevices = ParseControllerDevices(arcconfOutput);

                return JsonConvert.SerializeObject(physicalDevices);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec GetControllerDevices failed for controller {ControllerIndex}.",
                    controllerIndex);

                return "[]";
            }
        }

        /// <summary>
        /// Splits at each "Device #" marker and skips part 0. Enclosure services devices are left
        /// out. A section is kept only when a leading device number and a State line are both
        /// found. For example, "0\n State : Online" yields device 0 with state Online.
        /// </summary>
        public List<PhysicalDeviceInfo> ParseControllerDevices(string input)
        {
            var physicalDeviceList = new List<PhysicalDeviceInfo>();

            if (string.IsNullOrWhiteSpace(input))
            {
                return physicalDeviceList;
            }

            try
            {
                string[] deviceParts =
                    Regex.Split(input, "Device\\s+#", RegexOptions.IgnoreCase);

                for (int i = 1; i < deviceParts.Length; i++)
                {
                    string section = deviceParts[i];

                    if (section.IndexOf(
                            "Enclosure Services Device",
                            StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        continue;
                    }

                    var deviceNumberMatch = Regex.Match(
                        section,
                        @"^\s*(\d+)",
                        RegexOptions.CultureInvariant);

                    // The number must start the section, apart from leading whitespace. A section
                    // without it is logged at debug level and skipped.
                    if (!deviceNumberMatch.Success ||
                        !int.TryParse(
                            deviceNumberMatch.Groups[1].Value,
                            out int deviceNumber))
                    {
                        _logger.LogDebug(
                            "Adaptec ParseControllerDevices: Could not determine device number.");
                        continue;
                    }

                    string state = ExtractValue(section, "State");

                    if (string.IsNullOrWhiteSpace(state))
                    {
                        continue;
                    }

                    var physicalDevice = new PhysicalDeviceInfo
                    {
                        DeviceNumber = deviceNumber,
                        State = state,
                        BlockSize = ExtractValue(section, "Block Size"),
                        Supported = ExtractValue(section, "Supported"),
                        ProgrammedMaxSpeed = ExtractValue(section, "Programmed Max Speed"),
                        TransferSpeed = ExtractValue(section, "Transfer Speed"),
                        ReportedChannelDevice = ExtractValue(section, "Reported Channel,Device\\(T:L\\)"),
                        ReportedLocation = ExtractValue(section, "Reported Location"),
                        ReportedESD = ExtractValue(section, "Reported ESD\\(T:L\\)"),
                        Vendor = ExtractValue(section, "Vendor"),
                        Model = ExtractValue(section, "Model"),
                        Firmware = ExtractValue(section, "Firmware"),
                        SerialNumber = ExtractValue(section, "Serial number"),
                        ReservedSize = ExtractValue(section, "Reserved Size"),
                        UsedSize = ExtractValue(section, "Used Size"),
                        UnusedSize = ExtractValue(section, "Unused Size"),
                        TotalSize = ExtractValue(section, "Total Size"),
                        WriteCache = ExtractValue(section, "Write Cache"),
                        FRU = ExtractValue(section, "FRU"),
                        SMART = ExtractValue(section, "S\\.M\\.A\\.R\\.T\\."),
                        SMARTWarnings = ExtractValue(section, "S\\.M\\.A\\.R\\.T\\. warnings"),
                        PowerState = ExtractValue(section, "Power State"),
                        SupportedPowerStates = ExtractValue(section, "Supported Power States"),
                        SSD = ExtractValue(section, "SSD"),
                        Temperature = ExtractValue(section, "Temperature"),
                        NCQStatus = ExtractValue(section, "NCQ status"),
                        HardwareErrorCount = ParseIntValue(section, "Hardware Error Count"),
                        MediumErrorCount = ParseIntValue(section, "Medium Error Count"),
                        ParityErrorCount = ParseIntValue(section, "Parity Error Count"),
                        LinkFailureCount = ParseIntValue(section, "Link Failure Count"),
                        AbortedCommandCount = ParseIntValue(section, "Aborted Command Count"),
                        SMARTWarningCount = ParseIntValue(section, "SMART Warning Count")
                    };

                    physicalDeviceList.Add(physicalDevice);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec ParseControllerDevices failed.");
            }

            return physicalDeviceList;
        }

        /// <summary>
        /// Returns the parsed version data as JSON, or null when there is no output, when parsing
        /// gives null, or when the call fails.
        /// </summary>
        public string GetVersionInfo(int controllerId = 1)
        {
            try
            {
                string rawVersion = ExecuteArcconfCommand(
                    $"GETVERSION {controllerId}");

                if (string.IsNullOrWhiteSpace(rawVersion))
                {
                    return null;
                }

                var versionAdaptec = ParseControllerVersion(rawVersion);

                if (versionAdaptec == null)
                {
                    return null;
                }

                return JsonConvert.SerializeObject(versionAdaptec);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec GetVersionInfo failed for controller {ControllerIndex}.",
                    controllerId);
                return null;
            }
        }

        /// <summary>
        /// Once the input is non-blank, an object is always returned, even if no key matched and
        /// every field is null. Only an exception returns null.
        /// </summary>
        public ControllerVersionInfo ParseControllerVersion(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            try
            {
                return new ControllerVersionInfo
                {
                    Firmware = ExtractValue(input, "Firmware"),
                    StagedFirmware = ExtractValue(input, "Staged Firmware"),
                    BIOS = ExtractValue(input, "BIOS"),
                    Driver = ExtractValue(input, "Driver"),
                    BootFlash = ExtractValue(input, "Boot Flash"),
                    CPLD = ExtractValue(
                        input,
                        "CPLD.*?\\(Load version/ Flash version\\)"),
                    SEEPROM = ExtractValue(
                        input,
                        "SEEPROM.*?\\(Load version/ Flash version\\)"),
                    FCTCustomInitStringVersion = ExtractValue(
                        input,
                        "FCT Custom Init String Version")
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Adaptec ParseControllerVersion failed.");
                return null;
            }
        }

        /// <summary>
        /// Expects a line shaped like "Controller N: : status, Slot n, mode, name, serial, wwn",
        /// with comma-separated fields. Of the captured groups, only ID, Name and SerialNumber are
        /// used.
        /// </summary>
        private static readonly Regex _controllerRegex = new Regex(
            @"Controller (?<ID>\d+):\s*:\s*(?<Status>[^,]+),\s*Slot (?<Slot>\d+),\s*(?<Mode>[^,]+),\s*(?<Name>[^,]+),\s*(?<SerialNumber>[^,]+),\s*(?<WWN>\S+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Static and side-effect free. Lines that do not fit the pattern are ignored, so output
        /// without controller lines gives an empty list.
        /// </summary>
        public static List<DeviceRaidControllerDto> ParseRaidControllerInfo(string input)
        {
            var controllerList = new List<DeviceRaidControllerDto>();

            if (string.IsNullOrWhiteSpace(input))
            {
                return controllerList;
            }

            foreach (Match match in _controllerRegex.Matches(input))
            {
                if (int.TryParse(match.Groups["ID"].Value, out int controllerIndex))
                {
                    controllerList.Add(new DeviceRaidControllerDto
                    {
                        Index = controllerIndex,
                        Name = match.Groups["Name"].Value.Trim(),
                        SerialNumber = match.Groups["SerialNumber"].Value.Trim()
                    });
                }
            }

            return controllerList;
        }

        /// <summary>
        /// Returns the raw GETLOGS text unparsed, or an empty string when arcconf fails.
        /// </summary>
        public string GetControllerLog(int controllerIndex)
        {
            return ExecuteArcconfCommand(
                $"GETLOGS {controllerIndex} DEVICE");
        }

        /// <summary>
        /// Returns the same raw GETCONFIG text that UpdateRaidData stores in RAWInformation.
        /// </summary>
        public string GetControllerRawInformation(int controllerIndex)
        {
            return ExecuteArcconfCommand(
                $"GETCONFIG {controllerIndex}");
        }

        public string GetRaidControllersString()
        {
            return ExecuteArcconfCommand("LIST");
        }

        /// <summary>
        /// Finds the first line of the form "key : value", ignoring case and leading whitespace,
        /// and returns the trimmed value. For example, "   State : Online  " gives "Online". A key
        /// with nothing after its colon gives an empty string rather than null.
        /// </summary>
        private static string ExtractValue(string section, string key)
        {
            if (string.IsNullOrWhiteSpace(section) ||
                string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // The key is spliced into the pattern unescaped, so callers must escape regex
            // metacharacters. With (?m), ^ and $ bind to each line, and only the first matching
            // line in the section is used.
            var match = Regex.Match(
                section,
                @"(?im)^\s*" + key + @"\s*:\s*(.*?)\s*$",
                RegexOptions.CultureInvariant);

            if (!match.Success)
            {
                return null;
            }

            return match.Groups[1].Value.Trim();
        }

        /// <summary>
        /// Returns 0 both for a missing key and for a value that is not a plain integer, such as
        /// "12 errors".
        /// </summary>
        private static int ParseIntValue(string input, string key)
        {
            if (int.TryParse(
                    ExtractValue(input, key),
                    out int value))
            {
                return value;
            }

            return 0;
        }

        /// <summary>
        /// Calculates the highest warning level from all LogicalDevices.
        /// 0 = All OK
        /// 1 = Degraded or otherwise not optimal
        /// 2 = Failed
        /// </summary>
        private static int GetWarningLevel(List<ControllerStatusInfo> statusList)
        {
            // A null or empty list counts as healthy.
            if (statusList == null || statusList.Count == 0)
            {
                return 0;
            }

            int warningLevel = 0;

            foreach (var item in statusList)
            {
                // Blank statuses are ignored, so a list whose statuses are all blank returns 0.
                if (item == null || string.IsNullOrWhiteSpace(item.Status))
                {
                    continue;
                }

                // Failed outranks everything else, so the method returns at the first match. For
                // example, ["Degraded", "Failed"] gives 2.
                if (item.Status.IndexOf(
                        "Failed",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return 2;
                }

                if (item.Status.IndexOf(
                        "Degraded",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    warningLevel = Math.Max(warningLevel, 1);
                }
                else if (!string.Equals(
                            item.Status,
                            "Optimal",
                            StringComparison.OrdinalIgnoreCase))
                {
                    warningLevel = Math.Max(warningLevel, 1);
                }
            }

            return warningLevel;
        }

        /// <summary>
        /// Uses the same ranking as GetWarningLevel. It returns the first Failed item at once,
        /// otherwise the first non-optimal item, or null when every status is Optimal or blank.
        /// </summary>
        private static ControllerStatusInfo GetWorstStatus(
            List<ControllerStatusInfo> statusList)
        {
            if (statusList == null)
            {
                return null;
            }

            ControllerStatusInfo worstStatus = null;

            foreach (var item in statusList)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Status))
                {
                    continue;
                }

                if (item.Status.IndexOf(
                        "Failed",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return item;
                }

                if (item.Status.IndexOf(
                        "Degraded",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Only the first non-optimal item is kept, so among several degraded devices
                    // the earliest one names the incident.
                    if (worstStatus == null)
                    {
                        worstStatus = item;
                    }
                }
                else if (!string.Equals(
                            item.Status,
                            "Optimal",
                            StringComparison.OrdinalIgnoreCase))
                {
                    if (worstStatus == null)
                    {
                        worstStatus = item;
                    }
                }
            }

            return worstStatus;
        }

        /// <summary>
        /// Returns stdout, or an empty string when the tool is missing, does not start, times out
        /// or throws. A non-zero exit code is logged, but the output is still returned.
        /// </summary>
        public string ExecuteArcconfCommand(string command)
        {
            string pathTools = GlobalData.PATH_AGENT_TOOLS;
            string arcconfPath = Path.Combine(pathTools, "arcconf.exe");

            // This check happens before the lock is taken, so a missing executable never waits
            // behind other calls.
            if (!File.Exists(arcconfPath))
            {
                _logger.LogWarning("ARCConf executable not found. Path: {Path}", arcconfPath);
                return string.Empty;
            }

            // Blocks the calling thread until no other arcconf run is active in the process.
            _arcconfExecutionLock.Wait();

            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = arcconfPath,
                    Arguments = command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(arcconfPath)
                };

                using var process = new Process
                {
                    StartInfo = processStartInfo
                };

                var stopwatch = Stopwatch.StartNew();

                _logger.LogDebug("ARCConf: Starting command '{Command}'.", command);

                if (!process.Start())
                {
                    _logger.LogError("ARCConf: Failed to start command '{Command}'.", command);
                    return string.Empty;
                }

                int processId = process.Id;

                // Both streams are read asynchronously before the wait. A full stdout or stderr
                // pipe therefore cannot stall the child while WaitForExit waits.
                Task<string> stdoutTask = process.StandardOutput.ReadToEndAsync();
                Task<string> stderrTask = process.StandardError.ReadToEndAsync();

                // The timeout converts to 120000 milliseconds.
                bool exited = process.WaitForExit((int)_arcconfTimeout.TotalMilliseconds);

                if (!exited)
                {
                    stopwatch.Stop();

                    _logger.LogError(
                        "ARCConf: Command '{Command}' timed out after {Timeout}. PID: {ProcessId}",
                        command,
                        _arcconfTimeout,
                        processId);

                    try
                    {
                        if (!process.HasExited)
                        {
                            // Kills the whole process tree, so child processes started by arcconf
                            // do not outlive it.
                            process.Kill(entireProcessTree: true);
                        }
                    }
                    catch (Exception exKill)
                    {
                        _logger.LogError(
                            exKill,
                            "ARCConf: Failed to terminate timed out process. Command: {Command}, PID: {ProcessId}",
                            command,
                            processId);
                    }

                    try
                    {
                        // Gives the kill up to 5 seconds to take effect. The result is ignored
                        // because the method returns an empty string anyway.
                        process.WaitForExit(5000);
                    }
                    catch
                    {
                        // Ignore the result if the process cannot be terminated cleanly.
                    }

                    return string.Empty;
                }

                // The process has exited, so both reads finish once the streams reach their end.
                string stdout = stdoutTask.GetAwaiter().GetResult();
                string stderr = stderrTask.GetAwaiter().GetResult();

                stopwatch.Stop();

                _logger.LogDebug(
                    "ARCConf: Command '{Command}' finished. ExitCode: {ExitCode}, DurationMs: {DurationMs}, OutputLength: {OutputLength}, ErrorLength: {ErrorLength}",
                    command,
                    process.ExitCode,
                    stopwatch.ElapsedMilliseconds,
                    stdout?.Length ?? 0,
                    stderr?.Length ?? 0);

                if (!string.IsNullOrWhiteSpace(stderr))
                {
                    // Stderr is logged as an error whenever it contains text, even if the exit
                    // code is 0.
                    _logger.LogError(
                        "ARCConf command '{Command}' stderr: {Error}",
                        command,
                        LimitLogText(stderr, 8000));
                }

                if (!string.IsNullOrWhiteSpace(stdout))
                {
                    _logger.LogDebug(
                        "ARCConf command '{Command}' stdout: {Output}",
                        command,
                        LimitLogText(stdout, 8000));
                }

                if (process.ExitCode != 0)
                {
                    _logger.LogWarning(
                        "ARCConf: Command '{Command}' returned ExitCode {ExitCode}.",
                        command,
                        process.ExitCode);
                }

                return stdout ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "ARCConf ExecuteArcconfCommand failed. Command: {Command}",
                    command);
                return string.Empty;
            }
            finally
            {
                // Runs on every path after the Wait, including the timeout return and exceptions,
                // so the semaphore is always released.
                _arcconfExecutionLock.Release();
            }
        }

        /// <summary>
        /// Caps logged text. For example, a 10000-character value becomes its first 8000
        /// characters, followed by a note giving the original length of 10000.
        /// </summary>
        private static string LimitLogText(string value, int maxLength = 8000)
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
    }
}
