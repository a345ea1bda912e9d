namespace welreTix.netcore.Data
{
    /// <summary>
    /// Processor architecture of an agent package (same order as the updater).
    /// </summary>
    public enum AgentRuntimeType
    {
        None,
        x86,
        x64,
        ARM,
        ARM64
    }
}
