using welreTix.netcore.Controller.DownloadPackageController;
using welreTix.netcore.Data;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Interfaces.Gateway;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.Gateway
{
    /// <summary>
    /// ISOCreatorController handles tasks related to ISO creation environment preparation.
    /// </summary>
    public sealed class ISOCreatorController : IisoCreatorController
    {
        private readonly ILogger<ISOCreatorController> _logger;
        /// <summary>
        /// Never assigned in this class, so it stays null.
        /// </summary>
        private readonly IDownloadPackageController _downloadPackageController;

        /// <summary>
        /// Initializes a new instance of the <see cref="ISOCreatorController"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for diagnostic logging.</param>
        public ISOCreatorController(ILogger<ISOCreatorController> logger)
        {
            // Only the logger is injected; the download controller is not set here.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }



        /// <summary>
        /// Ensures that the ISOCreator deployment directory exists.
        /// </summary>
        public async Task UpdateISOCreatorFilesAsync()
        {
            // Ensure ISO creator directory exists
            _logger.LogInformation(
            Controller.DownloadPackageController.Helper.DownloadPackageHelpers.EnsureDirectoryExists(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR,
            nameof(GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR)));
        }
    }
}
