using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace welreTix.netcore.Controller.Recognizer.UbiniquityDiscovery
{
    /// <summary>
    /// Finds Ubiquiti devices: the discovery request (01 00 00 00) broadcast to UDP 10001; each answer
    /// is a list of type-length-value fields (MAC+IP, firmware, host name, platform, SSID).
    /// </summary>
    public class DeviceDiscovery : IRecognizer
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public List<UbiquitiDevice> Devices { get; set; } = new List<UbiquitiDevice>();
        public bool IsDone { get; set; }

        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    using var udp = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
                    var request = new byte[] { 0x01, 0x00, 0x00, 0x00 };
                    await udp.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Broadcast, 10001));
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_source.Token);
                    timeout.CancelAfter(3000);
                    while (!timeout.IsCancellationRequested)
                    {
                        var result = await udp.ReceiveAsync(timeout.Token);
                        var device = Parse(result.Buffer);
                        if (device != null && device.Addresses.Count > 0)
                        {
                            Devices.Add(device);
                        }
                    }
                }
                catch (Exception)
                {
                }
                IsDone = true;
            });
        }

        public void Stop()
        {
            _source.Cancel();
        }

        /// <summary>Reads an answer (version 1, command 0); null for the request itself or anything else.</summary>
        internal static UbiquitiDevice Parse(byte[] buffer)
        {
            if (buffer.Length < 4 || buffer[0] != 0x01 || buffer[1] != 0x00)
            {
                return null;
            }
            int length = buffer[2] << 8 | buffer[3];
            var device = new UbiquitiDevice();
            int offset = 4;
            while (offset + 3 <= Math.Min(buffer.Length, length + 4))
            {
                byte type = buffer[offset];
                int size = buffer[offset + 1] << 8 | buffer[offset + 2];
                offset += 3;
                if (offset + size > buffer.Length)
                {
                    break;
                }
                var value = buffer.Skip(offset).Take(size).ToArray();
                offset += size;
                switch (type)
                {
                    case 0x02 when size == 10:
                        device.Addresses.Add(new UbiquitiAddress { MacAddress = new PhysicalAddress(value.Take(6).ToArray()), IpAddress = new IPAddress(value.Skip(6).ToArray()) });
                        break;
                    case 0x03: device.Firmware = Encoding.ASCII.GetString(value); break;
                    case 0x0B: device.Hostname = Encoding.ASCII.GetString(value); break;
                    case 0x0C: device.Platform = Encoding.ASCII.GetString(value); break;
                    case 0x0D: device.SSID = Encoding.ASCII.GetString(value); break;
                }
            }
            return device;
        }
    }

    public class UbiquitiDevice
    {
        public string Hostname { get; set; }
        public string Firmware { get; set; }
        public string Platform { get; set; }
        public string SSID { get; set; }
        public List<UbiquitiAddress> Addresses { get; set; } = new List<UbiquitiAddress>();
    }

    public class UbiquitiAddress
    {
        public IPAddress IpAddress { get; set; }
        public PhysicalAddress MacAddress { get; set; }
    }
}
