using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.ProcessService
{
    /// <summary>
    /// Processes that may run in several instances (one per port/profile).
    /// </summary>
    public interface IMultiInstanceProcessService
    {
        Task<ProcessOperationResult> StopAsync(int processId, CancellationToken cancellationToken = default);
        Task<bool> IsRunningAsync(int processId, CancellationToken cancellationToken = default);
    }
}
