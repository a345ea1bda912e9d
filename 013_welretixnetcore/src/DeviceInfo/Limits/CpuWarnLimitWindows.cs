/*
 * Samples total processor load on Windows through a performance counter and checks the gathered
 * samples against warning thresholds. The constructor prepares the counter, and each
 * ChangeLimitLevel call appends one reading to the shared GlobalData.CpuUsage list. IsTicket hands
 * that whole list to BayesForLimit.GetLimit.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace welreTix.netcore.DeviceInfo.Limits;

public class CpuWarnLimitWindows : ILimit
{
    public bool UseReverseValueOrder { get; set; }

    PerformanceCounter CpuCounter { get; set; }

    public bool IsActivState { get; set; }

    public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new ();

    public CpuWarnLimitWindows()
    {
        try
        {
            // A rate counter's first NextValue returns 0, so the counter is read once here and
            // then paused briefly so later readings carry real values. If creation fails, the
            // counter stays null and every later reading is 0.
            CpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            CpuCounter.NextValue();
            Thread.Sleep(20);
        }
        catch (Exception ex)
        {
            GlobalData.logger.LogError("CpuWarnLimitWindows " + ex);
        }
    }

    public bool ChangeLimitLevel()
    {
        try
        {
            float cpuvalue;
            // GetUsage catches its own errors, so false comes back only when the append itself
            // throws.
            GetUsage(out cpuvalue);
            GlobalData.CpuUsage.Add(cpuvalue);
            return true;
        }
        catch (Exception e)
        {
            GlobalData.logger.LogDebug(" ChangeLimitLevel ERROR: " + e);
            return false;
        }
    }

    public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
    {
        var value = BayesForLimit.GetLimit(GlobalData.CpuUsage, prozent, WarnLimitsEnum.CpuWarnlimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
        // A positive key is the reached level and produces a new DTO. Otherwise null means no
        // ticket.
        if (value.Key > 0)
        {
            warnlimit.CurrentValue = value.Value;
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

    public void GetUsage(out float cpuvalue)
    {
        try
        {
            // Without a counter, or on any error from it, the reading is 0 rather than an
            // exception.
            if (CpuCounter is not null)
            {
                cpuvalue = CpuCounter.NextValue();
            }
            else
            {
                cpuvalue = 0;
            }
        }
        catch (Exception e)
        {
            cpuvalue = 0;
        }
    }
}
