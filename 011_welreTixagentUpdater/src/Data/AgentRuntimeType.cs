/*
 * Names runtime architectures; None is zero and thus the default value.
 */
namespace welreTix.agent_Updater.Data
{
    public enum AgentRuntimeType
    {
        None,
        x86,
        x64,
    }
}
