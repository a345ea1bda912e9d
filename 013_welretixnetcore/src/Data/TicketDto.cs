namespace welreTix.netcore.Data
{
    /// <summary>
    /// Incident the agent raises itself (limits, watchers); queued in GlobalData.OldTickets until the backend takes it.
    /// </summary>
    public class TicketDto
    {
        public string Subject { get; set; }
        public string Discription { get; set; }
        public TicketCustomNotificationType NotificationType { get; set; }
        public string WarningType { get; set; }
        public int Priority { get; set; }
        public int Impact { get; set; }
    }
}
