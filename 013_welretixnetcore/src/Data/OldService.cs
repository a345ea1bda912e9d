/*
 * Holds a snapshot of service state: warn limits, monitoring settings, unsent tickets and reports,
 * a date, the last tick and the node id.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class OldService
    {
        /// <summary>
        /// Keyed by report type, so it holds at most one report for each ReportsType.
        /// </summary>
        public Dictionary<welreTix.netcore.Enum.ReportsType, ReportDto> LastReports { get; set; }
        public List<WarnLimitsDto> WarnLimits { get; set; }
        
        public MonitoringClass Monitoring { get; set; }
        public List<TicketDto> NotSendedTickets { get; set; }
        public List<ReportDto> NotSendetReports { get; set; }
        public DateTimeOffset Date { get; set; }
        public int LastTick { get; set; }
        public string NodeId { get; set; }

    }
}
