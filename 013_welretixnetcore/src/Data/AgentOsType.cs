namespace welreTix.netcore.Data
{
    /// <summary>
    /// Operating system an agent package is built for (same order as the updater).
    /// </summary>
    public enum AgentOsType
    {
        MacOS,
        Linux,
        Windows,
        Windows10
    }
}
