using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The zero-touch-deployment worker of a gateway.
    /// </summary>
    public interface IZtdHelper
    {
        void Start();
        void Stop();
        Task StopAsync(CancellationToken cancellationToken = default);
        void Restart();
        Task RestartAsync(CancellationToken cancellationToken = default);
    }
}
