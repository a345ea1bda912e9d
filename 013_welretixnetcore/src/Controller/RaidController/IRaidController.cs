using System.Threading.Tasks;

namespace welreTix.netcore.Controller.RaidController
{
    /// <summary>
    /// One RAID controller family (Adaptec ARCConf, StorCLI, Intel); GlobalRaidController updates
    /// and monitors every registered one in turn.
    /// </summary>
    public interface IRaidController
    {
        Task<bool> UpdateRaidData();

        Task<bool> MonitorRaidController();
    }
}
