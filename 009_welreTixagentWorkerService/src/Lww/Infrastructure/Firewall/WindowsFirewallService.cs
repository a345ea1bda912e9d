using Lww.Core.Abstractions;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.ProcessService;

namespace Lww.Infrastructure.Firewall
{
    /// <summary>
    /// Keeps an inbound allow rule for the LWW port in the Windows firewall through netsh: the rule
    /// is looked up by name and added when it is missing. Where there is no Windows firewall there
    /// is no rule to keep.
    /// </summary>
    public sealed class WindowsFirewallService : IFirewallService
    {
        private readonly ICommandRunner _commandRunner;
        private readonly ILogger<WindowsFirewallService> _logger;

        public WindowsFirewallService(ICommandRunner commandRunner, ILogger<WindowsFirewallService> logger)
        {
            _commandRunner = commandRunner;
            _logger = logger;
        }

        public async Task<ProcessOperationResult> EnsureInboundPortAsync(int port, CancellationToken cancellationToken = default)
        {
            if (port < 1 || port > 65535)
            {
                return ProcessOperationResult.Failure(ProcessOperationCode.InvalidPort, "Invalid TCP port.");
            }
            if (!OperatingSystem.IsWindows())
            {
                return ProcessOperationResult.Success("No Windows firewall on this system.");
            }

            var ruleName = "welreTix LWW TCP " + port;
            var show = await _commandRunner.RunAsync("netsh", new[] { "advfirewall", "firewall", "show", "rule", "name=" + ruleName }, cancellationToken);
            if (show.IsSuccess)
            {
                return ProcessOperationResult.Success("Firewall rule present.");
            }

            var add = await _commandRunner.RunAsync("netsh", new[] { "advfirewall", "firewall", "add", "rule", "name=" + ruleName, "dir=in", "action=allow", "protocol=TCP", "localport=" + port }, cancellationToken);
            if (!add.IsSuccess)
            {
                _logger.LogError("Firewall rule {RuleName} could not be added: {Output}", ruleName, add.Output + add.Error);
                return ProcessOperationResult.Failure(ProcessOperationCode.NotRunning, "Firewall rule could not be added.");
            }

            _logger.LogInformation("Firewall rule {RuleName} added", ruleName);
            return ProcessOperationResult.Success("Firewall rule added.");
        }
    }
}
