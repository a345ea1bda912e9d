using Lww.Models;
using welreTix.netcore.Data.Dto.Gateway;

namespace Lww.Core.Abstractions
{
    /// <summary>
    /// Builds the LWW run for a gateway configuration.
    /// </summary>
    public interface ILwwRequestFactory
    {
        LwwRunRequest Create(GatewayConfiguration configuration);
    }
}
