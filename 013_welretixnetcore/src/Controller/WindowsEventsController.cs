/*
 * Watches local Windows event logs and reports matching entries to a remote service through
 * GlobalData.Connection. StartEventlogWatcher first copies the machine's logs into the local
 * cache, then fetches this device's watch configuration and subscribes CurrentLog_EntryWritten to
 * each active log it can find locally. Each written entry is checked against its log's search
 * patterns by entry type, an optional event ID and required substrings, and a match can open an
 * incident, store the entry, or both. RefreshSearchPatterns replaces the configuration while
 * BlockEventListener makes the handler skip entries. A separate handler counts failed logons per
 * user and sends an incident at the third.
 */
using welreTix.netcore.Data;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class WindowsEventsController
    {
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Holds every event log on the machine, filled by GetAvailabelEventlogs.
        /// StartEventlogWatcher looks logs up here by their Log name.
        /// </summary>
        private List<EventLog> AvailableEventlogDataList { get; set; }
        /// <summary>
        /// Holds the server-supplied watch configuration. CurrentLog_EntryWritten reads it for
        /// every entry, and RefreshSearchPatterns replaces it.
        /// </summary>
        private List<EventLogDataDto> EventlogDataList { get; set; }
        /// <summary>
        /// Maps each user name to its count of failed logons, updated by
        /// _securityEventLog_EntryWritten.
        /// </summary>
        private Dictionary<string, int> UserLoginAttemps { get; set; }
        /// <summary>
        /// Stays true while RefreshSearchPatterns is fetching, so entries written during the fetch
        /// are dropped rather than matched.
        /// </summary>
        private bool BlockEventListener { get; set; }

        public WindowsEventsController(ILogger<object> logger)
        {
            _logger = logger;
        }

        #region Eventlog Watcher
        /// <summary>
        /// Returns true in every case, even when no logs are found or the configuration is empty,
        /// so the result doesn't show whether anything was subscribed. Configuration entries are
        /// paired with local logs where EventlogString equals EventLog.Log. Active entries with no
        /// matching local log are skipped silently.
        /// </summary>
        public async Task<bool> StartEventlogWatcher(bool isOffline = false)
        {
            if (await GetAvailabelEventlogs())
            {
                if (isOffline)
                {
                    EventlogDataList = await GlobalData.Connection.GetEventlogDataForDevice();
                }
                else
                {
                    EventlogDataList = await GlobalData.Connection.GetEventlogDataForDevice();
                }
                if (EventlogDataList != null && EventlogDataList.Count > 0)
                {
                    foreach (EventLogDataDto elditem in EventlogDataList)
                    {
                        if (elditem.EventlogActive)
                        {
                            _logger.LogInformation("StartEventlogWatcher search for " + elditem.EventlogName + " | " + elditem.EventlogString);
                            EventLog evlg = AvailableEventlogDataList.FirstOrDefault(n => n.Log == elditem.EventlogString);
                            if (evlg != null)
                            {
                                // EntryWritten is raised only while EnableRaisingEvents is true,
                                // so this must be set for the handler to fire.
                                evlg.EnableRaisingEvents = true;
                                evlg.EntryWritten += CurrentLog_EntryWritten;
                                _logger.LogInformation($"StartEventlogWatcher added for {evlg.Log}");
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the account name from ReplacementStrings[5]. The first failure stores 1 and later
        /// failures increment the count. An incident is sent only when the count is exactly 3:
        /// failures 1, 2 and 3 send one incident, and a fourth sends nothing more. Any exception in
        /// here, such as a missing index, is swallowed.
        /// </summary>
        private void _securityEventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            string userName = "";
            try
            {
                if (e.Entry.InstanceId == 4625) //event id for failed login
                {
                    userName = e.Entry.ReplacementStrings[5];
                    if (UserLoginAttemps.ContainsKey(userName))
                    {
                        UserLoginAttemps[userName]++;
                        if (UserLoginAttemps[userName] == 3)
                        {
                            // The task is discarded, so the handler returns before the incident is
                            // sent. The description reads the count only when the task runs.
                            _ = Task.Factory.StartNew(async () =>
                             {
                                 ConnectionsMediator conn = GlobalData.Connection;
                                 CreateDeviceTicketDto createDeviceTicketDto = new CreateDeviceTicketDto
                                 {
                                     Name = "Failed user login (" + userName + "!)",
                                     Description = $"The user {userName} has reached {UserLoginAttemps[userName]} failed login Attemps.\\n\\n{e.Entry.Message}",
                                     WarningType = "faileduserlogin#" + userName,
                                     ResellerId = GlobalData.ResellerId,
                                     CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                     CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                                 };
                                 await conn.SendDeviceIncident(createDeviceTicketDto, TicketCustomNotificationType.EventlogWatcher);
                             });
                        }
                    }
                    else
                    {
                        UserLoginAttemps.Add(userName, 1);
                    }
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }
        /// <summary>
        /// If the fetch fails, the previous list stays in place and the error is logged. The block
        /// flag is cleared in both cases.
        /// </summary>
        public async Task RefreshSearchPatterns()
        {
            BlockEventListener = true;
            try
            {
                EventlogDataList = await GlobalData.Connection.GetEventlogDataForDevice();
            }
            catch (Exception ex)
            {
                _logger.LogError("RefreshSearchPatterns: " + ex);
            }
            BlockEventListener = false;
        }

        /// <summary>
        /// As an async void event handler, it gives the event source no Task, so exceptions after
        /// an await are not reported back to the EventLog that raised the event.
        /// </summary>
        private async void CurrentLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            if (sender == null || BlockEventListener == true)
            {
                return;
            }
            // The log name is read by reflection from the sender's Log property and then used to
            // find the configuration whose EventlogString is equal to it.
            string logSender = (string)(sender.GetType().GetProperty("Log").GetValue(sender, null));
            if (string.IsNullOrEmpty(logSender) || EventlogDataList == null)
            {
                return;
            }
            EventLogDataDto currentEventLogData = EventlogDataList.FirstOrDefault(n => n.EventlogString == logSender);
            if (currentEventLogData == null || currentEventLogData.EventlogActive == false)
            {
                return;
            }

            // Only patterns whose PatternType equals the entry's EntryType are tested.
            List<EventLogSearchPatternDto> logtypeSearchpatternList = currentEventLogData.EventlogPatterns.Where(t => t.PatternType == e.Entry.EntryType).ToList();
            if (logtypeSearchpatternList != null && logtypeSearchpatternList.Count > 0)
            {
                foreach (EventLogSearchPatternDto pitem in logtypeSearchpatternList)
                {
                    List<string> matchingItems = new List<string>();
                    // PatternJson holds a JSON array of substrings. Each one is tested with a
                    // case-sensitive Contains against the message, the source and the category.
                    List<string> containsListJson = JsonConvert.DeserializeObject<List<string>>(pitem.PatternJson);
                    // A null PatternEventId matches every event ID.
                    if (pitem.PatternEventId == e.Entry.EventID || pitem.PatternEventId == null)
                    {
                        if (containsListJson != null && containsListJson.Count > 0)
                        {
                            foreach (string citem in containsListJson)
                            {
                                if (e.Entry.Message.Contains(citem) || e.Entry.Source.Contains(citem) || e.Entry.Category.Contains(citem))
                                {
                                    matchingItems.Add(citem);
                                }
                            }
                        }
                        // Each substring is added at most once, so this holds only when all of
                        // them matched. For example, 2 of 3 substrings found gives 2 >= 3, which
                        // is false.
                        if (matchingItems.Count >= (containsListJson?.Count ?? 0)) //equal on empty search list if read all events from scope
                        {
                            if (pitem.PatternIncident)
                            {
                                string incidentMessage = e.Entry.Message;
                                // The warning type joins entry type, log name and source, for
                                // example Error.System.Disk, so it is the same for every entry of
                                // one type from one source.
                                string incidentWarningtype = $"{pitem.PatternType}.{logSender}.{e.Entry.Source}";
                                string incidentName = $"{pitem.PatternType} in {logSender}.{e.Entry.Source}";

                                ConnectionsMediator conn = GlobalData.Connection;
                                CreateDeviceTicketDto createDeviceTicketDto = new CreateDeviceTicketDto
                                {
                                    Name = incidentName,
                                    Description = incidentMessage,
                                    WarningType = incidentWarningtype,
                                    HardwareId = GlobalData.DeviceId,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                                };
                                await conn.SendDeviceIncident(createDeviceTicketDto, TicketCustomNotificationType.EventlogWatcher);
                            }
                            if (pitem.PatternLog)
                            {
                                WindowsEventLog eventlog = new WindowsEventLog
                                {
                                    DeviceId = GlobalData.DeviceId,
                                    EventLogDataId = currentEventLogData.EventLogDataId,
                                    EventPatternId = pitem.EventLogSearchPatternId,
                                    WindowsEventLogSource = e.Entry.Source,
                                    WindowsEventLogName = logSender,
                                    WindowsEventLogMessage = e.Entry.Message,
                                    WindowsEventLogTimestamp = DateTimeOffset.Now.ToUnixTimeSeconds()
                                };
                                await GlobalData.Connection.InsertWindowsEventLogData(eventlog);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads all local event logs into AvailableEventlogDataList and writes each log's name and
        /// display name for this device into the local cache. Returns false only when no logs are
        /// found. It contains no await, so it finishes synchronously.
        /// </summary>
        private async Task<bool> GetAvailabelEventlogs()
        {
            EventLog[] el = EventLog.GetEventLogs();
            if (el != null && el.Count() > 0)
            {
                AvailableEventlogDataList = new List<EventLog>();
                AvailableEventlogDataList.AddRange(el);
                List<EventLogDataDto> eventLogDatas = new List<EventLogDataDto>();
                foreach (EventLog eventlog in el)
                {
                    eventLogDatas.Add(new EventLogDataDto
                    {
                        EventlogString = eventlog.Log,
                        EventlogName = eventlog.LogDisplayName,
                        DeviceId = GlobalData.DeviceId
                    });
                }
                GlobalData.CurrentLocalCache.UpdateActualCache(cache => cache.EventLogDatasLocal = eventLogDatas);
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
