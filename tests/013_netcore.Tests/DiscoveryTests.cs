using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Recognizer.ServiceRecognizer;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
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
}
