using System.Net;
using System.Net.Sockets;
using System.Text;
using welreTix.RemoteHelper.Classes.IotHelper;

namespace welreTix.Tests.Remote;

public class IotCameraTests
{
    [Fact]
    public async Task RtspCamera_FrameOfTwoRtpPackets_ArrivesAsOneImage()
    {
        // A camera on 127.0.0.1 that answers the RTSP handshake and then sends one frame split
        // over two interleaved RTP packets (marker bit on the second).
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Task camera = Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII, false, 1, true);
            string sdp = "v=0\r\nm=video 0 RTP/AVP 26\r\na=control:track1\r\n";
            foreach (string method in new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" })
            {
                string line = await reader.ReadLineAsync();
                Assert.StartsWith(method, line);
                string cseq = "";
                while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                {
                    if (line.StartsWith("CSeq")) cseq = line;
                }
                string answer = "RTSP/1.0 200 OK\r\n" + cseq + "\r\n"
                    + (method == "DESCRIBE" ? $"Content-Length: {sdp.Length}\r\n\r\n{sdp}" : method == "SETUP" ? "Session: 42;timeout=60\r\n\r\n" : "\r\n");
                await stream.WriteAsync(Encoding.ASCII.GetBytes(answer));
            }
            await stream.WriteAsync(Interleaved(false, 1, 2, 3));
            await stream.WriteAsync(Interleaved(true, 4, 5));
            await Task.Delay(2000);
        });

        var rtsp = new RtspClient(15);
        NewImageReceived image = null;
        rtsp.NewImage += (sender, e) => { image = (NewImageReceived)sender; rtsp.Stop(); };

        bool result = await rtsp.Start($"rtsp://127.0.0.1:{port}/stream", "", "", false).WaitAsync(TimeSpan.FromSeconds(20));

        Assert.True(result);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, image.Image);
        listener.Stop();
    }

    [Fact]
    public async Task AxisCamera_AfterInit_TheNextRequestIsStillAnswered()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // An Axis camera on 127.0.0.1 with one image source and two image formats.
        using var camera = new HttpListener();
        camera.Prefixes.Add($"http://127.0.0.1:{port}/");
        camera.Start();
        _ = Task.Run(async () =>
        {
            while (camera.IsListening)
            {
                HttpListenerContext context = await camera.GetContextAsync();
                string query = context.Request.Url.Query;
                string body = query.Contains("camera=1") ? "width=640\nheight=480\n" : query.Contains("Image.Format") ? "root.Properties.Image.Format=jpeg,mjpeg\n" : null;
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) await context.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes(body));
                context.Response.Close();
            }
        });

        var ptz = new AxisPTZ(false);

        Assert.True(await ptz.Init($"127.0.0.1:{port}", "root", "pass").WaitAsync(TimeSpan.FromSeconds(20)));
        Assert.Equal(new[] { "jpeg", "mjpeg" }, await ptz.GetTypes().WaitAsync(TimeSpan.FromSeconds(20)));
    }

    private static byte[] Interleaved(bool marker, params byte[] payload)
    {
        var packet = new byte[4 + 12 + payload.Length];
        packet[0] = 0x24;
        packet[2] = (byte)((12 + payload.Length) >> 8);
        packet[3] = (byte)(12 + payload.Length);
        packet[4] = 0x80;
        packet[5] = (byte)(26 | (marker ? 0x80 : 0));
        payload.CopyTo(packet, 16);
        return packet;
    }
}
