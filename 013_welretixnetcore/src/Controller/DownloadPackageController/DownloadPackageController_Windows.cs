/*
 * Serves package verify-and-download requests on Windows by forwarding them to one
 * DownloadPackageManager. The constructor composes the manager from an HTTP-backed file
 * downloader, a ZIP extractor, the logger and the GetState callback. The manager obtains agent
 * version state on demand through that callback.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.DownloadPackageController.Helper;
using welreTix.netcore.Data;
using welreTix.netcore.Helper;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.DownloadPackageController
{
    public sealed class DownloadPackageController_Windows : IDownloadPackageController
    {
        /// <summary>
        /// Built once in the constructor and reused by every call for the controller's lifetime.
        /// </summary>
        private readonly DownloadPackageManager _pkg;
        private readonly ILogger<DownloadPackageController_Windows> _log;
        private readonly string _installRoot;

        /// <summary>
        /// The version state is always fetched for zalriZaGatewayFiles, whatever package type the
        /// caller passes. A null response throws instead of continuing without state.
        /// </summary>
        private async Task<AgentVersionState> GetState(CancellationToken ct)
             => await GlobalData.Connection.GetAgentProduktVersion(AgentPackageType.zalriZaGatewayFiles, ct) ?? throw new InvalidOperationException("AgentVersionState response was null.");


        public DownloadPackageController_Windows(
            HttpClient http,
            ILogger<DownloadPackageController_Windows> log)
        {
            _log = log;
            // GetState is handed over as a delegate, not a value, so each manager request triggers
            // a fresh version-state query over GlobalData.Connection.
            _pkg = new DownloadPackageManager(
                new FileDownloader(http),
                new ZipExtractor(),
                GetState,
                log);
        }

        /// <summary>
        /// Only delegates: the boolean outcome, exceptions and cancellation all pass straight
        /// through from the manager.
        /// </summary>
        public Task<bool> VerifyAndDownloadPackage(
            bool updateCache,
            AgentPackageType packageType,
            CancellationToken ct = default,
            bool onlyCheck = false)
                => _pkg.VerifyAndDownloadPackage(updateCache: updateCache, packageType: packageType, ct, onlyCheck);
    }
}
