using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System.Management;

namespace welreTix.netcore.DeviceInfo.Limits;

/// <summary>
/// RAM limit for Windows; each ChangeLimitLevel call appends one used-memory percentage (Win32_OperatingSystem) to
/// GlobalData.RamUsage, which IsTicket evaluates.
/// </summary>
public class RamUsageLimitWindows : ILimit
{
    public bool UseReverseValueOrder { get; set; }
    public bool IsActivState { get; set; }
    public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new();

    public bool ChangeLimitLevel()
    {
        try
        {
            GlobalData.RamUsage.Add(GetMemoryUsage());
            return true;
        }
        catch (Exception e)
        {
            GlobalData.logger.LogDebug(" ChangeLimitLevel ERROR: " + e);
            return false;
        }
    }

    /// <summary>
    /// Used share of the visible memory in percent; 0 when WMI gives nothing.
    /// </summary>
    public double GetMemoryUsage()
    {
        using var searcher = new ManagementObjectSearcher("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
        foreach (ManagementBaseObject item in searcher.Get())
        {
            double total = Convert.ToDouble(item["TotalVisibleMemorySize"]);
            double free = Convert.ToDouble(item["FreePhysicalMemory"]);
            if (total > 0)
            {
                return Math.Clamp((total - free) / total * 100, 0, 100);
            }
        }
        return 0;
    }

    public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
    {
        var value = BayesForLimit.GetLimit(GlobalData.RamUsage, prozent, WarnLimitsEnum.RamWarnlimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
        if (value.Key > warnlimit.CurrentLevel)
        {
            CurrWarnLimit = new List<WarnLimitsDto>() { warnlimit };
            return new WarnLimitsDto
            {
                WarnlimitList = warnlimit.WarnlimitList,
                CurrentLevel = (int)value.Key,
                CurrentValue = value.Value,
                DeviceId = warnlimit.DeviceId,
                Id = warnlimit.Id,
                IsActive = warnlimit.IsActive,
                Type = warnlimit.Type,
            };
        }
        return null;
    }
}
