using System.Net;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Recognizer.ServiceRecognizer;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

public class DiscoveryTests : IClassFixture<SnmpAgentFixture>, IClassFixture<SnmpV3AgentFixture>, IClassFixture<SnmpV1V2AgentFixture>
{
    private readonly SnmpAgentFixture _agent;
    private readonly SnmpV3AgentFixture _v3Agent;
    private readonly SnmpV1V2AgentFixture _v1v2Agent;

    public DiscoveryTests(SnmpAgentFixture agent, SnmpV3AgentFixture v3Agent, SnmpV1V2AgentFixture v1v2Agent)
    {
        _agent = agent;
        _v3Agent = v3Agent;
        _v1v2Agent = v1v2Agent;
        GlobalData.logger ??= NullLogger<object>.Instance;
    }

    [Fact]
    public async Task SnmpRecognizer_IdentifiesTheAgentAndReadsItsSystemData()
    {
        var deviceId = Guid.NewGuid();
        var devices = await new SnmpRecognizer().GetInfoForAllDevices(new List<SnmpDeviceInfo>
        {
            new SnmpDeviceInfo { DeviceID = deviceId, IpAddress = "127.0.0.1", Port = _agent.Port, Code = VersionCode.V3, UserName = "Admin" }
        }, CancellationToken.None);

        var device = Assert.Single(devices);
        Assert.Equal(deviceId, device.DeviceId);
        Assert.Equal(BaseType.Printer, device.Type);
        Assert.Equal("testprinter", device.Name);
        Assert.Equal("lab", device.Location);
        Assert.Equal("ops", device.Contract);
        Assert.Equal("/acme/printer/x1", device.Description);
        Assert.Equal(new IPEndPoint(IPAddress.Loopback, _agent.Port), device.Ip);
        Assert.False(string.IsNullOrEmpty(device.UpTime));
        Assert.NotNull(device.FeaturesJson);
    }

    /// <summary>
    /// A device the discovery found answering SNMPv3 only is asked with the SNMPv3 user the
    /// backend handed for it.
    /// </summary>
    [Fact]
    public async Task RecognizerFactory_AsksAV3DeviceWithItsStoredUser()
    {
        var device = new ServiceLinksForDevicesBase { DeviceId = Guid.NewGuid(), IpAddress = "127.0.0.1", Art = ArtOfProgrammingType.SNMP, Checked = true };
        device.Add(VersionCode.V3);
        GlobalData.BasicDevicesToSearch = new List<DeviceToPing> { new DeviceToPing { DeviceId = device.DeviceId, Requests = new ServiceRequestDto { Snmps = new List<SNMPLimitBase> { new SNMPLimitBase { Snmp = new List<SnmpUserData> { new SnmpUserData { Id = Guid.NewGuid(), UserName = "Admin" } } } } } } };
        GlobalData.SnmpDiscoveryAddress = _agent.Address;

        await new RecognizerFactory(new List<ServiceLinksForDevicesBase> { device }).StartSnmpFactory(CancellationToken.None);

        Assert.Equal("Admin", Assert.Single(device.Users).LoginName);
    }

    /// <summary>
    /// A basic device with SNMP limits that answers the discovery's SNMPv3 broadcast only (after
    /// the v1 and v2c ones) is given SNMPv3.
    /// </summary>
    [Fact]
    public async Task DeviceDiscoverer_GivesADeviceAnsweringV3Only_V3()
    {
        var device = new DeviceToPing { DeviceId = Guid.NewGuid(), DeviceLink = _v3Agent.Address.ToString(), Requests = new ServiceRequestDto { Snmps = new List<SNMPLimitBase> { new SNMPLimitBase() } } };
        GlobalData.SnmpDiscoveryAddress = _v3Agent.Address;

        await new welreTix.netcore.DeviceInfo.Limits.CustomLimits.DeviceDiscoverer().InitStart(new List<DeviceToPing> { device });

        Assert.Equal(VersionCode.V3, device.GetCode());
    }

    /// <summary>
    /// A device whose SNMP limits ask for SNMPv3 but that answers v1 and v2c only (and ping) is
    /// found with the first older version it answers.
    /// </summary>
    [Fact]
    public void SnmpCustomLimitFactory_FindsADeviceThatFailsTheFirstProbe_WithAnotherVersion()
    {
        var link = _v1v2Agent.Address.ToString();

        var version = new welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpCustomLimitFactory(Guid.NewGuid(), link).FindDevice(VersionCode.V3, link);

        Assert.Equal(VersionCode.V1, version);
    }

