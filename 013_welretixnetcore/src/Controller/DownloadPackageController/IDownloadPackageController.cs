using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.DownloadPackageController
{
    /// <summary>
    /// Checks and downloads an agent package (agent, gateway files, RustDesk, ISO creator, ZTD).
    /// </summary>
    public interface IDownloadPackageController
    {
        Task<bool> VerifyAndDownloadPackage(bool updateCache, AgentPackageType packageType, CancellationToken ct = default, bool onlyCheck = false);
    }
}
