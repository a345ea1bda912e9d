using System;
using System.Collections.Generic;
using welreTix.netcore.Data;

namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// The changes of the watched device the backend hands the watcher; passed on as received.
    /// </summary>
    public class WatcherOverClassDto
    {
    }

    /// <summary>
    /// Report data of a basic device the gateway asked for; passed on as received.
    /// </summary>
    public class ReportInfoData
    {
    }

    /// <summary>
    /// Asks for the gateway configurations of a device, with or without their full properties.
    /// </summary>
    public class GetGatewayConfigurationsRequestDto
    {
        public Guid DeviceId { get; set; }
        public bool WithFullProperties { get; set; }
    }

    /// <summary>
    /// Maintenance data of a device the gateway serves offline; passed on as received.
    /// </summary>
    public class MaintenanceDto
    {
    }

    /// <summary>
    /// Branding record of a device the gateway serves offline; its settings travel as one JSON
    /// string (as in the client's copy).
    /// </summary>
    public class CustomizingDataDto
    {
        public Guid Mandant_ID { get; set; }
        public Guid Reseller_ID { get; set; }
        public Guid? Customer_ID { get; set; }
        public Guid? Device_ID { get; set; }
        public string Customizing_Json { get; set; }
    }

    /// <summary>
    /// A service of a client the gateway serves offline; passed on as received.
    /// </summary>
    public class Service
    {
    }

    /// <summary>
    /// One published agent version; passed on as received.
    /// </summary>
    public class AgentVersionInfo
    {
    }

    /// <summary>
    /// Terms (AGB) of a mandant, reseller and customer.
    /// </summary>
    public class AgbDataDto
    {
        public Guid AgbMandantId { get; set; }
        public Guid AgbResellerId { get; set; }
        public Guid? AgbCustomerId { get; set; }
    }

    /// <summary>
    /// Power-state codes the device reports; log-on and log-off carry the backend's time stamp
    /// instead of the device's (the numbers the worker service sends for them).
    /// </summary>
    public static class PowerAction
    {
        public const int LOGGEDIN = 5;
        public const int LOGGEDOFF = 6;
    }

    /// <summary>
    /// The public key of a device for its remote sessions.
    /// </summary>
    public class SequenceDevice
    {
        public Guid DeviceId { get; set; }
        public string PublicKey { get; set; }
    }

    /// <summary>
    /// Asks for the assignment of a device (by its serial) a gateway serves offline.
    /// </summary>
    public class AssigmentOfflineModel
    {
        public Guid DeviceId { get; set; }
        public string Serial { get; set; }
    }

    /// <summary>
    /// The user logged in on a device a gateway serves offline.
    /// </summary>
    public class CurrentUserOffline
    {
        public Guid DeviceId { get; set; }
        public string CurrentDeviceName { get; set; }
    }

    /// <summary>
    /// New network adapters of a device (SubDeviceId) a gateway (DeviceId) serves offline.
    /// </summary>
    public class AddNewAdaptersOffline
    {
        public Guid SubDeviceId { get; set; }
        public Guid DeviceId { get; set; }
        public List<AdapterDto> Adapters { get; set; }
    }

    /// <summary>
    /// State of a session partner (same order as the timetracking library's copy).
    /// </summary>
    public enum SessionState
    {
        Offline = 0,
        Online = 1,
        Busy = 2,
        Private = 3,
    }

    /// <summary>
    /// Kind of ticket (names as the tray client shows them).
    /// </summary>
    public enum TicketType
    {
        Support,
        Feedback,
        BugReport,
        RelayTicket,
        Other,
        Commission,
        ReadonlyCommission
    }

    /// <summary>
    /// Work state of a ticket or task (names as the tray client shows them).
    /// </summary>
    public enum CurrentTaskState
    {
        New,
        Running,
        Paused,
        Stopped,
        Closed,
        OnHold,
        Blocked,
        Cancelled
    }

    /// <summary>
    /// How a ticket is billed; this part names none of the backend's values.
    /// </summary>
    public enum TicketBillingType
    {
    }

    /// <summary>
    /// Kind of task; this part names none of the backend's values.
    /// </summary>
    public enum TaskType
    {
    }

    /// <summary>
    /// Reminder state of a task deadline; this part names none of the backend's values.
    /// </summary>
    public enum DeadlineReminderState
    {
    }
}
