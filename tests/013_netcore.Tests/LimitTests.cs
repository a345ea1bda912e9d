using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.DeviceInfo.Reports;
using Newtonsoft.Json.Linq;
using System.Net;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase;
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
        // gpresult /X output as the session helper leaves it (gpoReport.xml): a registry and a security extension, and two GPOs of the user.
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
        // Every GPO applied to the user is kept, as for the computer.
        Assert.Equal(new[] { "Default Domain Policy", "Drive Mappings" }, report["UserResults"]["GPOs"].Select(y => (string)y["Name"]));
    }
}

/// <summary>
/// A custom SNMP limit on a value the local snmpd gives (DiscoveryTests' SnmpAgentFixture).
/// </summary>
public class SnmpLimitTests : IClassFixture<SnmpAgentFixture>
{
    private readonly SnmpAgentFixture _agent;

    public SnmpLimitTests(SnmpAgentFixture agent)
    {
        _agent = agent;
    }

    [Fact]
    public void SnmpValueLimit_ReachesTheTierTheAgentsValueIsOver()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        // The device data the agent has from its device check (a reached tier's ticket names it).
        GlobalData.CurrentDeviceData ??= new DeviceDto();
        // ifNumber: the agent has at least its loopback interface, and far fewer than 100000.
        var warn = new WarnLimitListDto
        {
            Id = Guid.NewGuid(),
            WarnLimit = new List<WarnLimitBase>
            {
                new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 1 },
                new WarnLimitBase { Id = Guid.NewGuid(), Level = 2, Value = 100000 }
            }
        };
        var limit = Transformer.TransformSnmpLimit(Guid.NewGuid(), "interfaces", "1.3.6.1.2.1.2.1.0", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, null, 10, 10, warn);

        var answers = Methods.Get(new List<Variable> { new Variable(new ObjectIdentifier(limit.GetOid())) }, "public",
            new IPEndPoint(IPAddress.Loopback, _agent.Port), VersionCode.V2, SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 3000,
            SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);

        Assert.True(limit.CheckValue(answers));
        var tier = limit.GetCurrentWarnLimit();
        Assert.Equal(1, tier.Level);
        Assert.False(limit.IsOnlyValue);
    }

    private List<Variable> Get(string oid)
    {
        return Methods.Get(new List<Variable> { new Variable(new ObjectIdentifier(oid)) }, "public",
            new IPEndPoint(IPAddress.Loopback, _agent.Port), VersionCode.V2, SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 3000,
            SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
    }

    private List<Variable> Walk(string oid)
    {
        return Methods.Walk(new ObjectIdentifier(oid), "public", new IPEndPoint(IPAddress.Loopback, _agent.Port), VersionCode.V2,
            WalkMode.Default, SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 3000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES);
    }

    /// <summary>
    /// A value limit on ifNumber and a name limit on the agent's sysName (a walk of its system
    /// subtree), as the watcher builds them.
    /// </summary>
    private static (ISnmpLimit Value, ISnmpLimit Name) ValueAndNameLimit()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.CurrentDeviceData ??= new DeviceDto();
        var warn = new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 1 } } };
        var value = Transformer.TransformSnmpLimit(Guid.NewGuid(), "interfaces", "1.3.6.1.2.1.2.1.0", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, null, 10, 10, warn);
        var name = Transformer.TransformSnmpLimit(Guid.NewGuid(), "system", "1.3.6.1.2.1.1", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Walk, "1.3.6.1.2.1.1.5.0\r\ntestprinter", 10, 10, null);
        return (value, name);
    }

    /// <summary>
    /// A poll that answers a limit's OID counts no error (more than 3 would raise "oid not in
    /// result" and stop the limit), for a value and a name limit.
    /// </summary>
    [Fact]
    public async Task SnmpLimits_CountNoError_ForAPollThatAnswersTheirOid()
    {
        var (value, name) = ValueAndNameLimit();

        await value.ConsumeLimit(Get(value.Oid));
        await name.ConsumeLimit(Walk(name.Oid));

        Assert.Equal(0, value.ErrorCnt);
        Assert.Equal(0, name.ErrorCnt);
    }

    /// <summary>
    /// After six polls without an answer, the value limit's warn check hands the "oid not found"
    /// ticket to the watcher, which sends it when the check throws.
    /// </summary>
    [Fact]
    public async Task SnmpValueLimit_AfterSixPollsWithoutAnswer_HandsOutItsOidNotFoundTicket()
    {
        var (value, _) = ValueAndNameLimit();
        value.StartNew(true);
        for (int i = 0; i < 6; i++)
        {
            await value.ConsumeLimit(new List<Variable>());
        }

        Assert.Throws<Exception>(() => value.GetCurrentWarnLimit());
        Assert.Contains("1.3.6.1.2.1.2.1.0", value.GetTicket().Name);
    }

    /// <summary>
    /// A name limit on the agent's sysName, polled by a walk of its system subtree as the watcher
    /// polls it, reaches the level of the name the agent gives.
    /// </summary>
    [Fact]
    public async Task SnmpNameLimit_PolledByAWalk_ReachesTheLevelOfTheAgentsName()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.CurrentDeviceData ??= new DeviceDto();
        var warn = new WarnLimitListDto
        {
            Id = Guid.NewGuid(),
            WarnLimit = new List<WarnLimitBase>
            {
                new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, ValueString = "1.3.6.1.2.1.1.5.0=testprinter" },
                new WarnLimitBase { Id = Guid.NewGuid(), Level = 2, ValueString = "1.3.6.1.2.1.1.5.0=otherprinter" }
            }
        };
        var name = Transformer.TransformSnmpLimit(Guid.NewGuid(), "system", "1.3.6.1.2.1.1", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Walk, "1.3.6.1.2.1.1.5.0\r\ntestprinter", 10, 10, warn);

        await name.ConsumeLimit(Walk(name.Oid));

        Assert.Equal(1, name.GetCurrentWarnLimit()?.Level);
    }

    /// <summary>A report is built on the first report call and not again on the next, for a value and a name limit.</summary>
    [Fact]
    public void SnmpLimits_BuildAReportOnTheirReportCallOnly()
    {
        var (value, name) = ValueAndNameLimit();
        Assert.True(value.CheckValue(Get(value.Oid)));
        Assert.True(name.CheckValue(Walk(name.Oid)));

        Assert.Contains(value.Id.ToString(), value.GetReport());
        Assert.Contains(name.Id.ToString(), name.GetReport());
        Assert.Null(value.GetReport());
        Assert.Null(name.GetReport());
    }

    /// <summary>
    /// A name limit on two ids of the agent's system subtree (ids and values given one per line),
    /// polled by a walk, reports the value of each of them.
    /// </summary>
    [Fact]
    public async Task SnmpNameLimit_PolledByAWalk_ReportsEachConfiguredId()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        var name = Transformer.TransformSnmpLimit(Guid.NewGuid(), "system", "1.3.6.1.2.1.1", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Walk, "1.3.6.1.2.1.1.5.0\r\ntestprinter\r\n1.3.6.1.2.1.1.6.0\r\nlab", 10, 10, null);

        await name.ConsumeLimit(Walk(name.Oid));

        var report = name.GetReport();
        Assert.Contains("testprinter", report);
        Assert.Contains("lab", report);
    }

    /// <summary>
    /// Trimming old samples (report time 1, warn time 10: every sample is older than the cut-off,
    /// so 6 of 10 go) keeps the newest ones, for a value and a name limit.
    /// </summary>
    [Fact]
    public async Task SnmpLimits_TrimmingTheirSamples_KeepsTheNewest()
    {
        GlobalData.logger = NullLogger<object>.Instance;
        var warn = new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 1 } } };
        var value = Transformer.TransformSnmpLimit(Guid.NewGuid(), "interfaces", "1.3.6.1.2.1.2.1.0", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, null, 10, 1, warn);
        var name = Transformer.TransformSnmpLimit(Guid.NewGuid(), "system", "1.3.6.1.2.1.1", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Walk, "1.3.6.1.2.1.1.5.0\r\nprinter", 10, 1, null);
        for (int i = 1; i <= 10; i++)
        {
            Assert.True(value.CheckValue(new List<Variable> { new Variable(new ObjectIdentifier(value.Oid), new Integer32(i)) }));
            await name.ConsumeLimit(new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0"), new OctetString("printer" + i)) });
            Thread.Sleep(2);
        }

        await value.RemoveOld();
        await name.RemoveOld();

        var report = JObject.Parse(value.GetReport());
        Assert.Equal(7, (double)report["MinValue"]);
        Assert.Equal(10, (double)report["MaxValue"]);
        var names = JObject.Parse(name.GetReport())["ValueProbability"][0]["Values"].Select(y => (string)y["Name"]).OrderBy(y => y);
        Assert.Equal(new[] { "printer10", "printer7", "printer8", "printer9" }, names);
    }

    /// <summary>A warn time under 10 asks for the OID on every pass, for a name and a value limit.</summary>
    [Fact]
    public void SnmpLimits_WithAWarnTimeUnderTen_AskForTheirOid()
    {
        var name = Transformer.TransformSnmpLimit(Guid.NewGuid(), "name", "1.3.6.1.2.1.1.5.0", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, null, 5, 10, null);
        var warn = new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 1 } } };
        var value = Transformer.TransformSnmpLimit(Guid.NewGuid(), "interfaces", "1.3.6.1.2.1.2.1.0", welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, null, 5, 10, warn);

        Assert.Equal("1.3.6.1.2.1.1.5.0", name.GetOid());
        Assert.Equal("1.3.6.1.2.1.1.5.0", name.GetOid());
        Assert.Equal("1.3.6.1.2.1.2.1.0", value.GetOid());
        Assert.Equal("1.3.6.1.2.1.2.1.0", value.GetOid());
    }
}
