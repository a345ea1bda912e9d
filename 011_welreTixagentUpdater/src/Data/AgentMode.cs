/*
 * Names three agent modes; Basic is zero and thus the default.
 */
namespace welreTix.agent_Updater.Data
{
    public enum AgentMode
    {
        Basic,
        Sleeper,
        GodMode,
    }
}
