using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.DeviceInfo.Reports;
using Newtonsoft.Json.Linq;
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

    [Fact]
    public void GpoReport_IsBuiltFromTheGpresultFile_WithItsRegistryPolicies()
    {
        // gpresult /X output as the session helper leaves it (gpoReport.xml): a registry and a security extension.
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.GpoReportXmlString = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "gpoReport.xml"));

        var report = JObject.Parse(new GpoWindowsReport().GetReportJson());

        var computer = report["ComputerResults"];
        Assert.Equal(@"CONTOSO\PC01$", (string)computer["Name"]);
        Assert.Equal("Default Domain Policy", (string)computer["GPOs"][0]["Name"]);
        Assert.Equal("{31B2F340-016D-11D2-945F-00C04FB984F9}", (string)computer["GPOs"][0]["Path"]["Identifier"]);
        Assert.Equal("NT AUTHORITY\\Authenticated Users", (string)computer["SecurityGroups"][0]["Name"]);
        var registry = Assert.Single(computer["ExtensionData"]);
        Assert.Equal("Turn off Autoplay", (string)registry["Extension"]["Policies"][0]["Name"]);
        Assert.Equal("Enabled", (string)registry["Extension"]["Policies"][0]["State"]);
    }
}
