using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The gateway worker: runs the gateway cycle (gateway files, ISO creator, ZTD, LWW).
    /// </summary>
    public interface IGatewayHelper
    {
        void Start(CancellationToken cancellationToken);
        Task StopAsync(CancellationToken cancellationToken);
        void RequestImmediateGatewayCycle();
        void FetchTerminalConfig();
    }
}
