namespace welreTix.netcore.Data
{
    /// <summary>
    /// Which services of the console's settings a job asks for: those to start or those to stop.
    /// </summary>
    public enum ServiceStartup
    {
        Enable,
        Disable
    }
}
