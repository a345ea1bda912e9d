/*
 * Queries RAID controllers by running the storcli64 tool and parsing its text output with regular
 * expressions, then stores the results on the server and raises incidents when a monitored
 * controller leaves the optimal state. UpdateRaidData rebuilds CurrentRaidController from "show"
 * output, fills each entry from "/cN show" and "/cN show all", and sends it to the server, which
 * returns the Monitor flag. MonitorRaidController reads that list, so it does nothing until
 * UpdateRaidData has run. WarningStatus is the shared state between the two: it is set when a
 * ticket is raised, kept across rebuilds, and cleared once the status reads optimal again.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using welreTix.netcore.Data;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace welreTix.netcore.Controller.RaidController;
public class IntelRaidController : IRaidController
{

    private readonly ILogger _logger;
    /// <summary>
    /// Null until the first UpdateRaidData call; each update replaces the whole list rather than
    /// editing it.
    /// </summary>
    public List<DeviceRaidControllerDto>? CurrentRaidController { get; set; }

    public IntelRaidController(ILogger<object> logger)
    {
        this._logger = logger;
    }

    public async Task<bool> UpdateRaidData()
    {

        CurrentRaidController ??= new List<DeviceRaidControllerDto>();

        // Replaces the list on every call. WarningStatus is carried over from the previous item
        // with the same index.
        var _previousControllers = CurrentRaidController;
        CurrentRaidController = ParseRaidControllerInfo(GetRaidControllersString());
        
        foreach(DeviceRaidControllerDto _controllerItem in CurrentRaidController){
            _controllerItem.DeviceId   = GlobalData.DeviceId;
            // Matching is by controller index, so a controller renumbered between runs loses its
            // carried status.
            var _previousItem = _previousControllers.FirstOrDefault(p => p.Index == _controllerItem.Index);
            if(_previousItem != null){_controllerItem.WarningStatus = _previousItem.WarningStatus;}
            // Each controller costs four storcli runs: "show all" twice (devices, raw text) and
            // "show" twice (version, status).
            _controllerItem.RaidInfo   = GetControllerDevices(_controllerItem.Index);
            _controllerItem.Log        = GetControllerLog(_controllerItem.Index);
            _controllerItem.VersionInfo = GetVersionInfo(_controllerItem.Index);
            _controllerItem.Status      = GetControllerStatus(_controllerItem.Index);
            _controllerItem.RAWInformation = GetRawInformation(_controllerItem.Index);
            if(String.IsNullOrEmpty(_controllerItem.SerialNumber)){
                // Gives a stable fallback key when no serial is known, e.g. index 0 becomes
                // "unknown#0"; MonitorRaidController builds the incident WarningType from this
                // value.
                _controllerItem.SerialNumber = "unknown#"+_controllerItem.Index.ToString();
            }
            var _newData = await GlobalData.Connection.InsertOrUpdateDeviceRaidController(_controllerItem);
            // Only the Monitor flag is taken from the server reply; it decides whether
            // MonitorRaidController checks this controller.
            _controllerItem.Monitor = _newData.Monitor;
        }
        
        return true;
    }

    public string GetControllerLog(int controllerIndex)
    {
        // Always empty; no storcli log command is issued.
        return String.Empty;
    }

    public string GetRawInformation(int controllerIndex)
    {
        // Same command as GetControllerDevices, but the output is returned unparsed.
        var controllerDev = ExecuteStorCliCommand($"/c{controllerIndex} show all");
        return controllerDev;
    }
    public string GetControllerDevices(int controllerIndex)
    {
        var controllerDev = ExecuteStorCliCommand($"/c{controllerIndex} show all");
        try{
            // Parse failures are logged and turned into the JSON text "[]", so callers always get
            // a JSON array string.
            return JsonConvert.SerializeObject(ParseControllerDevices(controllerDev));
        }catch(Exception _e){
            _logger.LogError("RAID GetControllerDevices: "+_e);
        }
        return "[]";
    }

    public static List<PhysicalDeviceInfo> ParseControllerDevices(string input)
    {
        List<PhysicalDeviceInfo>? devices = new List<PhysicalDeviceInfo>();
        // The device table is expected after the "PD LIST :" marker; if the marker is missing,
        // indexing [1] throws, which GetControllerDevices catches.
        var splitDevices = input.Split("PD LIST :");
        // The match starts at a colon followed by digits and is anchored only at the line end;
        // Model is lazy so the final token is left for SpType.
        string pattern = @"(?<EID>:\d+)\s+(?<DID>\d+)\s+(?<State>\w+)\s+(?<DG>\d+)\s+(?<Size>\S+)\s+(?<Intf>\S+)\s+(?<Med>\S+)\s+(?<SED>\S+)\s+(?<PI>\S+)\s+(?<SeSz>\S+)\s+(?<Model>.+?)\s+(?<SpType>\S+)\s*$";

        Regex regex = new Regex(pattern, RegexOptions.Compiled);
        var lines = splitDevices[1].Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        foreach(var line in lines){
            // Skips the dashed separator lines and the column header row; other lines that fail
            // the regex are dropped silently.
            if (!line.StartsWith("--") && !line.StartsWith("EID") && !string.IsNullOrWhiteSpace(line)){
                var match = regex.Match(line);
                if(match.Success){
                    devices.Add(new PhysicalDeviceInfo{
                        State = match.Groups["State"].Value,
                        TotalSize = match.Groups["Size"].Value,
                        Model = match.Groups["Model"].Value.Trim(),
                        DeviceNumber = Int32.Parse(match.Groups["DID"].Value)
                    });
                }
            }
        }
        return devices;
    }

    public string? GetControllerStatus(int controllerIndex)
    {
        // Runs "/cN show"; an empty result from a failed tool run simply gives no match.
        var controllerStatus = ExecuteStorCliCommand($"/c{controllerIndex} show");
        try{
            List<ControllerStatusInfo>? statusList = new List<ControllerStatusInfo>();
            var devStatus = ParseControllerStatus(controllerStatus);
            // A missing status leaves the list empty, so the JSON is "[]"; any exception yields
            // null instead.
            if(devStatus != null){statusList.Add(devStatus);}
            return JsonConvert.SerializeObject(statusList);
        }catch(Exception _e){
            _logger.LogError("RAID GetControllerStatus: "+_e);
        }
        return null;
    }

    public ControllerStatusInfo? ParseControllerStatus(string input)
    {
        ControllerStatusInfo? controllerInfo = new ControllerStatusInfo();
        // Regex.Match takes only the first virtual drive line. For a line starting "0/0 RAID1 Optl
        // ...", group 3 is "RAID1" and group 4 is "Optl"; group 8 is the word after the size such
        // as "1.818 TB".
        Match match = Regex.Match(input, @"(\d+)/(\d+)\s+(\w+)\s+(\w+)\s+(\w+)\s+(\w+)\s+.*?([\d.]+\s\w+)\s+(\w+)");
        if (match.Success)
        {
            controllerInfo.Status = match.Groups[4].Value;
            controllerInfo.RaidLevel = match.Groups[3].Value;
            // Strips the prefix so "RAID1" is stored as "1".
            if(controllerInfo.RaidLevel.Contains("RAID")){controllerInfo.RaidLevel = controllerInfo.RaidLevel.Replace("RAID", "");}
            controllerInfo.LogicalDeviceName = match.Groups[8].Value;
        }        
        // An empty name means the regex found no line, so null signals "no status" to callers.
        if(String.IsNullOrEmpty(controllerInfo.LogicalDeviceName)){return null;}
        return controllerInfo;
    }

    public string? GetVersionInfo(int controllerId)
    {
        var controllerStatus = ExecuteStorCliCommand($"/c{controllerId} show");
        try{
            return JsonConvert.SerializeObject(ParseControllerVersion(controllerStatus));
        }catch(Exception _e){
            _logger.LogError("StorCli GetVersionInfo: "+_e);
        }
        return null;
    }


    public ControllerVersionInfo? ParseControllerVersion(string input)
    {
        try
        {
            // Missing keys yield "Not Found" rather than null, so an object is returned whenever
            // the parse does not throw.
            var version = new ControllerVersionInfo
            {
                Firmware = ExtractValue(input, "Firmware Version"),
                BIOS = ExtractValue(input, "BIOS Version"),
                Driver = ExtractValue(input, "Driver Version"),

            };

            return version;
        }
        catch (Exception _e)
        {
            _logger.LogError("StorCli ParseControllerVersion " + _e);
        }
        return null;
    }

    private string ExtractValue(string input, string key)
    {
        // The key is placed into the pattern as is; "." stops at the line end, and Trim removes a
        // trailing carriage return.
        Match match = Regex.Match(input, $@"{key}\s*=\s*(.+)");
        return match.Success ? match.Groups[1].Value.Trim() : "Not Found";
    }

    public string GetRaidControllersString()
    {
        var output = ExecuteStorCliCommand("show");
        return output;
    }

    public static List<DeviceRaidControllerDto> ParseRaidControllerInfo(string input)
    {
        List<DeviceRaidControllerDto>? controllers = new List<DeviceRaidControllerDto>();

        // Regex, um die relevanten Daten aus der Eingabe zu extrahieren.
        string pattern = @"\s*(\d+)\s+([\w\s]+?)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+([\w/]+)\s+([\w/]+)\s+(-)\s+(\w+)\s+(\d+)\s+(\w+)";

        var matches = Regex.Matches(input, pattern);

        foreach (Match match in matches)
        {
            controllers.Add(new DeviceRaidControllerDto
            {
                Index = int.Parse(match.Groups[1].Value),
                Name = match.Groups[2].Value.Trim()
            });
        }

        return controllers;
    }



    public string ExecuteStorCliCommand(string command)
    {
        string toolPath = GlobalData.PATH_AGENT_TOOLS + @"storcli64.exe";
        try
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = toolPath,
                    Arguments = command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();

            // Standard output is read to the end before standard error, then the process is
            // awaited.
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            process.WaitForExit();

            if (!string.IsNullOrEmpty(error))
            {
                // Error text is logged but does not stop the standard output from being returned.
                _logger.LogError($"ExecuteStorCliCommand Error {command}: \n{error}");
            }

            return output;
        }
        catch (Exception e)
        {
            _logger.LogError($"ExecuteStorCliCommand Exception: {command} {e}");
        }
        // Reached only after an exception, for example when the tool cannot be started, so callers
        // parse an empty string.
        return string.Empty;

    }
    public async Task<bool> MonitorRaidController()
    {
        if (CurrentRaidController != null)
        {
            foreach (DeviceRaidControllerDto rcItem in CurrentRaidController)
            {
                if (rcItem.Monitor)
                {
                    string? controllerStatus = GetControllerStatus(rcItem.Index);
                    // A null status string is treated as "[]", so the first element is null and
                    // the controller is skipped.
                    ControllerStatusInfo? _statusInfo = JsonConvert.DeserializeObject<List<ControllerStatusInfo>>(controllerStatus ?? "[]")?.FirstOrDefault();
                    if(_statusInfo != null && _statusInfo.Status != "Optl")
                        {
                                // A ticket is raised only while WarningStatus is 0, so a
                                // controller that is already flagged does not get a second ticket.
                                if(rcItem.WarningStatus == 0)
                                {
                                    var _ticket = await GlobalData.Connection.SendDeviceIncident(
                                        new CreateDeviceTicketDto
                                        {
                                            Name = $"RAIDCONTROLLER ({rcItem.Name}, {_statusInfo.LogicalDeviceName}) {_statusInfo.Status}",
                                            Description = controllerStatus ?? "",
                                            WarningType = "DeviceRaidController" + rcItem.SerialNumber,
                                        },
                                        TicketCustomNotificationType.RaidWatcher);

                                    // Attaches the current physical drive list JSON to the new
                                    // ticket as a system comment.
                                    var _comment = new CreateCommentDto
                                    {
                                        Content = GetControllerDevices(rcItem.Index),
                                        UserId = Guid.Empty,
                                        Username = "System",
                                        ReferenceId = _ticket.TaskId,
                                        ViewRestriction = CommentRestriction.None
                                    };

                                    await GlobalData.Connection.SendTicketComment(_comment);

                                    // "Dgrd" or "Pdgd" sets 1 and "Flt" sets 2; any other
                                    // non-"Optl" status leaves WarningStatus at 0.
                                    if(_statusInfo.Status == "Dgrd" || _statusInfo.Status == "Pdgd"){rcItem.WarningStatus = 1;}
                                    else if(_statusInfo.Status == "Flt"){rcItem.WarningStatus = 2;}  

                                    // Refreshes the data; the WarningStatus just set survives
                                    // because UpdateRaidData copies it by index from the list
                                    // being iterated here.
                                    await UpdateRaidData();                                                                       
                                }
                        }
                        else if(_statusInfo != null && rcItem.WarningStatus != 0){
                                // Back to "Optl" after a warning: the flag is cleared and pushed
                                // to the server so a later fault raises a new ticket.
                                rcItem.WarningStatus = 0;                                                                        
                                await GlobalData.Connection.InsertOrUpdateDeviceRaidController(rcItem);
                            }
                }
            }
        }

        return true;
    }
}
