/*
 * Builds a per-OS set of report generators keyed by ReportsType, turns their JSON into ReportDto
 * records, and hands changed or usage records to the GlobalData send queue. The constructor fills
 * Elements once. Each SendReports call then runs GetReports, which either collects every
 * registered report or only those ReportScheduleHelper declares due, and appends them to the
 * shared Reports list. SendReports then routes snapshot-style records through UpdateSkipReports so
 * an unchanged JSON body is not queued again, queues usage records directly, clears the list and
 * flushes the queue. Change baselines live in GlobalData.OldReport, so they outlast a single round
 * and a single instance.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Helper;
using welreTix.netcore.Interfaces;
using welreTix.netcore.DeviceInfo.Reports;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// One instance keeps its generator map for its lifetime, while the pending queue and change
    /// baselines are held in GlobalData and shared with other code.
    /// </summary>
    public class ReportFactory : IReportRespository
    {
        /// <summary>
        /// Generators available on this OS, one per report type; GetReports checks membership
        /// before each call, so a type missing here is never collected and raises no error.
        /// </summary>
        private Dictionary<ReportsType, IReport> Elements { get; set; }

        /// <summary>
        /// Records gathered for the current round; SendReports empties it after routing, so it
        /// normally starts each round empty.
        /// </summary>
        public List<ReportDto> Reports { get; set; } = new();

        /// <summary>
        /// Selects generators by GlobalData.CurrentOS. Dictionary.Add throws on a repeated key, so
        /// each type can appear only once per branch. On Mac nothing is registered, so every later
        /// round collects no records.
        /// </summary>
        public ReportFactory(string agentpath)
        {
            this.Reports.Clear();
            Elements = new Dictionary<ReportsType, IReport>();

            if (GlobalData.CurrentOS == OSType.Windows)
            {
                Elements.Add(ReportsType.HardwareReport, new DetailedHardwareReport());
                Elements.Add(ReportsType.ProcessReport, new ProcessReportWindows());
                Elements.Add(ReportsType.ServiceReport, new ServiceReportWindows());
                Elements.Add(ReportsType.SoftwareReport, new SoftwareWindowsReport());
                Elements.Add(ReportsType.DriverReport, new DriverReport());
                Elements.Add(ReportsType.UsageReport, new UsageReport());
                // IntelSysInfoReport is registered only when its support check passes; the reason
                // returned by the check is logged either way, which shows in the log why the
                // report is absent on a given machine.
                if (IntelSysInfoReport.IsSupported(out string intelSysInfoReason))
                {
                    Elements.Add(ReportsType.IntelSysInfoReport, new IntelSysInfoReport());
                    GlobalData.logger.LogInformation("ReportFactory: IntelSysInfoReport registered.");
                }
                else
                {
                    GlobalData.logger.LogInformation("ReportFactory: IntelSysInfoReport not registered. Reason: {Reason}", intelSysInfoReason);
                }
                Elements.Add(ReportsType.GpoReport, new GpoWindowsReport());
                // Only the exact empty string leaves the backup report out; any other value is
                // handed to EvoltBackup as its path.
                if (agentpath != "")
                {
                    Elements.Add(ReportsType.EvoltBackupReport, new EvoltBackup(agentpath));
                }
            }
            else if (GlobalData.CurrentOS == OSType.Linux)
            {
                // Linux reuses the Windows process and service generators (ServiceReportWindows
                // switches to systemctl itself) and registers no driver, Intel, GPO or backup
                // report.
                Elements.Add(ReportsType.HardwareReport, new DetailedHardwareReport());
                Elements.Add(ReportsType.ProcessReport, new ProcessReportWindows());
                Elements.Add(ReportsType.ServiceReport, new ServiceReportWindows());
                Elements.Add(ReportsType.SoftwareReport, new SoftwareReportLinux());
                Elements.Add(ReportsType.UsageReport, new UsageReport());
            }
            else if (GlobalData.CurrentOS == OSType.Mac)
            {
            }

            // Logs the registered keys once, e.g. "HardwareReport, ProcessReport, ServiceReport,
            // SoftwareReport, UsageReport" on Linux, which is the quickest way to see what this
            // instance can produce.
            GlobalData.logger.LogInformation("Reports in Elements: " + string.Join(", ", Elements.Keys));
        }

        /// <summary>
        /// ermittelt alle Reports und sendet diese an den Server
        /// </summary>
        /// <param name="deliviter">-1 ermittelt alle Reports, sonst nur die fälligen</param>
        public async Task SendReports(int deliviter)
        {
            // -1 forces a full collection of every registered report; any other value, e.g. 0 or
            // 5, takes the schedule-driven path.
            if (deliviter == -1)
            {
                await this.GetReports(true, deliviter);
            }
            else
            {
                await this.GetReports(false, deliviter);
            }

            // Queue flushing sits inside this check, so records still waiting in NotSendedReports
            // are only sent on a round that collected at least one record.
            if (this.Reports.Count > 0)
            {
                // Records whose JSON is null or empty are dropped here and never reach the queue
                // or the change baseline.
                foreach (ReportDto report in Reports.Where(x => !string.IsNullOrEmpty(x.ReportJson)))
                {
                    // Types not listed here are collected but never queued, so they are never
                    // sent.
                    switch (report.ReportType)
                            {
                                case ReportsType.AdReport:
                                case ReportsType.HardwareReport:
                                case ReportsType.ProcessReport:
                                case ReportsType.ServiceReport:
                                case ReportsType.SoftwareReport:
                                case ReportsType.GpoReport:
                                case ReportsType.DriverReport:
                                case ReportsType.IntelSysInfoReport:
                                case ReportsType.EvoltBackupReport:
                                    // Snapshot reports are queued only when their JSON differs
                                    // from the last stored copy; e.g. a hardware inventory
                                    // identical to the previous one produces no upload.
                                    UpdateSkipReports(report);
                            break;
                        // Usage records bypass the change check and are queued every time one is
                        // collected, even if identical to the last.
                        case ReportsType.UsageReport:
                            GlobalData.QueueReport(report);
                            GlobalData.logger.LogInformation(report.ReportType.ToString() + " added to NotSendedReports");
                            break;
                    }
                }
                // Cleared before sending, so the next round starts empty and the duplicate guards
                // in GetReports see no leftovers; the records live on in the queue and in
                // OldReport.
                this.Reports.Clear();
                if (GlobalData.NotSendedReports.Count > 0)
                {
                    // SendQueuedReportsAsync returns the records that went out; a null result
                    // simply logs nothing here.
                    List<ReportDto> sentReports = await GlobalData.SendQueuedReportsAsync();
                    if (sentReports != null)
                    {
                        foreach (ReportDto report in sentReports)
                        {
                            int sizeinbyte = 0;
                            if (!(string.IsNullOrEmpty(report.ReportJson)))
                            {
                                // Encoding.Default is UTF-8 on .NET Core, so this counts bytes,
                                // not characters; e.g. a body of "ä" counts 2. An empty body logs
                                // 0.
                                sizeinbyte = System.Text.Encoding.Default.GetByteCount(report.ReportJson);
                            }

                            GlobalData.logger.LogInformation($"Report Sended ({report.ReportType}) insertDate: {report.InsertDate} sizeinbytes: {sizeinbyte}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// erstellt die Reportinhalte
        /// </summary>
        private async Task GetReports(bool senAll, int deliviter)
        {
            // senAll true collects every registered report except UsageReport, each with its own
            // current timestamp; false collects only due reports, all stamped with one time taken
            // at the start of the round.
            if (senAll)
            {
                // Collection order is hardware, backup, process, service, software, driver, Intel,
                // GPO, AD; it decides the order of Reports and therefore the order in which
                // SendReports queues them.
                if (Elements.Keys.Contains(ReportsType.HardwareReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.HardwareReport].GetReportJson(),
                        ReportType = ReportsType.HardwareReport
                    });
                }
                if (Elements.Keys.Contains(ReportsType.EvoltBackupReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.EvoltBackupReport].GetReportJson(),
                        ReportType = ReportsType.EvoltBackupReport
                    });
                }
                // The flag is true only for the span of the process snapshot and is reset right
                // after it; the partial path brackets the same call the same way.
                GlobalData.ProcessReportThreadIsRunning = true;
                if (Elements.Keys.Contains(ReportsType.ProcessReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.ProcessReport].GetReportJson(),
                        ReportType = ReportsType.ProcessReport
                    });
                }
                GlobalData.ProcessReportThreadIsRunning = false;

                if (Elements.Keys.Contains(ReportsType.ServiceReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.ServiceReport].GetReportJson(),
                        ReportType = ReportsType.ServiceReport
                    });
                }
                if (Elements.Keys.Contains(ReportsType.SoftwareReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.SoftwareReport].GetReportJson(),
                        ReportType = ReportsType.SoftwareReport
                    });
                }
                if (Elements.Keys.Contains(ReportsType.DriverReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.DriverReport].GetReportJson(),
                        ReportType = ReportsType.DriverReport
                    });
                }
                // The Intel and GPO generators are awaited through GetReportJsonAsync, while the
                // other generators are read synchronously.
                if (Elements.Keys.Contains(ReportsType.IntelSysInfoReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = await Elements[ReportsType.IntelSysInfoReport].GetReportJsonAsync(),
                        ReportType = ReportsType.IntelSysInfoReport
                    });
                }
                if (Elements.Keys.Contains(ReportsType.GpoReport))
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = await Elements[ReportsType.GpoReport].GetReportJsonAsync(),
                        ReportType = ReportsType.GpoReport
                    });
                }
                // The AD report needs both a registered generator and GlobalData.IsGatewayDevice
                // set to true.
                if (Elements.Keys.Contains(ReportsType.AdReport) && GlobalData.IsGatewayDevice == true)
                {
                    this.Reports.Add(new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ReportJson = Elements[ReportsType.AdReport].GetReportJson(),
                        ReportType = ReportsType.AdReport
                    });
                }
            }
            else    //nur teilweise reports
            {
                // One timestamp for the whole round, so every record from a partial collection
                // carries the same InsertDate.
                var timestamp = DateTimeOffset.UtcNow;

                // DayWatch ist wertvoll um Reports einmal am Tag abzurufen.
                if (GlobalData.MonitoringSettings.DayWatch != null)
                {
                    DateTime o = DateTime.UtcNow;
                    // Once the current UTC date reaches the stored date, GlobalData.Date moves
                    // DayWatch days past now; e.g. DayWatch = 1 and a stored date of yesterday
                    // sets it to this time tomorrow. Before that date nothing changes, and this
                    // class does not read the value anywhere else.
                    if (o.Date >= GlobalData.Date.UtcDateTime.Date)
                    {
                        GlobalData.Date = o.AddDays((double)GlobalData.MonitoringSettings.DayWatch);
                    }
                }
                if (Elements.Keys.Contains(ReportsType.HardwareReport))
                {
                    // ReportScheduleHelper decides due-ness from the type, its interval in
                    // MonitoringSettings and its jitter in GlobalData; every report below follows
                    // the same pattern with its own pair of values.
                    bool isDue = ReportFactory.IsReportDue(ReportsType.HardwareReport, GlobalData.MonitoringSettings.HardwareReport, GlobalData.HardwareReportJitter);
                    if (isDue)
                    {
                        // Skips the type if a record of it is still pending in Reports, so one
                        // round never holds two copies of the same snapshot.
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.HardwareReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.HardwareReport].GetReportJson(),
                                ReportType = ReportsType.HardwareReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.ProcessReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.ProcessReport, GlobalData.MonitoringSettings.ProcessReport, GlobalData.ProzessReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.ProcessReport))
                        {
                            // The flag brackets only the process snapshot, as on the full path.
                            GlobalData.ProcessReportThreadIsRunning = true;
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.ProcessReport].GetReportJson(),
                                ReportType = ReportsType.ProcessReport
                            });
                            GlobalData.ProcessReportThreadIsRunning = false;
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.SoftwareReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.SoftwareReport, GlobalData.MonitoringSettings.SoftwareReport, GlobalData.SoftwareReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.SoftwareReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.SoftwareReport].GetReportJson(),
                                ReportType = ReportsType.SoftwareReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.ServiceReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.ServiceReport, GlobalData.MonitoringSettings.ServiceReport, GlobalData.ServiceReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.ServiceReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.ServiceReport].GetReportJson(),
                                ReportType = ReportsType.ServiceReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.DriverReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.DriverReport, GlobalData.MonitoringSettings.DriverReport, GlobalData.DriverReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.DriverReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.DriverReport].GetReportJson(),
                                ReportType = ReportsType.DriverReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.IntelSysInfoReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.IntelSysInfoReport, GlobalData.MonitoringSettings.IntelSysInfoReport, GlobalData.IntelSysInfoReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.IntelSysInfoReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = await Elements[ReportsType.IntelSysInfoReport].GetReportJsonAsync(),
                                ReportType = ReportsType.IntelSysInfoReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.GpoReport))
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.GpoReport, GlobalData.MonitoringSettings.GpoReport, GlobalData.GpoReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.GpoReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = await Elements[ReportsType.GpoReport].GetReportJsonAsync(),
                                ReportType = ReportsType.GpoReport
                            });
                        }
                    }
                }
                // As on the full path, AD reports are considered only on a gateway device.
                if (Elements.Keys.Contains(ReportsType.AdReport) && GlobalData.IsGatewayDevice == true)
                {
                    bool isDue = ReportFactory.IsReportDue(ReportsType.AdReport, GlobalData.MonitoringSettings.AdReport, GlobalData.ADReportJitter);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.AdReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.AdReport].GetReportJson(),
                                ReportType = ReportsType.AdReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.EvoltBackupReport))
                {
                    // The backup report passes no jitter, so the helper receives null for it.
                    bool isDue = ReportFactory.IsReportDue(ReportsType.EvoltBackupReport, GlobalData.MonitoringSettings.EvoltBackupReport);
                    if (isDue)
                    {
                        if (!this.Reports.Any(x => x.ReportType == ReportsType.EvoltBackupReport))
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = Elements[ReportsType.EvoltBackupReport].GetReportJson(),
                                ReportType = ReportsType.EvoltBackupReport
                            });
                        }
                    }
                }
                if (Elements.Keys.Contains(ReportsType.UsageReport))
                {
                    // Usage has no duplicate guard; instead a null result from the generator adds
                    // nothing this round, while an empty string is added here and dropped later in
                    // SendReports.
                    var isDue = ReportFactory.IsReportDue(ReportsType.UsageReport, GlobalData.MonitoringSettings.UsageReport, GlobalData.UsageReportJitter);
                    if (isDue)
                    {
                        string report = Elements[ReportsType.UsageReport].GetReportJson();
                        if (report != null)
                        {
                            this.Reports.Add(new()
                            {
                                DeviceId = GlobalData.DeviceId,
                                InsertDate = timestamp.ToUnixTimeSeconds(),
                                ReportJson = report,
                                ReportType = ReportsType.UsageReport
                            });
                        }
                    }
                }
            }
        }

        private void HardwareSkipReport(ReportDto report)
        {
        }

        private void UsageSkipReport(ReportDto report)
        {

        }
        /// <summary>
        /// Change detection against GlobalData.OldReport: the first record of a type becomes the
        /// baseline and is queued, and later records are queued only when their JSON text differs.
        /// </summary>
        private void UpdateSkipReports(ReportDto newReport)
        {
            try
            {
                if (GlobalData.OldReport.Keys.Contains(newReport.ReportType))
                {
                    var report = GlobalData.OldReport[newReport.ReportType];
                    // String inequality is an exact ordinal comparison, so any textual difference,
                    // such as reordered entries or changed whitespace, counts as a change and
                    // queues the record.
                    if (report.ReportJson != newReport.ReportJson)
                    {
                        GlobalData.QueueReport(newReport);
                        // The new record becomes the baseline; the earlier record is left
                        // untouched in case it is still queued.
                        GlobalData.OldReport[newReport.ReportType] = newReport;
                    }
                }
                else
                {
                    // First record of this type since the baseline store was filled: it is stored
                    // and queued at once.
                    GlobalData.OldReport.Add(newReport.ReportType, newReport);
                    GlobalData.QueueReport(newReport);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one failing record does not stop
                // SendReports from routing the rest.
                GlobalData.logger.LogError("UpdateSkipReports ex" + ex.Message);
            }
        }
        /// <summary>
        /// Thin static wrapper over ReportScheduleHelper.IsDue; jitterSeconds is null for callers
        /// that pass none.
        /// </summary>
        internal static bool IsReportDue(ReportsType type, int? intervalSeconds, int? jitterSeconds = null)
        {
            return ReportScheduleHelper.IsDue(type, intervalSeconds, jitterSeconds);
        }
    }
}
