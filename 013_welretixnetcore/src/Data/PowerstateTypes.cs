namespace welreTix.netcore.Data
{
    /// <summary>
    /// Power state the agent reports before it restarts or shuts the device down (Reboot is the 2
    /// the Linux helper sends).
    /// </summary>
    public enum PowerstateTypes
    {
        Shutdown = 1,
        Reboot = 2
    }
}
