using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

public class DiscoveryTests : IClassFixture<SnmpAgentFixture>
{
    private readonly SnmpAgentFixture _agent;

    public DiscoveryTests(SnmpAgentFixture agent)
    {
        _agent = agent;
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
}
