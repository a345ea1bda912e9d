using welreTix.netcore.Controller.ProcessService;

namespace Lww.Core.Abstractions
{
    /// <summary>
    /// Keeps the inbound rule for the LWW file server's TCP port in the firewall.
    /// </summary>
    public interface IFirewallService
    {
        Task<ProcessOperationResult> EnsureInboundPortAsync(int port, CancellationToken cancellationToken = default);
    }
}
