using Microsoft.Extensions.Logging;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.NetworkModule;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Events;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer
{
    /// <summary>
    /// The gateway's traffic analysis: captured packets (from a network device, or from a capture file)
    /// go to the TCP and UDP session builders and to the analyzer modules (DNS answers, network
    /// connections). Sessions and module findings come out as events.
    /// </summary>
    public class RawPacketSniffer
    {
        private readonly TcpSessionsBuilder _tcpSessions = new TcpSessionsBuilder();
        private readonly UdpStreamBuilder _udpSessions = new UdpStreamBuilder();
        private readonly List<IModule> _modules;
        private readonly object _lock = new object();
        private ICaptureDevice _device;

        public event EventHandler<SessionsEventArgs> NewSession;
        public event EventHandler<SessionClosedEventArgs> SessionCompleted;
        /// <summary>A module's finding: sender is what it found (e.g. the list of new DNS answers), the argument the module's name.</summary>
        public event EventHandler<object> ParsedItemDetected;

        public RawPacketSniffer()
        {
            _modules = new List<IModule> { new DnsModule(true), new NetworkModule(true) };
            foreach (var module in _modules)
            {
                var name = module.Name;
                module.ParsedItemDetected += (item, _) => ParsedItemDetected?.Invoke(item, name);
            }
            _tcpSessions.NewSessionArraived += (_, e) => NewSession?.Invoke(this, e);
            _tcpSessions.SessionCompleted += (_, e) => SessionCompleted?.Invoke(this, e);
            _udpSessions.NewSessionArraived += (_, e) => NewSession?.Invoke(this, e);
        }

        /// <summary>Captures on the named network device (as libpcap names it) until Stop; false when it cannot.</summary>
        public bool Start(string deviceName)
        {
            try
            {
                _device = LibPcapLiveDeviceList.Instance.FirstOrDefault(y => y.Name == deviceName);
                if (_device == null)
                {
                    return false;
                }
                _device.OnPacketArrival += (_, e) => Handle(e.GetPacket());
                _device.Open(DeviceModes.Promiscuous, 500);
                _device.StartCapture();
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("RawPacketSniffer start ex:" + ex.Message);
                return false;
            }
        }

        public void Stop()
        {
            try
            {
                _device?.StopCapture();
                _device?.Close();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("RawPacketSniffer stop ex:" + ex.Message);
            }
            _device = null;
        }

        /// <summary>Analyses every packet of a capture file (pcap); returns how many were read.</summary>
        public int ReadFile(string path)
        {
            int count = 0;
            using var reader = new CaptureFileReaderDevice(path);
            reader.Open();
            while (reader.GetNextPacket(out PacketCapture capture) == GetPacketStatus.PacketRead)
            {
                Handle(capture.GetPacket());
                count++;
            }
            return count;
        }

        private void Handle(RawCapture raw)
        {
            PacketDotNet.Packet packet;
            try
            {
                packet = PacketDotNet.Packet.ParsePacket(raw.LinkLayerType, raw.Data);
            }
            catch (Exception)
            {
                return;
            }
            var ip = packet.Extract<IPPacket>();
            if (ip == null)
            {
                return;
            }
            lock (_lock)
            {
                var tcp = packet.Extract<TcpPacket>();
                if (tcp != null)
                {
                    var item = new VISnuffer.SessionsBuilder.Srv.TcpPacket
                    {
                        SourceIp = ip.SourceAddress.ToString(),
                        DestinationIp = ip.DestinationAddress.ToString(),
                        SourcePort = tcp.SourcePort,
                        DestinationPort = tcp.DestinationPort,
                        Data = tcp.PayloadData,
                        SentTime = raw.Timeval.Date,
                        SentData = tcp.TotalPacketLength
                    };
                    _modules.ForEach(y => y.Analyze(item));
                    _tcpSessions.HandlePacket(tcp);
                    return;
                }
                var udp = packet.Extract<UdpPacket>();
                if (udp != null)
                {
                    var item = new VISnuffer.SessionsBuilder.Srv.UdpPacket
                    {
                        SourceIp = ip.SourceAddress.ToString(),
                        DestinationIp = ip.DestinationAddress.ToString(),
                        SourcePort = udp.SourcePort,
                        DestinationPort = udp.DestinationPort,
                        Data = udp.PayloadData,
                        SentTime = raw.Timeval.Date,
                        SentData = udp.TotalPacketLength
                    };
                    _modules.ForEach(y => y.Analyze(item));
                    _udpSessions.HandlePacket(udp);
                }
            }
        }
    }
}
