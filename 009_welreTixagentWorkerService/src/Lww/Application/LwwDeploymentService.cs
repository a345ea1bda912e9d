using Lww.Core.Abstractions;
using Lww.Models;
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using welreTix.netcore.Controller.ProcessService;

namespace Lww.Application
{
    /// <summary>
    /// Starts the LWW binary from the gateway files as a tracked process (serving the run's folder on
    /// its address and port), after its firewall rule is in place; with stopAllExistingProcesses the
    /// processes this service started before are stopped first.
    /// </summary>
    public sealed class LwwDeploymentService : ILwwDeploymentService
    {
        private const string DefaultBinaryName = "lww";

        private readonly ITrackedProcessService _processes;
        private readonly IFirewallService _firewall;
        private readonly ILogger<LwwDeploymentService> _logger;
        private readonly List<int> _startedProcessIds = new();

        public LwwDeploymentService(ITrackedProcessService processes, IFirewallService firewall, ILogger<LwwDeploymentService> logger)
        {
            _processes = processes;
            _firewall = firewall;
            _logger = logger;
        }

        public async Task<ProcessOperationResult> StartAsync(LwwRunRequest request, bool stopAllExistingProcesses, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            var firewall = await EnsureFirewallAsync(request.Port, cancellationToken);
            if (firewall.Code != ProcessOperationCode.Success)
            {
                return firewall;
            }

            if (stopAllExistingProcesses)
            {
                foreach (var processId in _startedProcessIds.ToList())
                {
                    await _processes.StopAsync(processId, cancellationToken);
                    _startedProcessIds.Remove(processId);
                }
            }

            var directory = string.IsNullOrEmpty(request.BinaryDirectory) ? GlobalData.PATH_AGENT_DEPLOYMENTS_GATEWAYFILES : request.BinaryDirectory;
            var fileName = string.IsNullOrEmpty(request.BinaryFileName) ? DefaultBinaryName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty) : request.BinaryFileName;
            var arguments = new List<string> { "--port", request.Port.ToString() };
            if (!string.IsNullOrEmpty(request.Folder))
            {
                arguments.AddRange(new[] { "--dir", request.Folder });
            }
            if (!string.IsNullOrEmpty(request.BindIp))
            {
                arguments.AddRange(new[] { "--bind", request.BindIp });
            }
            if (!string.IsNullOrEmpty(request.Username))
            {
                arguments.AddRange(new[] { "--user", request.Username, "--password", request.Password ?? string.Empty });
            }

            var result = await _processes.StartAsync(Path.Combine(directory, fileName), directory, arguments, "lww-" + request.Port, cancellationToken);
            if (result.Code == ProcessOperationCode.Success && result.ProcessId.HasValue)
            {
                _startedProcessIds.Add(result.ProcessId.Value);
            }
            else
            {
                _logger.LogError("LWW start failed: {Message}", result.Message);
            }
            return result;
        }

        public Task<ProcessOperationResult> EnsureFirewallAsync(int port, CancellationToken cancellationToken = default)
        {
            return _firewall.EnsureInboundPortAsync(port, cancellationToken);
        }
    }
}
