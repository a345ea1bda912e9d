using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.GlobalResources
{
    /// <summary>
    /// Resolves global runtime resources such as externally referenced URLs.
    /// </summary>
    public interface IGlobalResourceProvider
    {
        Task<string> GetValueAsync(GlobalResourceKey key, CancellationToken cancellationToken = default);
    }
}
