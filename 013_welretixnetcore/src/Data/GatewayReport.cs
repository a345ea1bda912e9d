/*
 * Implements IReportRespository with a no-op sender: the public SendReports does nothing, and the
 * explicit interface method calls it and returns Task.CompletedTask, so awaiting it finishes at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using welreTix.netcore.Interfaces;
using NLog;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class GatewayReport : IReportRespository
    {
        public List<ReportDto> Reports { get; set; }
        public List<TicketDto> Incidents { get; set; }

        public void SendReports(int deliviter)
        {
        }

        Task IReportRespository.SendReports(int deliviter)
        {
            SendReports(deliviter);
            return Task.CompletedTask;
        }
    }
}
