using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Watches the active websites of the device (GlobalData.WebSites) every
    /// GlobalData.WebsiteTaskDelay while GlobalData.WebsiteTaskRunning: a site that does not answer
    /// with success is reported once through UpdateWebSiteStatus (SendIncident) until it answers
    /// again.
    /// </summary>
    public class WebsiteWatcherService : BackgroundService
    {
        private readonly ILogger<WebsiteWatcherService> _logger;
        private readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        public WebsiteWatcherService(ILogger<WebsiteWatcherService> logger)
        {
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent WebsiteWatcher started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.WebsiteTaskRunning && GlobalData.WebSites != null)
                {
                    try
                    {
                        await CheckWebsites(stoppingToken);
                    }
                    catch (System.Exception ex) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError("welreTix.Agent WebsiteWatcher EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.WebsiteTaskDelay, stoppingToken);
            }
        }

        private async Task CheckWebsites(CancellationToken stoppingToken)
        {
            // The watch list follows the device's active websites; a site keeps its incident state
            // while it stays on the list.
            var watched = GlobalData.WebsitesToWatch ?? new List<UrlWatchData>();
            GlobalData.WebsitesToWatch = GlobalData.WebSites
                .Select(site => watched.FirstOrDefault(w => w.WebSiteAppData.Id == site.Id && w.WebSiteAppData.Url == site.Url) ?? new UrlWatchData() { WebSiteAppData = site })
                .ToList();

            foreach (var watch in GlobalData.WebsitesToWatch)
            {
                bool available;
                try
                {
                    using var response = await _http.GetAsync(watch.WebSiteAppData.Url, stoppingToken);
                    available = response.IsSuccessStatusCode;
                }
                catch (System.Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException && !stoppingToken.IsCancellationRequested || ex is InvalidOperationException || ex is UriFormatException)
                {
                    available = false;
                }

                if (available)
                {
                    watch.SendIncident = false;
                }
                else if (!watch.SendIncident)
                {
                    _logger.LogInformation("welreTix.Agent WebsiteWatcher: not available " + watch.WebSiteAppData.Url);
                    if (await GlobalData.Connection.UpdateWebSiteStatus(watch.WebSiteAppData))
                    {
                        watch.SendIncident = true;
                        watch.SendedIncidentCounter++;
                    }
                }
            }
        }

        public override void Dispose()
        {
            _http.Dispose();
            base.Dispose();
        }
    }
}
