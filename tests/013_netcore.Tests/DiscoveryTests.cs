using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;

/// <summary>
/// A local SNMP agent (Debian's snmpd, installed by .ci/run) on 127.0.0.1 and a free port, with
/// community "public" and the SNMPv3 user "Admin" (noAuthNoPriv), describing itself as a printer.
/// </summary>
public sealed class SnmpAgentFixture : IDisposable
{
    private readonly Process _agent;
    private readonly string _folder;

    public SnmpAgentFixture()
    {
        _folder = Directory.CreateTempSubdirectory("snmpd").FullName;
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
        string config = Path.Combine(_folder, "agent.conf");
        File.WriteAllLines(config, new[]
        {
            "agentAddress udp:127.0.0.1:" + Port,
            "rocommunity public 127.0.0.1",
            "createUser Admin",
            "rouser Admin noauth",
            "sysDescr /acme/printer/x1",
            "sysName testprinter",
            "sysLocation lab",
            "sysContact ops",
        });
        Directory.CreateDirectory(Path.Combine(_folder, "persist"));
        var start = new ProcessStartInfo("/usr/sbin/snmpd", "-f -Lo -C -c " + config + " -p " + Path.Combine(_folder, "pid"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["SNMP_PERSISTENT_DIR"] = Path.Combine(_folder, "persist");
        start.Environment["MIBDIRS"] = _folder;
        _agent = Process.Start(start);
        _agent.OutputDataReceived += (_, _) => { };
        _agent.ErrorDataReceived += (_, _) => { };
        _agent.BeginOutputReadLine();
        _agent.BeginErrorReadLine();

        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                Messenger.Get(VersionCode.V2, new IPEndPoint(IPAddress.Loopback, Port), new OctetString("public"),
                    new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.1.0")) }, 300);
                break;
            }
            catch (Exception) when (DateTime.UtcNow < until && !_agent.HasExited)
            {
            }
        }
    }

    public int Port { get; }

    public void Dispose()
    {
        if (!_agent.HasExited)
        {
            _agent.Kill();
            _agent.WaitForExit(5000);
        }
        Directory.Delete(_folder, true);
    }
}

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
