using System.Net;
using System.Net.NetworkInformation;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Events;

public class SnifferTests
{
    private static readonly IPAddress Client = IPAddress.Parse("10.0.0.2");
    private static readonly IPAddress Server = IPAddress.Parse("10.0.0.1");

    private static EthernetPacket Frame(bool fromClient, TransportPacket transport)
    {
        var ip = new IPv4Packet(fromClient ? Client : Server, fromClient ? Server : Client) { PayloadPacket = transport, TimeToLive = 64 };
        var frame = new EthernetPacket(PhysicalAddress.Parse(fromClient ? "02-00-00-00-00-02" : "02-00-00-00-00-01"),
            PhysicalAddress.Parse(fromClient ? "02-00-00-00-00-01" : "02-00-00-00-00-02"), EthernetType.IPv4) { PayloadPacket = ip };
        ip.UpdateCalculatedValues();
        return frame;
    }

    private static EthernetPacket Tcp(bool fromClient, uint sequence, bool syn, bool fin, string payload)
    {
        var tcp = new TcpPacket(fromClient ? (ushort)50000 : (ushort)80, fromClient ? (ushort)80 : (ushort)50000)
        {
            SequenceNumber = sequence, Synchronize = syn, Acknowledgment = !(syn && fromClient), Finished = fin, WindowSize = 1024,
            PayloadData = System.Text.Encoding.ASCII.GetBytes(payload)
        };
        return Frame(fromClient, tcp);
    }

    [Fact]
    public void RawPacketSniffer_BuildsTheSessionsOfACaptureFile()
    {
        // A DNS answer for example.com (A 93.184.216.34), then an HTTP exchange closed by the client's FIN.
        byte[] dns = Convert.FromHexString("123481800001000100000000076578616d706c6503636f6d0000010001c00c000100010000003c00045db8d822");
        string path = Path.Combine(Path.GetTempPath(), "sniffer-" + Guid.NewGuid() + ".pcap");
        using (var writer = new CaptureFileWriterDevice(path))
        {
            writer.Open(new DeviceConfiguration { LinkLayerType = LinkLayers.Ethernet });
            foreach (var frame in new[]
            {
                Frame(false, new UdpPacket(53, 5353) { PayloadData = dns }),
                Tcp(true, 100, true, false, ""),
                Tcp(false, 500, true, false, ""),
                Tcp(true, 101, false, false, "GET / HTTP/1.0\r\n\r\n"),
                Tcp(false, 501, false, false, "HTTP/1.0 200 OK\r\n\r\nhello"),
                Tcp(true, 119, false, true, ""),
            })
            {
                writer.Write(new RawCapture(LinkLayers.Ethernet, new PosixTimeval(DateTime.UtcNow), frame.Bytes));
            }
        }

        var sniffer = new RawPacketSniffer();
        var started = new List<SessionsEventArgs>();
        var completed = new List<SessionClosedEventArgs>();
        var findings = new List<string>();
        sniffer.NewSession += (_, e) => started.Add(e);
        sniffer.SessionCompleted += (_, e) => completed.Add(e);
        sniffer.ParsedItemDetected += (item, _) => { if (item is List<string> answers) findings.AddRange(answers); };
        try
        {
            Assert.Equal(6, sniffer.ReadFile(path));
        }
        finally
        {
            File.Delete(path);
        }

        Assert.Equal(2, started.Count);
        Assert.Contains(started, y => y.SourceIp == "10.0.0.1" && y.SourcePort == 53 && y.DestinationPort == 5353);
        Assert.Contains(started, y => y.SourceIp == "10.0.0.2" && y.SourcePort == 50000 && y.DestinationIp == "10.0.0.1" && y.DestinationPort == 80);
        var session = Assert.Single(completed);
        Assert.True(session.IsTcp);
        Assert.Equal(80, session.DestinationPort);
        Assert.Equal(5, session.Packets.Count);
        Assert.Equal(20 + 38 + 20, session.Packets.Sum(y => y.DataUpLength));
        Assert.Equal(20 + 44, session.Packets.Sum(y => y.DataDownLength));
        Assert.Equal(new[] { "ipAddress:93.184.216.34" }, findings);
    }

    [Fact]
    public void RawPacketSniffer_CompletesASessionTheServerClosesWithData()
    {
        var close = Tcp(false, 501, false, true, "bye");
        close.Extract<TcpPacket>().Push = true;
        string path = Path.Combine(Path.GetTempPath(), "sniffer-" + Guid.NewGuid() + ".pcap");
        using (var writer = new CaptureFileWriterDevice(path))
        {
            writer.Open(new DeviceConfiguration { LinkLayerType = LinkLayers.Ethernet });
            foreach (var frame in new[] { Tcp(true, 100, true, false, ""), Tcp(false, 500, true, false, ""), close })
                writer.Write(new RawCapture(LinkLayers.Ethernet, new PosixTimeval(DateTime.UtcNow), frame.Bytes));
        }

        var sniffer = new RawPacketSniffer();
        var completed = new List<SessionClosedEventArgs>();
        sniffer.SessionCompleted += (_, e) => completed.Add(e);
        try
        {
            Assert.Equal(3, sniffer.ReadFile(path));
        }
        finally
        {
            File.Delete(path);
        }

        var session = Assert.Single(completed);
        Assert.Equal(20, session.Packets.Sum(y => y.DataUpLength));
        Assert.Equal(20 + 23, session.Packets.Sum(y => y.DataDownLength));
    }
}
