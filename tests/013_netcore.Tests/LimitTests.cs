using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.Enum;

/// <summary>
/// Warn limits evaluated on values the agent reads on this machine.
/// </summary>
public class LimitTests
{
    private static WarnLimitsDto RamLimit(params double[] thresholds)
    {
        return new WarnLimitsDto
        {
            Id = Guid.NewGuid(),
            Type = WarnLimitsEnum.RamWarnlimit,
            IsActive = true,
            WarnlimitList = thresholds.Select((x, i) => new WarnLimit { Id = Guid.NewGuid(), Level = i + 1, Value = x }).ToList()
        };
    }

    [Fact]
    public void LinuxRamLimit_RaisesTheLevelOfEveryThresholdTheMemoryUseIsOver_Once()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.RamUsage.Clear();
        var factory = new LimitsFactoryLinux(80);
        var low = RamLimit(0.5, 1);
        var high = RamLimit(99.99);

        factory.Ping();
        var warnings = factory.GetWarnLimitsToSend(new List<WarnLimitsDto> { low, high });

        // Any running machine uses more than 1 % of its memory and less than 99.99 %.
        var warning = Assert.Single(warnings);
        Assert.Equal(low.Id, warning.Id);
        Assert.Equal(2, warning.CurrentLevel);
        Assert.InRange(warning.CurrentValue, 1, 100);
        Assert.Equal(2, low.CurrentLevel);

        // The same level is not sent again.
        factory.Ping();
        Assert.Empty(factory.GetWarnLimitsToSend(new List<WarnLimitsDto> { low, high }));
    }
}
