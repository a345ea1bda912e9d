// Test helper: a local SNMP agent for the SNMP discovery and limit tests.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;

/// <summary>
/// A local SNMP agent (Debian's snmpd, installed by .ci/run) on 127.0.0.1 and a free port, with
/// community "public" (or the one given) and the SNMPv3 user "Admin" (noAuthNoPriv), describing itself as a printer,
/// with the notification targets "walk" and "walk2" (timeout 2500, retry count 7).
/// </summary>
public class SnmpAgentFixture : IDisposable
{
    private readonly Process _agent;
    private readonly string _folder;

    public SnmpAgentFixture() : this(IPAddress.Loopback, 0)
    {
    }

    /// <summary>The agent on the given address and port (a free one for 0), with the given community, and the SNMPv3 user unless v3 is false.</summary>
    protected SnmpAgentFixture(IPAddress address, int port, string community = "public", bool v3 = true)
    {
        _folder = Directory.CreateTempSubdirectory("snmpd").FullName;
        Address = address;
        using (var probe = new UdpClient(new IPEndPoint(address, 0)))
        {
            Port = port != 0 ? port : ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
        string config = Path.Combine(_folder, "agent.conf");
        File.WriteAllLines(config, new[]
        {
            "agentAddress udp:" + address + ":" + Port,
            "rocommunity " + community + " 127.0.0.1",
            v3 ? "createUser Admin" : "",
            v3 ? "rouser Admin noauth" : "",
            "sysDescr /acme/printer/x1",
            "sysName testprinter",
            "sysLocation lab",
            "sysContact ops",
            "trapsess -name walk -v 2c -c public 127.0.0.1:162",
            "trapsess -name walk2 -t 2.5 -r 7 -v 2c -c public 127.0.0.1:162",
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
                Messenger.Get(VersionCode.V2, new IPEndPoint(address, Port), new OctetString(community),
                    new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.1.0")) }, 300);
                break;
            }
            catch (Exception) when (DateTime.UtcNow < until && !_agent.HasExited)
            {
            }
        }
    }

    public IPAddress Address { get; }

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

/// <summary>
/// The same agent on the SNMP port 161, where the agent's SNMP discovery and limits ask, of
/// 127.0.0.2 (this machine too), beside a system snmpd on 127.0.0.1:161.
/// </summary>
public sealed class SnmpPortAgentFixture : SnmpAgentFixture
{
    public SnmpPortAgentFixture() : base(IPAddress.Parse("127.0.0.2"), 161)
    {
    }
}

/// <summary>
/// The agent on port 161 of 127.0.0.3 with community "private" only: to the discovery, which asks
/// with "public", a device that answers SNMPv3 only.
/// </summary>
public sealed class SnmpV3AgentFixture : SnmpAgentFixture
{
    public SnmpV3AgentFixture() : base(IPAddress.Parse("127.0.0.3"), 161, "private")
    {
    }
}

/// <summary>
/// The agent on port 161 of 127.0.0.4 without the SNMPv3 user: a device that answers v1 and v2c only.
/// </summary>
public sealed class SnmpV1V2AgentFixture : SnmpAgentFixture
{
    public SnmpV1V2AgentFixture() : base(IPAddress.Parse("127.0.0.4"), 161, v3: false)
    {
    }
}
