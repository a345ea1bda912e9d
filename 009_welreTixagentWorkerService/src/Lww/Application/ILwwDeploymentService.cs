using Lww.Models;
using welreTix.netcore.Controller.ProcessService;

namespace Lww.Application
{
    /// <summary>
    /// Starts the LWW file server process for a run and keeps its firewall rule.
    /// </summary>
    public interface ILwwDeploymentService
    {
        Task<ProcessOperationResult> StartAsync(LwwRunRequest request, bool stopAllExistingProcesses, CancellationToken cancellationToken = default);
        Task<ProcessOperationResult> EnsureFirewallAsync(int port, CancellationToken cancellationToken = default);
    }
}
