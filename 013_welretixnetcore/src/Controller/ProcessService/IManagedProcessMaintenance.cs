using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.ProcessService
{
    /// <summary>
    /// Optional health check the supervisor runs for a running managed instance.
    /// </summary>
    public interface IManagedProcessMaintenance
    {
        Task CheckAsync(string name, int? port, CancellationToken ct);
    }
}
