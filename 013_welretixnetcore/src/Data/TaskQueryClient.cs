/*
 * Gathers several kinds of device data into one object: reports, warn limits, adapters, tickets,
 * task events to create, one device state change, process states and power reports.
 */
using System.Collections.Generic;
using welreTix.netcore.Data.RemoteObjects.Signalling;

namespace welreTix.netcore.Data
{
    public class TaskQueryClient
    {
        public List<ReportDto> Reports { get; set; }
        public List<WarnLimitsDto> WarnLimits { get; set; }
        public List<AdapterDto> Adapters { get; set; }
        public List<TicketDto> Tickets { get; set; }
        public List<TaskEventCreationModel> Tasks { get; set; }
        public StateChangedDevice State { get; set; }
        public List<CurrentProccessState> CurrentProccessStates { get; set; }
        public List<NewPowerReport> NewPowerReports { get;  set; }
    }
}
