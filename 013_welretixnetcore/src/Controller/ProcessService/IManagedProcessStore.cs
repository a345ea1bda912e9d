using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;

namespace welreTix.netcore.Controller.ProcessService
{
    /// <summary>
    /// Persists the managed-process cache between agent runs.
    /// </summary>
    public interface IManagedProcessStore
    {
        Task<IReadOnlyList<ManagedProcessCacheEntry>> LoadAsync(CancellationToken ct);
        Task SaveAsync(IReadOnlyList<ManagedProcessCacheEntry> entries, CancellationToken ct);
    }
}
