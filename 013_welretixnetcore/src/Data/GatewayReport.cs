using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using StaticTools;
using welretix.netcore.Interfaces;
using NLog;
using static welretix.netcore.Enum.FirewallEnum;
using welretix.netcore.Enum;
using Ticket = welretix.netcore.Enum.SignallingEnum.Ticket;

namespace welretix.netcore.Data
{
    public class GatewayReport : IReportRespository
    {
        public List<ReportDto> Reports { get; set; }
        public List<TicketDto> Incidents { get; set; }

        public void SendReports(int deliviter)
        {
        }

        /// <summary>
        /// The explicit interface member runs the synchronous SendReports and then returns an
        /// already completed task, so awaiting callers continue as soon as it returns.
        /// </summary>
        Task IReportRespository.SendReports(int deliviter)
        {
            SendReports(deliviter);
            return Task.CompletedTask;
        }
    }
}
