namespace welreTix.netcore.Data
{
    /// <summary>
    /// State a device reports for a ticket.
    /// </summary>
    public enum ChangedTicketState
    {
        Running,
        Done,
        Error,
        Failed,
        Stopped,
        NotApproved,
        ForwardedToTechnician
    }
}
