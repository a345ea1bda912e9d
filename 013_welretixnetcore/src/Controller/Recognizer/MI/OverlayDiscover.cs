using System.Net;
using System.Net.Sockets;

namespace welreTix.netcore.Controller.Recognizer.MI
{
    /// <summary>
    /// Finds Xiaomi (miIO) devices: the miIO hello packet broadcast to UDP 54321; every device answers
    /// with a 32-byte header carrying its device id.
    /// </summary>
    public class OverlayDiscover : IRecognizer
    {
        private static readonly byte[] _hello = new byte[] { 0x21, 0x31, 0x00, 0x20 }.Concat(Enumerable.Repeat((byte)0xFF, 28)).ToArray();
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public List<MiDevice> Devices { get; set; } = new List<MiDevice>();
        public bool IsDone { get; set; }

        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    using var udp = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
                    await udp.SendAsync(_hello, _hello.Length, new IPEndPoint(IPAddress.Broadcast, 54321));
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_source.Token);
                    timeout.CancelAfter(3000);
                    while (!timeout.IsCancellationRequested)
                    {
                        var result = await udp.ReceiveAsync(timeout.Token);
                        var buffer = result.Buffer;
                        if (buffer.Length >= 32 && buffer[0] == 0x21 && buffer[1] == 0x31)
                        {
                            string serial = BitConverter.ToUInt32(buffer.Skip(8).Take(4).Reverse().ToArray(), 0).ToString();
                            string ip = result.RemoteEndPoint.Address.ToString();
                            if (!Devices.Any(y => y.IpAddress == ip))
                            {
                                Devices.Add(new MiDevice { IpAddress = ip, Serial = serial, Name = "miio " + serial, Type = MiDeviceType.MiIO });
                            }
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
    }

    public enum MiDeviceType
    {
        MiIO
    }

    public class MiDevice
    {
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public MiDeviceType Type { get; set; }
        public string Serial { get; set; }
    }
}
