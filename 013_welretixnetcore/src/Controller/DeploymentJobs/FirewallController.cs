using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The firewall as the deployment jobs hold it (FireWallManager does the rule work).
    /// </summary>
    public class FirewallController
    {
        private readonly ILogger<FirewallController> _logger;

        public FirewallController(ILoggerService loggerService)
        {
            _logger = loggerService.CreateLogger<FirewallController>();
        }
    }
}
