/*
 * Proxmox machine states using stopped rather than off; unknown is value 3.
 */
namespace welreTix.netcore.Data
{
    public enum ProxmoxRunningState
    {
        running,
        paused,
        stopped,
        unknown
    }
}
