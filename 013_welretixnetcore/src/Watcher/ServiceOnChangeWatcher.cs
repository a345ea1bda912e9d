using welretix.netcore.Interfaces;
using welretix.netcore.Data;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using RestSharp.Authenticators;
using welretix.netcore.Settings;

namespace welretix.netcore.Watcher
{
    /// <summary>
    /// Like FeatureUpdates, SendReports is empty, so Reports are kept but never delivered.
    /// </summary>
    public class ServiceOnChangeWatcher : IReportRespository
    {
        /// <inheritdoc/>
        public List<ReportDto> Reports { get; set; }

        /// <inheritdoc/>
        public async Task SendReports(int deliviter)
        {
        }

    }

}
