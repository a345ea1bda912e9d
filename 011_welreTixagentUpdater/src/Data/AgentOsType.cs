/*
 * Names operating system types, with Windows10 kept separate from Windows.
 */
namespace welreTix.agent_Updater.Data
{
    public enum AgentOsType
    {
        MacOS,
        Linux,
        Windows,
        Windows10,
    }
}
