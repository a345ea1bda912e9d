namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of process taking part in a signalling session.
    /// </summary>
    public enum CommandsType
    {
        Standart,
        App,
        Updater,
        RemoteEmiter,
        RemoteReceiver,
        MessangerEmiter,
        MessageReceiver,
        TicketReceiver
    }
}
