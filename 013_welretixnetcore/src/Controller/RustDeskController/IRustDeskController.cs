using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.RustDeskController
{
    /// <summary>
    /// Keeps the RustDesk client of the device installed and current.
    /// </summary>
    public interface IRustDeskController
    {
        Task<bool> VerifyAndDownloadRuskDesk(bool updateCache = false, CancellationToken ct = default);
    }
}
