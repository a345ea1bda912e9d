using System.Threading.Tasks;

namespace welreTix.netcore.Interfaces.Gateway
{
    /// <summary>
    /// Provides the gateway files (shares, images) on a gateway.
    /// </summary>
    public interface IGatewayFilesController
    {
        Task StartHandleProvideGatewayFiles();
    }
}
