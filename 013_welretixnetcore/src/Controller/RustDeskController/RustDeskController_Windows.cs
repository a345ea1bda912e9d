using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.RustDeskController.Helper;
using welreTix.netcore.Controller.RustDeskController.Models;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.RustDeskController
{
    /// <summary>
    /// Forwards to RustDeskPackageManager, which keeps the RustDesk package in
    /// PATH_AGENT_DEPLOYMENTS\rustdesk at the version the server names.
    /// </summary>
    public sealed class RustDeskController_Windows : IRustDeskController
    {
        private readonly RustDeskPackageManager _pkg;
        private readonly ILogger<RustDeskController_Windows> _log;

        /// <summary>
        /// A null response throws instead of continuing without state.
        /// </summary>
        private async Task<AgentVersionState> GetState(CancellationToken ct)
             => await GlobalData.Connection.GetAgentProduktVersion(AgentPackageType.zalriZaRustDesk, ct) ?? throw new InvalidOperationException("AgentVersionState response was null.");

        public RustDeskController_Windows(
            HttpClient http,
            ILogger<RustDeskController_Windows> log)
        {
            _log = log;
            string installRoot = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "rustdesk");
            _pkg = new RustDeskPackageManager(
                new RustDeskPackageOptions
                {
                    InstallRoot = installRoot,
                    StateFilePath = Path.Combine(installRoot, "state")
                },
                GetState,
                new FileDownloader(http),
                new ZipExtractor(),
                log);
        }

        public Task<bool> VerifyAndDownloadRuskDesk(bool updateCache = false, CancellationToken ct = default)
            => _pkg.VerifyAndDownloadRuskDesk(updateCache, ct);
    }
}
