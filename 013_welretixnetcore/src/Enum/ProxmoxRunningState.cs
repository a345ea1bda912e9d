/*
 * Run states numbered STOPPED 0, RUNNING 1, PAUSED 2 and SUSPENDED 3.
 */
namespace welreTix.netcore.Enum
{

    public enum ProxmoxRunningState
    {
        STOPPED,

        RUNNING,

        PAUSED,

        SUSPENDED
    }
}
