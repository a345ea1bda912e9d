/*
 * Turns the text replies of device command-line queries into model objects: GetCommans supplies
 * the command string for each query, and the static Transform methods parse the replies. Each
 * parser splits the reply into segments on '\n' with MemoryUtil.ExtractString, skips the first two
 * segments and reads rows from the third on, handing each row to the matching model's Transform.
 * Most parsers drop rows whose result lacks a name or id. TransformBasicData instead folds 'key |
 * value' rows into a dictionary through GetDicts, and the private Transform maps the known keys
 * onto a BasicInfo and its SSHDevice, converting units on the way. The parsers share no state; all
 * return null for an empty reply, and several also for a reply that fails a first-word check.
 */
using System.Linq;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;

namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class BasicInfo
{ 
    public Guid DeviceId { get; set; }
    public SSHDevice?  DeviceBase { get; set; }
    public string? Version { get; set; }
    public string? Build { get; set; }
    public bool IsRelease { get; set; }
    public bool Licenced { get; set; }
    public ClamAV? ClamAv { get; set; }
    /// <summary>
    /// StorageFree is bytes over 2^30, while SSHDevice.Storage is set as bytes over 10^9.
    /// </summary>
    public double? StorageFree { get; set; }
    /// <summary>
    /// CpuLoad is 100 minus the idle and iowait percentages, taken as an absolute value.
    /// </summary>
    public double? CpuLoad { get; set; }
    /// <summary>
    /// MemoryAvailable is a percentage of total memory, not an amount.
    /// </summary>
    public double? MemoryAvailable { get; set; }
    /// <summary>
    /// UpTime is a point in time (the given system time plus the parsed uptime span), not a
    /// duration.
    /// </summary>
    public DateTime  UpTime { get; set; }
    public int  Connections { get; set; }
    
    public string? OldOsVersion { get; set; }
    public string? CurrentOsVersion { get; set; }
    public string? NewOsVersion { get; set; }
    public string? ToUpdate { get; set; }
    
    public List<SecurePointInterfaces>? Adapters { get; set; }
    public List<UserModel>? Users { get; set; }
    public List<LoggedUsers>? CurrentUsers { get; set; }
    public List<App>? AppsStatus { get; set; }
    public List<ServicesModel>? Services { get; set; }
    public string? Manufacturer { get; set; }

    /// <summary>
    /// Maps each query enum value to the command text sent to the device; values without a case get
    /// an empty string from the default branch.
    /// </summary>
    public static string GetCommans(GetSecurePointBaseCommandEnum command)
    {
        switch(command)
        {
            case GetSecurePointBaseCommandEnum.GetApps:
                return "appmgmt status";
            case GetSecurePointBaseCommandEnum.StopApps:
                return "appmgmt stop";
            case GetSecurePointBaseCommandEnum.StartApps:
                return "appmgmt start";
            case GetSecurePointBaseCommandEnum.UsersList:
                return "user get";
            case GetSecurePointBaseCommandEnum.LoggedUsers:
                return "user who";
            case GetSecurePointBaseCommandEnum.Getservices:
                return "service get";
            case GetSecurePointBaseCommandEnum.GetCurrentStateOpenVpn:
                return "openvpn status";
            case GetSecurePointBaseCommandEnum.GetOpenVpn:
                return "openvpn get";
            case GetSecurePointBaseCommandEnum.ListClientlessVpn:
                return "clientlessvpn list";
            case GetSecurePointBaseCommandEnum.GetCertificates:
                return "cert get";
            case GetSecurePointBaseCommandEnum.GetDNS:
                return "dns get";
            case GetSecurePointBaseCommandEnum.GetInterfaces:
                return "interface get";
            case GetSecurePointBaseCommandEnum.GetInterfacesNeighbor:
                return "interface neighbor get";
            case GetSecurePointBaseCommandEnum.GetServer:
                return "server get";
            case GetSecurePointBaseCommandEnum.GetSystemInfo:
                return "system info";
            case GetSecurePointBaseCommandEnum.GetConfigXML:
                return "system config xmlreport";
            case GetSecurePointBaseCommandEnum.GetWlan:
                return "wlan get";
            case GetSecurePointBaseCommandEnum.GetDate:
                return "system date get";
            default:
                return "";
        }
    }
    public static List<App>? TransformApps(string data)
    {
        // Returns null unless the reply is non-empty and begins with "application"; a reply that
        // passes yields a list, which may be empty.
        if(!string.IsNullOrEmpty(data) && data.StartsWith("application"))
        {
            var memories = MemoryUtil.ExtractString(data.AsMemory(), '\n');
            var result = new List<App>();
            // Starting at index 2 keeps the first two segments from being parsed as rows; rows
            // whose App has no name are dropped.
            for(var i = 2; i < memories.Count(); i++)
            {
               var memory = memories.ElementAt(i);
               var transformest = App.Transform(memory);

                if(transformest !=null && !string.IsNullOrEmpty(transformest.Name))
                {
                    result.Add(transformest);
                }
            }
            return result;
        }
        return null;

    }
    public static List<SecurePointInterfaces>?TransformInterfaces(string data)
    {
        // Unlike TransformApps, this guard rejects replies that begin with "id" and returns null
        // for them.
        if (!string.IsNullOrEmpty(data) && !data.StartsWith("id"))
        {
            var memories = MemoryUtil.ExtractString(data.AsMemory(), '\n');
            var result = new List<SecurePointInterfaces>();
            var issqosContaint = false;
            // A "|qos" or "|adi" anywhere in the reply marks an extra column; each flag shifts the
            // indexes SecurePointInterfaces.Transform reads, so both are decided once for the
            // whole reply.
            if(data.Contains("|qos"))
            {
                issqosContaint = true;
            }
            var issadiContaint = false;
            if(data.Contains("|adi"))
            {
                issadiContaint = true;
            }
            for (var i = 2; i < memories.Count(); i++)
            {
                var memory = memories.ElementAt(i);
                
                var transformest = SecurePointInterfaces.Transform(memory, issqosContaint, issadiContaint);
                if (transformest!=null && !string.IsNullOrEmpty(transformest.Name))
                {
                    result.Add(transformest);
                }
            }
            return result;
        }
        return null;
    }
    public static List<UserModel>? TransformUsers(string? users)
    {
        // Null for empty input or a reply beginning with "name"; otherwise rows from the third
        // segment on that yield a named UserModel.
        if (!string.IsNullOrEmpty(users) && !users.StartsWith("name"))
        {
            var memories = MemoryUtil.ExtractString(users.AsMemory(), '\n');
            var result = new List<UserModel>();
            for (var i = 2; i < memories.Count(); i++)
            {
                var memory = memories.ElementAt(i);
                var transformest = UserModel.Transform(memory);
                if (transformest !=null && !string.IsNullOrEmpty(transformest.Name))
                {
                    result.Add(transformest);
                }
            }
            return result;
        }
        return null;
    }
    public static List<LoggedUsers>? TransformLoggedUsers(string? loggedUsers)
    {
        // Same pattern, with "service" as the rejected first word.
        if (!string.IsNullOrEmpty(loggedUsers) && !loggedUsers.StartsWith("service"))
        {
            var memories = MemoryUtil.ExtractString(loggedUsers.AsMemory(), '\n');
            var result = new List<LoggedUsers>();
            for (var i = 2; i < memories.Count(); i++)
            {
                var memory = memories.ElementAt(i);
                var transformest = LoggedUsers.Transform(memory);
                if (transformest !=null && !string.IsNullOrEmpty(transformest.Name))
                {
                    result.Add(transformest);
                }
            }
            return result;
        }
        return null;
    }
    public static List<ServicesModel>? Transformservices(string? data, bool isTest = false)
    {
        if (!string.IsNullOrEmpty(data))
        {
            var result = new List<ServicesModel>();
            var memories = MemoryUtil.ExtractString(data.AsMemory(), '\n');
            // Column positions come from the header segment rather than fixed indexes; e.g. a
            // header "id | name | proto | ct_helper | src-ports | dst-ports" gives [0,1,2,3,4,5],
            // and a header without ct_helper leaves slot 3 null.
            var titles = memories.ElementAt(0);
            var nmbs = Getnmbrs(titles, new [] {@"id", @"name", @"proto", @"ct_helper", @"src-ports", @"dst-ports"});
            // Two or fewer segments means there are no data rows, so an empty list is returned
            // rather than null.
            if (memories.Count() > 2)
            {
                foreach (var memory in memories.Skip(2))
                {
                    // A row that throws, such as one shorter than a header position, is skipped;
                    // the message is printed only when isTest is set.
                    try
                    {
                        var transformest = ServicesModel.Transform(memory, nmbs);
                        if (transformest != null)
                        {
                            // Rows whose id is missing or not positive are dropped.
                            if(transformest.Id.HasValue)
                            {
                                result.Add(transformest);
                            }
                        }
                    }
                    catch(Exception exe )
                    {
                        if(isTest)
                        {
                            Console.WriteLine(" Transformservices ex:" + exe.Message + " " + memory.ToString());
                        }
                    }

                }

                return result;
            }
            return new List<ServicesModel>();
        }
        return null;
    }
    public static List<BaseReportModel>? TransformReport(string? data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            var memories = MemoryUtil.ExtractString(data.AsMemory(), '\n');
            if (memories.Count() > 2)
            {
                // Header fields become the Name of each report entry, paired with row fields by
                // position.
                var titles = memories.ElementAt(0).ToString().Split(@"|").Select(y=> y.ToString().Trim()).ToArray();
                var counter = 0;
                var result = new List<BaseReportModel>();
                foreach(var memory in memories.Skip(2))
                {
                    // Rows without '|' add nothing but still advance counter, so CntNmb keeps the
                    // row's position among data rows and the numbers can have gaps.
                    if(memory.Span.Contains('|'))
                    {
                       var data1 = memory.ToString().Split('|').Select(y=> y.ToString().Trim()).ToArray();
                       // Rows with fewer fields than the header are ignored and extra fields are
                       // dropped; e.g. titles [a, b] and row "1 | 2 | 3" give (a, 1) and (b, 2),
                       // both with that row's CntNmb.
                       if(titles.Length <= data1.Length)
                        {
                            for (var k = 0; k < titles.Length; k++)
                            {
                                result.Add(new BaseReportModel()
                                {
                                    Name = titles[k],
                                    Value = data1[k],
                                    CntNmb = counter
                                });
                                
                            }
                        }
                    }
                    counter++;
                }
                return result;
            }
            return new List<BaseReportModel>();
        }
        return null;
    }
    public static BasicInfo? TransformBasicData(string basedata, DateTime systemTime, string manufacturer = "Securepoint")
    {
        // Requires the reply to begin with "attribute" and to have more than three segments; the
        // first two are skipped and the rest go to Transform.
        if(!string.IsNullOrEmpty(basedata) && basedata.StartsWith("attribute"))
        {
            var memories = MemoryUtil.ExtractString(basedata.AsMemory(), '\n');
            var listeMemories = memories.ToList();
            if (memories.Count() > 3)
            {
                var host = Transform(memories.Skip(2), systemTime);
                if (host !=null)
                {
                    host.Manufacturer = manufacturer;
                    return host;
                }
                return null;
            }
            return null;
        }
        return null;
    }


    /// <summary>
    /// Builds the key/value dictionary once, then fills a new BasicInfo and its SSHDevice from the
    /// known keys; absent or unparsable keys leave fields at their defaults, so this method never
    /// returns null.
    /// </summary>
    private static BasicInfo? Transform(IEnumerable<ReadOnlyMemory<char>> memories, DateTime date)
    {
        // Keys are matched exactly and case-sensitively, so spellings such as "CPU Name" and
        // "hostname" must match the device's output.
        var dicts = GetDicts(memories);

        var result = new BasicInfo();
        result.DeviceBase = new SSHDevice();

        if (dicts.ContainsKey("flavor"))
        {
            // Only the exact value "release" sets IsRelease.
            result.IsRelease = dicts["flavor"] == "release";
        }
        if (dicts.ContainsKey("hostname"))
        {
            result.DeviceBase.HostName = dicts["hostname"];
        }
        if (dicts.ContainsKey("version"))
        {
            result.Version = dicts["version"];
        }
        if (dicts.ContainsKey("build"))
        {
            result.Build = dicts["build"];
        }
        if (dicts.ContainsKey("productname"))
        {
            result.DeviceBase.ProductName = dicts["productname"];
        }
        if (dicts.ContainsKey("licensed"))
        {
            // Any licensed value that contains neither "failed" nor "expired" counts as licensed.
            result.Licenced = !dicts["licensed"].Contains("failed") && !dicts["licensed"].Contains("expired");
        }
        if (dicts.ContainsKey("hardware serialnumber"))
        {
            result.DeviceBase.SerialNumber = dicts["hardware serialnumber"];
        }
        // ClamAv is created by the first of the three clamav_ keys present; the later blocks test
        // for the earlier keys so they reuse that object instead of replacing it and losing fields
        // already set.
        if (dicts.ContainsKey("clamav_lastupdate"))
        {
            result.ClamAv = new ClamAV();
            result.ClamAv.LastUpdate = ParseDate(dicts["clamav_lastupdate"]);
        }
        if (dicts.ContainsKey("clamav_lastrun"))
        {
            if (!dicts.ContainsKey("clamav_lastupdate"))
            {
                result.ClamAv = new ClamAV();
            }
            result.ClamAv.LastRun = ParseDate(dicts["clamav_lastrun"]);
        }
        if (dicts.ContainsKey("clamav_state"))
        {
            if (!dicts.ContainsKey("clamav_lastupdate") && !dicts.ContainsKey("clamav_lastrun"))
            {
                result.ClamAv = new ClamAV();
            }
            result.ClamAv.CurrentState = dicts["clamav_state"];
        }
        if (dicts.ContainsKey("storage") && long.TryParse(dicts["storage"], out var storage))
        {
            // Storage is divided by 10^9, so 500000000000 becomes 500; free storage is read only
            // when total storage is positive and is divided by 2^30, so 2147483648 becomes 2.
            if (storage > 0)
            {
                result.DeviceBase.Storage = storage / Math.Pow(10, 9);
                if (dicts.ContainsKey("storage free") && long.TryParse(dicts["storage free"], out var storagefree)
                                                      && storagefree > -1)
                {
                    result.StorageFree = storagefree / 1048576.0 / 1024.0;
                }
            }
        }


        if (dicts.ContainsKey("CPU Name"))
        {
            result.DeviceBase.CPUName = dicts["CPU Name"];
        }
        // Frequency in MHz is divided by 1000, e.g. 2400 gives 2.4.
        if (dicts.ContainsKey("CPU Mhz") && long.TryParse(dicts["CPU Mhz"], out var connums) && connums > 0)
        {
                result.DeviceBase.CpuFrequency = connums / 1000.0;
        }

        if (dicts.ContainsKey("Mem Total") && long.TryParse(dicts["Mem Total"], out var memtotal))
        {
            if (memtotal > 0)
            {
                // Total memory is divided by 2^20, e.g. 8388608 gives 8; MemoryAvailable is free
                // over total as a percent, so 2097152 of 8388608 gives 25.
                result.DeviceBase.Memory = memtotal/ 1048576.0;

                if (dicts.ContainsKey("Mem Avail") && long.TryParse(dicts["Mem Avail"], out var memfree) &&
                    memfree > 0)
                {
                    result.MemoryAvailable =(memfree / (double)memtotal) * 100;
                };
            }
        }
        // Idle and Iowait are percent strings; '%' is stripped and their sum is taken from 100,
        // e.g. "90%" and "2%" give a load of 8, and an unparsable one counts as 0.
        if (dicts.ContainsKey("Idle") || dicts.ContainsKey("Iowait"))
        {
            double sec = 0;
            if (dicts.ContainsKey("Idle") && double.TryParse(dicts["Idle"].Replace("%", ""), out var secOne))
            {
                sec = secOne;
            }

            if (dicts.ContainsKey("Iowait") && double.TryParse(dicts["Iowait"].Replace("%", ""), out var secTwo))
            {
                sec += secTwo;
            }

            result.CpuLoad = Math.Abs(100 - sec);
        }
        // The parsed span is added to the given date, e.g. 02:30:00 puts UpTime two and a half
        // hours after date.
        if (dicts.ContainsKey("Uptime") && TimeSpan.TryParse(dicts["Uptime"], out var span))
        {
            result.UpTime = date.Add(span);
        }
        if (dicts.ContainsKey("old"))
        {
            result.OldOsVersion = dicts["old"];
        }
        if (dicts.ContainsKey("Connections") && int.TryParse(dicts["Connections"], out var con))
        {
            // Negative counts are ignored, leaving Connections at 0.
            if (con > -1)
            {
                result.Connections = con;
            }
        }

        if (dicts.ContainsKey("cur"))
        {
            result.CurrentOsVersion = dicts["cur"];
        }
        // "none" here and "nothing" for update_hint count as no value and leave the fields null.
        if (dicts.ContainsKey("new") && dicts["new"] != "none")
        {
            result.NewOsVersion = dicts["new"];
        }
        if (dicts.ContainsKey("update_hint") && dicts["update_hint"] != "nothing")
        {
            result.ToUpdate = dicts["update_hint"];
        }

        return result;

    }
    /// <summary>
    /// Null for text DateTime.TryParse rejects, so an unreadable clamav date leaves only that field
    /// empty.
    /// </summary>
    private static DateTime? ParseDate(string val)
    {
      if(DateTime.TryParse(val, out var dat))
      {
        return dat;
      }
      return null;
    }
    /// <summary>
    /// Every segment containing '|' contributes its first field as key and its second as value,
    /// with '\r' removed and spaces trimmed; fields after the second are ignored and segments
    /// without '|' are skipped.
    /// </summary>
    private static Dictionary<string, string> GetDicts(IEnumerable<ReadOnlyMemory<char>> memories)
    {
        var dict = new Dictionary<string, string>();
        for(var i = 0; i < memories.Count(); i++)
        {
            var memory = memories.ElementAt(i);
            // The '|' check means Split yields at least two fields, so ElementAt(1) stays in
            // range.
            if(memory.Span.Contains('|'))
            {
                memory.ToArray();
                var memore = memory.ToString().Split(@"|").AsEnumerable();
                if (memore.Any())
                {
                    // Both branches add the same way; a duplicate key makes Add throw, the
                    // exception is swallowed, and the first value seen for a key is kept.
                    if (memore.ElementAt(0).Contains("\r"))
                    {
                        try
                        {
                            dict.Add(memore.ElementAt(0).Replace("\r", "").Trim(), memore.ElementAt(1).Replace("\r", "").Trim());
                        }
                        catch(Exception ex)
                        {
                            
                        }

                    }
                    else
                    {
                        try
                        {
                            dict.Add(memore.ElementAt(0).Replace("\r", "").Trim(), memore.ElementAt(1).Replace("\r", "").Trim());
                        }
                        catch(Exception ex)
                        {
                            
                        }
                    }
                }

            }
            
            
        }
        return dict;

    }

    /// <summary>
    /// For each wanted column name, finds the index of the first trimmed header field equal to it,
    /// case-sensitively; names not found stay null.
    /// </summary>
    private static int?[] Getnmbrs(ReadOnlyMemory<char> readOnlyMemory, string[] strings)
    {
        var result = new int?[strings.Length];
        var data = readOnlyMemory.ToString().Split(@"|").AsEnumerable().Select(s => s.ToString().Trim()).ToArray();
        for(var i =0; i < result.Length;i++)
        {
            for(var j = 0; j < data.Length; j++)
            {
                if(strings[i] == data[j])
                {
                    result[i] = j;
                    break;
                }
            }
        }
        return result;
    }
}