    /// <summary>
    /// A limit that asks for SNMPv2 of a device that answers SNMPv3 only is refused with the
    /// error of its SNMPv3 user (here one without a password).
    /// </summary>
    [Fact]
    public async Task SnmpCustomLimitFactory_RefusesAV2LimitOfAV3OnlyDevice_WithItsUserError()
    {
        var link = _v3Agent.Address.ToString();
        var limit = new SNMPLimitBase { Type = ArtOfProgrammingType.SNMPV2, Snmp = new List<SnmpUserData> { new SnmpUserData { UserName = "Admin", Pwd = "" } }, Snmps = new List<SnmpDataWithWarnlimit> { new SnmpDataWithWarnlimit { Oid = "1.3.6.1.2.1.1.5.0" } } };

        var error = await new welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpCustomLimitFactory(Guid.NewGuid(), link).CheckSnmpBase(limit);

        Assert.Equal("Admin bug", error);
    }

    /// <summary>
    /// A config update that changes the value of a device's get limit leaves one limit with the
    /// new value, whether the limit keeps its class or changes it (a warn list makes it a value limit),
    /// and a new value that cannot be used is reported.
    /// </summary>
    [Fact]
    public async Task SnmpCustomLimitFactory_TakesTheNewValueOfAnUpdatedLimit()
    {
        var factory = new welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpCustomLimitFactory(Guid.NewGuid(), _v1v2Agent.Address.ToString());
        var limits = (List<welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase.ISnmpLimit>)factory.GetType().GetProperty("_currentGetLimits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);
        SNMPLimitBase Config(string value, WarnLimitListDto warn) => new SNMPLimitBase { Type = ArtOfProgrammingType.SNMPV2, Snmps = new List<SnmpDataWithWarnlimit> { new SnmpDataWithWarnlimit { Name = "name", Oid = "1.3.6.1.2.1.1.5.0", Type = SnmpType.Get, Value = value, LimitTime = 10, ReportTime = 10, WarnLimitDto = warn } } };

        await factory.AddSnmp(Config("testprinter", null), VersionCode.V2);
        await factory.AddSnmp(Config("otherprinter", null), VersionCode.V2);
        Assert.Equal("otherprinter", Assert.Single(limits).Value);

        await factory.AddSnmp(Config("1", new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 1 } } }), VersionCode.V2);
        Assert.Equal("1", Assert.Single(limits).Value);

        // A new value whose warn list cannot be used (a tier of 0) is reported and leaves the limit as it was.
        GlobalData.CurrentDeviceData ??= new DeviceDto();
        var tickets = new List<welreTix.netcore.WebAPI.CreateDeviceTicketDto>();
        factory.NewTicket += (_, ticket) => tickets.Add(ticket);
        await factory.AddSnmp(Config("2", new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = Guid.NewGuid(), Level = 1, Value = 0 } } }), VersionCode.V2);
        Assert.Contains("can't transformed", Assert.Single(tickets).Name);
        Assert.Equal("1", Assert.Single(limits).Value);
    }

    /// <summary>
    /// A v2c device of a get limit that stops answering is reported as "link not answered", and the
    /// limits go on being polled.
    /// </summary>
    [Fact]
    public async Task SnmpCustomLimitFactory_ReportsADeviceThatStopsAnsweringAGetLimit()
    {
        GlobalData.CurrentDeviceData ??= new DeviceDto();
        var factory = new welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpCustomLimitFactory(Guid.NewGuid(), _v1v2Agent.Address.ToString());
        await factory.AddSnmp(new SNMPLimitBase { Type = ArtOfProgrammingType.SNMPV2, Snmps = new List<SnmpDataWithWarnlimit> { new SnmpDataWithWarnlimit { Name = "name", Oid = "1.3.6.1.2.1.1.5.0", Type = SnmpType.Get, Value = "testprinter", LimitTime = 10, ReportTime = 10 } } }, VersionCode.V2);
        var tickets = new List<welreTix.netcore.WebAPI.CreateDeviceTicketDto>();
        factory.NewTicket += (_, ticket) => tickets.Add(ticket);
        // An address of this machine where no agent listens.
        factory.DeviceLink = "127.0.0.9";

        await factory.CreateLimit();

        Assert.Contains("link not answered", Assert.Single(tickets).Name);
        Assert.True(factory.IsAtWork);
    }
}
