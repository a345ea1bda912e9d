/*
 * Implements IReportRespository with a Reports list and a SendReports call that completes without
 * doing any work.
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
    /// <summary>
    /// Reports stays null until a caller assigns it.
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
