using System.Collections.Generic;
using System.Threading.Tasks;
using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// A source of reports that the device sends on its report tick.
    /// </summary>
    public interface IReportRespository
    {
        List<ReportDto> Reports { get; set; }

        /// <summary>
        /// Sends the collected reports; deliviter is the current report tick.
        /// </summary>
        Task SendReports(int deliviter);
    }
}
