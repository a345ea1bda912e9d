using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits
{
    /// <summary>
    /// On each report tick the device's warn limits are measured, and those configured for the device
    /// (GlobalData.ActualWarnLimits) whose level rose are sent to the server.
    /// </summary>
    public class LimitsReports : IReportRespository
    {
        /// <summary>
        /// Share (percent) of the samples that must lie over a threshold before its level counts.
        /// </summary>
        private const int MeasureCount = 80;

        private readonly IFactory _factory;

        public List<ReportDto> Reports { get; set; } = new List<ReportDto>();

        public LimitsReports()
        {
            _factory = GlobalData.CurrentOS == OSType.Windows ? new LimitsFactoryWindows(MeasureCount) : new LimitsFactoryLinux(MeasureCount);
        }

        public async Task SendReports(int deliviter)
        {
            _factory.Ping();
            if (GlobalData.ActualWarnLimits == null || GlobalData.ActualWarnLimits.Count == 0)
            {
                return;
            }
            foreach (var warnLimit in _factory.GetWarnLimitsToSend(GlobalData.ActualWarnLimits))
            {
                warnLimit.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                await GlobalData.Connection.UpdateWarnLimits(warnLimit);
            }
        }
    }
}
