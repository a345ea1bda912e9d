using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.ProcessService;
using ZTD.Models;

namespace ZTD.Services
{
    /// <summary>
    /// Starts, stops and reports the native ZTD/PXE component of a gateway.
    /// </summary>
    public interface IZtdService
    {
        Task<ProcessOperationResult> StartAsync(ZTDConfiguration configuration, CancellationToken cancellationToken = default);
        Task<ProcessOperationResult> StopAsync(CancellationToken cancellationToken = default);
        Task<ZTDStatus> GetStatusAsync(CancellationToken cancellationToken = default);
    }
}
