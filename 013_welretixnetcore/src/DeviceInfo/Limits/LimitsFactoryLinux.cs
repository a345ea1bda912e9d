using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits
{
    /// <summary>
    /// The Linux warn limits (CPU, RAM, disk usage, battery): measured on Ping, and the configured limits whose level
    /// rose are given back, as LimitsFactoryWindows does for Windows.
    /// </summary>
    public class LimitsFactoryLinux : IFactory
    {
        private readonly Dictionary<WarnLimitsEnum, ILimit> _limits;
        private readonly int _measureCount;
        private bool _isInLock;

        public LimitsFactoryLinux(int measurecount)
        {
            _measureCount = measurecount;
            _limits = new Dictionary<WarnLimitsEnum, ILimit>()
            {
                { WarnLimitsEnum.CpuWarnlimit, new CpuWarnLimitLinux() { IsActivState = true } },
                { WarnLimitsEnum.RamWarnlimit, new RamUsageLimitLinux() { IsActivState = true } },
                { WarnLimitsEnum.HddWarnlimit, new HddUaageWarnlimitLinux() { IsActivState = true } },
                { WarnLimitsEnum.AccuLimit, new AccuWarnLimit() { IsActivState = true } }
            };
        }

        public void Ping()
        {
            // A Ping that arrives while another is still running is skipped.
            if (_isInLock)
            {
                return;
            }
            _isInLock = true;
            foreach (var limit in _limits.Values.Where(x => x.IsActivState))
            {
                try
                {
                    limit.ChangeLimitLevel();
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.Error("LimitsFactoryLinux Ping: " + ex.Message);
                }
            }
            _isInLock = false;
        }

        public List<WarnLimitsDto> GetWarnLimitsToSend(List<WarnLimitsDto> new_Limits)
        {
            var result = new List<WarnLimitsDto>();
            foreach (var item in new_Limits.Where(x => x != null && x.IsActive && x.WarnlimitList != null && x.WarnlimitList.Count > 0))
            {
                if (!_limits.TryGetValue(item.Type, out var limit))
                {
                    continue;
                }
                WarnLimitsDto ticket = null;
                try
                {
                    ticket = limit.IsTicket(item, _measureCount / 100d);
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.Error("LimitsFactoryLinux IsTicket " + item.Type + ": " + ex.Message);
                }
                // Only a rise is reported; the item keeps the new level, so the same level is not sent again.
                if (ticket != null && ticket.CurrentLevel > item.CurrentLevel)
                {
                    ticket.HddInfo = item.HddInfo;
                    ticket.Name = item.Name;
                    result.Add(ticket);
                    item.CurrentLevel = ticket.CurrentLevel;
                }
            }
            return result;
        }
    }
}
