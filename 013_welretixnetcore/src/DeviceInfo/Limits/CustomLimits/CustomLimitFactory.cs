/*
 * Turns SNMP and SSH check results into device tickets and keeps one CustomLimitVisitor per
 * monitored device. CreateTicket builds CreateDeviceTicketDto objects. It picks priority and
 * impact from the error text and takes tenant data from GlobalData. CustomLimitFactory's
 * constructor starts four background loops that share the visitor list under _listLock: limit
 * tasks every second, warn-limit upload every minute, report upload every fifteen minutes and
 * old-data removal every thirty minutes. TransformDev fills the list. The other internal methods
 * find a visitor by device id and forward the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using Newtonsoft.Json;
using static System.Collections.Specialized.BitVector32;
using welreTix.netcore.Enum;
using welreTix.netcore.Data.Vault;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    /// <summary>
    /// Static helpers that only assemble ticket objects; none of them sends or raises a ticket.
    /// </summary>
    static class CreateTicket
    {
        /// <summary>
        /// Returns first unless it is null, empty or whitespace; otherwise it joins name and value
        /// with no separator, each blank part counting as an empty string. Example: first " ", name
        /// "cpu", value "80" gives "cpu80", and all three blank gives "".
        /// </summary>
        internal static string CreateMessage(string first, string name, string value)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrWhiteSpace(first)) return (!string.IsNullOrEmpty(name) && !string.IsNullOrWhiteSpace(name) ? name : "") + (!string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value) ? value : "");
            return first;
        }
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, string v1, string v2)
        {
            // Priority and impact come from v1, the error text itself, and v2 becomes the
            // description.
            var p = GetPrios(v1);
            var t = v1 + "#" + "error";
            return CreteNewTicket($"at {deviceLink}  {v1}", deviceId, t, p.Key, p.Value, v2);
        }
        /// <summary>
        /// Unlike the first overload, priority and impact come from v2, and the warning type ends
        /// in the VersionCode member's name rather than "error".
        /// </summary>
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, string v1, string v2, HardwareLibrary.Snmp.Enums.VersionCode value)
        {
            var p = GetPrios(v2);
            var t = v1 + "#" + value.ToString();
            return CreteNewTicket($"at {deviceLink} snmp exception", deviceId, t, p.Key, p.Value, v2);
        }
        /// <summary>
        /// Same as the overload above, but the description is the error list joined with CRLF, so
        /// each error sits on its own line.
        /// </summary>
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, string v1, string v2, HardwareLibrary.Snmp.Enums.VersionCode v3, List<string> errors)
        {
            var p = GetPrios(v2);
            var t = v1 + "#" + v3.ToString();
            return CreteNewTicket($"at {deviceLink} snmp exception", deviceId, t, p.Key, p.Value, string.Join("\r\n", errors));
        }
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, string v)
        {

            // The whole of v is both the warning type and the key for priority and impact.
            var p = GetPrios(v);
            var t =   v;
            // The part after a '|' separator is used as the name; a v without '|' is the name as a
            // whole.
            return CreteNewTicket($"at {deviceLink} {v.Split('|')[^1]} hasnt user", deviceId, t, p.Key, p.Value, "");
        }
        /// <summary>
        /// Used when a warn limit has no result. The warning type joins the second '|' segment with
        /// the oid: v "a|cpu" and oid X give "cpu#X". The description is value followed by each
        /// warn limit's ValueString, one per line.
        /// </summary>
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, string v, string oid, WarnLimitListDto warnLimitList, string value)
        {

            var p = GetPrios(v);
            var t = v.Split('|')[1] + "#" + oid;
            //v.Split('|')[1] is name
            return CreteNewTicket($"at {deviceLink} {v.Split('|')[1]} hasnt result of warnlimit", deviceId, t, p.Key, p.Value, value + "\r\n" + string.Join("\r\n", warnLimitList.WarnLimit.Select(y => y.ValueString)));
        }
        /// <summary>
        /// Builds a warn-limit ticket with no device (Guid.Empty); the device id can be set later
        /// by the placeholder-replacing overload.
        /// </summary>
        internal static CreateDeviceTicketDto Trasform(WarnLimitListDto warnLimitList, WarnLimitBase warnLimitsDto, string command, string name)
        {
            // A non-null ValueString marks a text limit; its string is shown in place of the
            // numeric values.
            var existsValueString = warnLimitsDto.ValueString != null;
            // With a ValueString the verb is "erreicht". Otherwise CurrentCase 1 gives
            // "unterschreitet", 4 gives "überschreitet" and any other value "erreicht". Only when
            // CurrentCase is null does the subject append the level and the numeric limit in
            // parentheses. The verb follows command with no space.
            var subject = "Warnung: " + (!string.IsNullOrEmpty(name) ? name : "") + " " + command + (existsValueString ? "erreicht" : warnLimitList.CurrentCase.HasValue ? warnLimitList.CurrentCase.Value ==1 ?  "unterschreitet" :  warnLimitList.CurrentCase.Value ==4 ? "überschreitet" : "erreicht" :"überschreitet  den vorkonfigurierten Grenzwert:" + warnLimitsDto.Level.ToString() + "(" + (existsValueString ? warnLimitsDto.ValueString: warnLimitsDto.Value.ToString()) + ")");
            // For numeric limits the current value is rounded with Math.Round before printing, so
            // 79.6 shows as 80.
            var description = "Die Auslastung beträgt aktuell  " + (existsValueString ? warnLimitsDto.ValueString : Math.Round((warnLimitList.CurrentValue)).ToString());
            var code = welreTix.netcore.Enum.WarnLimitsEnum.Custom.ToString() +"#" + warnLimitsDto.Level.ToString();
            // Priority rises with the limit level: level 1 gives priority 3, level 2 gives 4,
            // while impact is fixed at 4.
            var p1 = warnLimitsDto.Level + 2;
            var p2 = 4;
            return CreteNewTicket(subject, Guid.Empty, code, p1, p2, description);
        }
        /// <summary>
        /// The name carries the "#subject#" placeholder in place of the device. The
        /// placeholder-replacing overload below fills it with the device link and sets the device
        /// id.
        /// </summary>
        internal static CreateDeviceTicketDto TrasformError(Guid empty, string oid, string v)
        {
            var p = GetPrios(v);
            return CreteNewTicket($"{oid}at #subject# not found", Guid.Empty,"snmp limit", p.Key, p.Value);
        }
        /// <summary>
        /// Fills the "#subject#" placeholder in name and description with deviceLink and sets
        /// HardwareId. It changes the passed ticket and returns that same instance.
        /// </summary>
        internal static CreateDeviceTicketDto Trasform(Guid deviceId, string deviceLink, CreateDeviceTicketDto ticket)
        {
            if (ticket.Name.Contains("#subject#"))
            {
                ticket.Name = ticket.Name.Replace("#subject#", deviceLink);
            }
            if (ticket.Description.Contains("#subject#"))
            {
                ticket.Description = ticket.Description.Replace("#subject#", deviceLink);
            }
            ticket.HardwareId = deviceId;
            return ticket;
        }

        /// <summary>
        /// Maps error text to (priority, impact) as Key and Value. Checks run in order and the
        /// first match wins. Some use substring matching ("oid not found", "oid not in result",
        /// "oids not in result", "user snmp", "user not found") and others exact equality. Example:
        /// "oids not in result" gives (0, 4); any unlisted text gives (0, 2).
        /// </summary>
        private static KeyValuePair<int, int> GetPrios(string v)
        {
            if (v.Contains("oid not found") || v == "link not found") return new KeyValuePair<int, int>(0, 0);
            if (v.Contains("oid not in result")||v.Contains("oids not in result")) return new KeyValuePair<int, int>(0, 4);
            if (v.Contains("user snmp")|| v.Contains("user not found")) return new KeyValuePair<int, int>(1, 4);
            if (v == "oid ex") return new KeyValuePair<int, int>(1, 0);
            if (v == "version not found") return new KeyValuePair<int, int>(1, 3);
            if (v == "can't transformed") return new KeyValuePair<int, int>(0, 0);
            if (v == "users falt") return new KeyValuePair<int, int>(0, 3);
            return new KeyValuePair<int, int>(0, 2);
        }

        /// <summary>
        /// Tenant fields come from GlobalData at call time; a null customer or group id becomes
        /// Guid.Empty. The creator name is the current device's name.
        /// </summary>
        private static CreateDeviceTicketDto CreteNewTicket(string subject, Guid deviceId, string warningType, int priority = 0, int impact = 0, string description = "")
        {

            var p = new CreateDeviceTicketDto
            {
                HardwareId = deviceId,
                Name = subject,
                Description = description,
                ResellerId = GlobalData.ResellerId,
                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                WarningType = warningType,
                Impact = impact,
                Priority = priority,
                UserDefinedCreatorName = GlobalData.CurrentDeviceData.Name
            };
       
            return p;
        }
    }


    /// <summary>
    /// Owns the list of per-device visitors and the background loops that poll them; every lookup
    /// matches on the visitor's Id against a device id.
    /// </summary>
    internal class CustomLimitFactory
    {
        EventHandler<CreateDeviceTicketDto> _ticketHandler;
        CancellationToken _token;
        
        internal CustomLimitFactory(CancellationToken token, EventHandler<CreateDeviceTicketDto> ticketHandler)
        {
            _ticketHandler = ticketHandler;
            _token = token;
            // The four loops start immediately and are not awaited, so the constructor returns at
            // once. The token only stops a loop at its next condition check, because the delays
            // inside do not take it.
            Task.Factory.StartNew(async () => { await GetLimitList(); }, _token);
            Task.Factory.StartNew(async () => { await CheckLimits(); }, _token);
            Task.Factory.StartNew(async () => { await CheckReports(); }, _token);
            Task.Factory.StartNew(async () => { await RemoveOld(); }, _token);
        }

        private async Task RemoveOld()
        {
            while (!_token.IsCancellationRequested)
            {
                // 2 × 900000 ms is 1800000 ms, thirty minutes; the first removal pass runs only
                // after this wait.
                await Task.Delay(2*_timeToReport);
                var p = new List<Task>();
                lock (_listLock)
                {
                    for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
                    {
                        // Each visitor's RemoveOld is started while the list is locked, so the
                        // list can't change during the scan.
                        p.Add(snmpCustomLimitFactories[j].RemoveOld());
                    }
                }
            }
        }

        //FÜr SNMP Ssh -> Position in Array
        private List<CustomLimitVisitor> snmpCustomLimitFactories = new List<CustomLimitVisitor>();
        /// <summary>
        /// Taken by the background loops, TransformDev and RemoveDevice whenever they read or
        /// change snmpCustomLimitFactories.
        /// </summary>
        private readonly object _listLock = new object();
        /// <summary>
        /// Delays in milliseconds: limit tasks every 1 second, reports every 15 minutes, warn-limit
        /// upload every minute.
        /// </summary>
        private int _timeToLimit = 1000;
        private int _timeToReport = 900000;
        private int _timeToSetLimit = 60000;

        private DateTime _lastUpdateTime = DateTime.UtcNow;
        internal async Task AddUserSnmp(Guid deviceId, VersionCode version, List<SnmpUserData> users = null)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    // A null user list is replaced by an empty one before it reaches
                    // SetSsnmpVersion; only the first visitor with a matching id is updated.
                    if (users == null) users = new List<SnmpUserData>();
                    await snmpCustomLimitFactories[j].SetSsnmpVersion(version, users);
                    break;
                }
            }   
        }
        internal async Task AddUserSnmp(Guid deviceId, List<SnmpUserData> userData)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    snmpCustomLimitFactories[j].InsertSnmpUsers(userData);
                    break;
                }
            }
        }
        internal async Task AddSshData(Guid deviceId, Guid sshId, List<UserData> userData)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    await snmpCustomLimitFactories[j].InsertSshUsers(sshId, userData);
                    break;
                }
            }
        }
        /// <summary>
        /// Reconciles the visitor list with the latest ping list in three steps. Known devices are
        /// paused with their new settings. Visitors whose Founded flag is false are dropped. New
        /// devices with at least one SSH or SNMP request get a visitor. Example: A known and B
        /// unknown with two SNMP requests gives A paused and a new visitor for B. A device with no
        /// requests gets no visitor.
        /// </summary>
        internal async Task TransformDev(List<DeviceToPing> pinged)
        {
            var newDevToPing = new List<DeviceToPing>();
            for (int devToPingCnt = 0; devToPingCnt < pinged.Count; devToPingCnt++)
            {
                bool isNew = true;
                // No break here, so every visitor with the same device id is paused.
                for (int devStart = 0; devStart < snmpCustomLimitFactories.Count; devStart++)
                {
                    if (snmpCustomLimitFactories[devStart].Id == pinged[devToPingCnt].DeviceId)
                    {
                        await snmpCustomLimitFactories[devStart].Pause(pinged[devToPingCnt]);
                        isNew = false;
                    }
                }
                if (isNew)
                {
                    newDevToPing.Add(pinged[devToPingCnt]);
                }
            }
            lock (_listLock)
            {
                // The list is copied with ToList first, so the removals below don't change the
                // sequence being built.
                var toRemove = snmpCustomLimitFactories.Where(y => !y.Founded).ToList();
                for (int j = 0; j < toRemove.Count; j++)
                {
                    snmpCustomLimitFactories.Remove(toRemove[j]);
                }
            }
            if (newDevToPing.Count > 0)
            {
                for (int devToPingCnt = 0; devToPingCnt < newDevToPing.Count; devToPingCnt++)
                {
                    if(newDevToPing[devToPingCnt].Requests != null)
                    {
                        if (((newDevToPing[devToPingCnt].Requests.Sshs != null && newDevToPing[devToPingCnt].Requests.Sshs.Count > 0)
                        || (newDevToPing[devToPingCnt].Requests.Snmps != null && newDevToPing[devToPingCnt].Requests.Snmps.Count > 0))) {
                            CustomLimitVisitor visitor = new CustomLimitVisitor(newDevToPing[devToPingCnt].DeviceId,
                       newDevToPing[devToPingCnt].DeviceLink, _ticketHandler);

                            // Translate finishes before the visitor is added, so the loops never
                            // see a visitor that hasn't been set up.
                            await visitor.Translate(newDevToPing[devToPingCnt].Requests.Snmps,
                            newDevToPing[devToPingCnt].Requests.Sshs, newDevToPing[devToPingCnt].GetCode());
                            lock (_listLock)
                            {
                                snmpCustomLimitFactories.Add(visitor);
                            }
                        }
                    }
                }
               
            }
        }
        private async Task CheckLimits()
        {
            while (!_token.IsCancellationRequested)
            {
                // CreateLimitTasks is called for every visitor while the lock is held, once per
                // second.
                lock (_listLock)
                {
                    for (int devToPingCnt = 0; devToPingCnt < snmpCustomLimitFactories.Count; devToPingCnt++)
                    {
                        snmpCustomLimitFactories[devToPingCnt].CreateLimitTasks();
                    }
                }
                await Task.Delay(_timeToLimit); //in millisec
            }
        }
        private async Task CheckReports()
        {
            while (!_token.IsCancellationRequested)
            {
                var fullTasks = new List<Task<List<ReportDto>>>();
                lock (_listLock)
                {
                    for (int devToPingCnt = 0; devToPingCnt < snmpCustomLimitFactories.Count; devToPingCnt++)
                    {
                        // Copied to a local so each Task.Run lambda keeps its own visitor rather
                        // than reading the list later.
                        var visitor = snmpCustomLimitFactories[devToPingCnt];
                        fullTasks.Add(Task.Run(() => visitor.CheckReports(_token)));
                    }
                }
                if (fullTasks.Count > 0)
                {
                    var report = new List<ReportDto>();
                    // The lock is released before waiting, so the visitors' report checks don't
                    // hold up the other loops.
                    foreach (var t in await Task.WhenAll(fullTasks))
                    {
                        if (t != null && t.Count > 0)
                        {
                            report.AddRange(t);
                        }
                    }

                    if(report.Count > 0)
                    {
                        // Clear runs only when the upload returns true; on false, nothing is
                        // cleared.
                        var state = await GlobalData.hardwareRestClient.InsertNewReports(report);
                        if (state)
                        {
                            lock (_listLock)
                            {
                                // Clears every visitor now in the list, including any added after
                                // the reports were collected.
                                for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
                                {
                                    snmpCustomLimitFactories[j].Clear();
                                }
                            }
                        }
                    }
                }
                await Task.Delay(_timeToReport); //in millisec
            }
        }
        private async Task GetLimitList()
        {
            while (!_token.IsCancellationRequested)
            {
                var limits = new List<WarnLimitBase>();
                CustomLimitVisitor uploaded = null;
                lock (_listLock)
                {
                    // Only the first visitor with pending warn limits is uploaded per round.
                    // Example: visitors X (none), Y (3), Z (2) send Y's three limits now and Z's
                    // two a minute later.
                    for (int devToPingCnt = 0; devToPingCnt < snmpCustomLimitFactories.Count; devToPingCnt++)
                    {
                        var warnLimits = snmpCustomLimitFactories[devToPingCnt].GetWarnLimits();
                        if (warnLimits != null && warnLimits.Count > 0)
                        {
                            limits.AddRange(warnLimits);
                            uploaded = snmpCustomLimitFactories[devToPingCnt];
                            break;
                        }
                    }
                }
                if (limits.Count > 0)
                {
                    var state = await GlobalData.hardwareRestClient.UpdateWarnLimitList(limits);
                    if (state)
                    {
                        lock (_listLock)
                        {
                            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
                            {
                                // Matching is by reference, so a visitor removed and replaced
                                // meanwhile is not cleared.
                                if (snmpCustomLimitFactories[j] != uploaded) continue;
                                snmpCustomLimitFactories[j].ClearLimits();
                                // ClearLimits runs only on the device whose limits were uploaded above.
                                break;
                            }
                        }
                    }
                }
                await Task.Delay(_timeToSetLimit); //in millisec
            }
        }
        /// <summary>
        /// Routes the warn-limit change by art: Ssh goes to SetWarnLimitForSsh, SNMP to
        /// SetWarnLimits, and any other value does nothing. Only the first visitor with the id is
        /// used.
        /// </summary>
        internal void ChangeWanLimits(Guid deviceId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art, WarnLimitListDto res, bool isAdd)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    if (art == welreTix.netcore.Enum.ArtOfProgrammingType.Ssh)
                    {
                            snmpCustomLimitFactories[j].SetWarnLimitForSsh(serviceId, res);
                    }
                    else if (art == welreTix.netcore.Enum.ArtOfProgrammingType.SNMP)
                    {
                            snmpCustomLimitFactories[j].SetWarnLimits(serviceId, res);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Same routing as ChangeWanLimits: Ssh plans go to RemoveSSHPlan and SNMP plans to
        /// RemovePlan.
        /// </summary>
        internal void RemovePlan(Guid deviceId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    if (art == welreTix.netcore.Enum.ArtOfProgrammingType.Ssh)
                    {
                        snmpCustomLimitFactories[j].RemoveSSHPlan(serviceId);
                        
                    }
                    else if (art == welreTix.netcore.Enum.ArtOfProgrammingType.SNMP)
                    {
                        snmpCustomLimitFactories[j].RemovePlan(serviceId);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Same routing again, passing the new time model to ChangeSshPlan or ChangePlan.
        /// </summary>
        internal void ChangePlan(Guid deviceId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art, welreTix.netcore.Data.RemoteObjects.SNMPDevice.TimeModel res)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    if (art == welreTix.netcore.Enum.ArtOfProgrammingType.Ssh)
                    {
                        snmpCustomLimitFactories[j].ChangeSshPlan(serviceId, res);

                    }
                    else if (art == welreTix.netcore.Enum.ArtOfProgrammingType.SNMP)
                    {
                        snmpCustomLimitFactories[j].ChangePlan(serviceId, res);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the visitor's string result. It returns null when no visitor has the device id
        /// or when art is neither Ssh nor SNMP.
        /// </summary>
        internal async Task<string> RemoveUser(Guid deviceId, Guid userId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    if (art == welreTix.netcore.Enum.ArtOfProgrammingType.Ssh)
                    {
                        return await snmpCustomLimitFactories[j].RemoveSshUser(serviceId, userId);
                    }
                    else if (art == welreTix.netcore.Enum.ArtOfProgrammingType.SNMP)
                    {
                        return await snmpCustomLimitFactories[j].RemoveUser(serviceId, userId);
                    }
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when no visitor has the device id; otherwise the result of
        /// ChangeUserSettings.
        /// </summary>
        internal async Task<string> ChangeUser(Guid deviceId, Guid userId, UserServices services)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    return await snmpCustomLimitFactories[j].ChangeUserSettings(userId, services);
                }
            }
            return null;
        }

        /// <summary>
        /// The lock covers the whole for loop, since a lock statement without braces takes the
        /// following statement as its body.
        /// </summary>
        internal void RemoveDevice(Guid deviceId)
        {
            lock (_listLock)
            for (int devToPingCnt = 0; devToPingCnt < snmpCustomLimitFactories.Count; devToPingCnt++)
            {
                if (snmpCustomLimitFactories[devToPingCnt].Id == deviceId)
                {
                    var visitor = snmpCustomLimitFactories[devToPingCnt];
                    // Founded is cleared before removal, so a later TransformDev pass treats this
                    // visitor as gone even if another reference remains.
                    visitor.Founded = false;
                    // Remove is retried until it returns without throwing; the method then returns
                    // after the first matching visitor.
                    while (true)
                    {
                        try
                        {
                            snmpCustomLimitFactories.Remove(visitor);
                        }
                        catch
                        {
                            continue;
                        }
                        break;
                    }
                    return;
                }
            }
        }
        internal void RemoveService(Guid deviceId, Guid sId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    // When the visitor's RemoveService returns false, the whole visitor is dropped
                    // from the list.
                    if (!snmpCustomLimitFactories[j].RemoveService(sId, serviceId, art))
                    {
                        snmpCustomLimitFactories.Remove(snmpCustomLimitFactories[j]);
                    }
                    break;
                }
            }
        }
        internal async Task<string> ChangeSnmpServiceSetting(Guid deviceId, Guid sId, SnmpDataWithWarnlimit limit, bool? value)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    return await snmpCustomLimitFactories[j].ChangeSnmpServiceSetting(sId, limit, value);
                }
            }
            return null;
        }
        internal async Task<string> ChangeSshServiceSetting(Guid deviceId, Guid sId, Guid serviceId, SSHDataLimit limit, bool value)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    return await snmpCustomLimitFactories[j].ChangeSshServiceSetting(sId, serviceId, limit, value);
                }
            }
            return null;
        }
        /// <summary>
        /// For a device with no visitor, a temporary visitor checks the settings. It is not added
        /// to the list, so checking alone doesn't start monitoring the device.
        /// </summary>
        internal async Task<string> CheckSettings(DeviceToPing settings)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == settings.DeviceId)
                {
                    return await snmpCustomLimitFactories[j].CheckSettings(settings, true);
                }
            }
            var t = new CustomLimitVisitor(settings.DeviceId, settings.DeviceLink, _ticketHandler);
            return await t.CheckSettings(settings, true);
        }

        internal async Task<string> ChangeUser(Guid deviceId, Guid serviceId)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    return await snmpCustomLimitFactories[j].ChangeUser(serviceId);
                }
            }
            return null;
        }
        /// <summary>
        /// Forwards the new link to the device's visitor through TryToChange; null when the device
        /// is unknown.
        /// </summary>
        internal async Task<string> ChangeLink(Guid deviceId, Guid serviceId, string link)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == deviceId)
                {
                    return await snmpCustomLimitFactories[j].TryToChange(serviceId, link);
                }
            }
            return null;
        }
        /// <summary>
        /// Only devices that already have a visitor can be initialized; others return null.
        /// </summary>
        internal async Task<string> TryInit(DeviceToPing repmodel)
        {
            for (int j = 0; j < snmpCustomLimitFactories.Count; j++)
            {
                if (snmpCustomLimitFactories[j].Id == repmodel.DeviceId)
                {
                    return await snmpCustomLimitFactories[j].TryInit(repmodel);
                }
            }
            return null;
        }
    } 
}
