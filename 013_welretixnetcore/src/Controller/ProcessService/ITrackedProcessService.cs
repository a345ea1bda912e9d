using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;

namespace welreTix.netcore.Controller.ProcessService
{
    /// <summary>
    /// Starts, stops and tracks processes the agent owns, and exports/restores their ownership.
    /// </summary>
    public interface ITrackedProcessService
    {
        Task<ProcessOperationResult> StartAsync(string executablePath, string workingDirectory, IReadOnlyCollection<string> arguments, string processName, CancellationToken cancellationToken = default);
        Task<ProcessOperationResult> StopAsync(int processId, CancellationToken cancellationToken = default);
        Task<bool> IsRunningAsync(int processId, CancellationToken cancellationToken = default);
        Task<OwnedRunSnapshot?> ExportAsync(int processId, CancellationToken cancellationToken = default);
        Task<bool> RestoreAsync(OwnedRunSnapshot snapshot, CancellationToken cancellationToken = default);
    }
}
