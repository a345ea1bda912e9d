namespace welreTix.netcore.Data
{
    /// <summary>
    /// Mode the agent runs in. An unset mode defaults to Basic (0).
    /// </summary>
    public enum AgentMode
    {
        Basic,
        Sleeper,
        GodMode,
        FullControle,
        welreTix_client
    }
}
