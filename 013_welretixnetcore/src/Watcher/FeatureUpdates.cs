/*
 * Implements IReportRespository as a holder for a Reports list whose SendReports call completes at
 * once.
 */
using welreTix.netcore.Interfaces;
using welreTix.netcore.Data;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using RestSharp.Authenticators;

namespace welreTix.netcore.Watcher
{
    public class FeatureUpdates : IReportRespository
    {
        /// <inheritdoc/>
        public List<ReportDto> Reports { get; set; }

        /// <summary>
        /// Neither deliviter nor Reports is read here.
        /// </summary>
        public async Task SendReports(int deliviter)
        {
        }

    }

}
