/*
 * Hyper-V run states; unlike VirtualMachineRunningState it has no unknown member, so Running is
 * the default.
 */
namespace welreTix.netcore.Data
{
    public enum HyperVRunningState
    {
        Running,
        Paused,
        Off,
        Saved
    }
}
