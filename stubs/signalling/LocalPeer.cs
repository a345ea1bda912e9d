// Stand-in for the signalling server of a local remote session, the other side of 014's LocalSignal
// (a server the product does not hold): it asks the helper its question, lets it into the room and
// then carries the session's frames.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using welreTix.Support;

namespace welreTix.signalling;

/// <summary>
/// The other end of a local remote session: a WebSocket server on 127.0.0.1 that asks the
/// helper's question (from the device's ids, the SoftwareServiceClient file next to this program)
/// and lets it into the room. Framing is written out here because the helper
/// sends binary room ids in text frames, which .NET's WebSocket rejects as invalid UTF-8.
/// </summary>
public sealed class LocalPeer : IDisposable
{
    private readonly TcpListener _listener;
    private TcpClient _client;
    private NetworkStream _stream;
    public int Port { get; }

    public LocalPeer(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Accepts the helper, asks its question and returns the helper's answer (the room bytes)
    /// after letting it in with "connected".
    /// </summary>
    public async Task<byte[]> AcceptAsync()
    {
        _client = await _listener.AcceptTcpClientAsync();
        _stream = _client.GetStream();
        string request = "";
        var one = new byte[1];
        while (!request.EndsWith("\r\n\r\n"))
        {
            await _stream.ReadExactlyAsync(one);
            request += (char)one[0];
        }
        string key = request.Split("\r\n").First(y => y.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Split(':')[1].Trim();
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        await _stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));

        var resseller = new GetMandantResseller();
        if (!resseller.GetValue())
        {
            throw new InvalidOperationException("no device ids (SoftwareServiceClient) next to the stand-in");
        }
        string question = "GET / m4aremote HTTP / 1.1\r\nConnection: Upgrade\r\nTimeStamp: now\r\n"
            + "Sec-WebSocket-Key: " + resseller.CreateToken() + "\r\nSec-WebSocket-Key1: False\r\n"
            + "Origin: ws://127.0.0.1/\r\nSec-WebSocket-Protocol: remote\r\nSec-WebSocket-Location: 127.0.0.1\r\n";
        await SendAsync(Encoding.UTF8.GetBytes(question));
        if (Encoding.UTF8.GetString(await ReceiveAsync()) != "remote")
        {
            throw new InvalidOperationException("the helper did not answer the question");
        }
        byte[] room = await ReceiveAsync();
        await SendAsync(Encoding.UTF8.GetBytes("connected"));
        return room;
    }

    /// <summary>
    /// One unmasked text frame (opcode 1); opcode 8 closes.
    /// </summary>
    public async Task SendAsync(byte[] data, byte opcode = 1)
    {
        var frame = new List<byte> { (byte)(0x80 | opcode) };
        if (data.Length < 126)
        {
            frame.Add((byte)data.Length);
        }
        else
        {
            frame.AddRange(new byte[] { 126, (byte)(data.Length >> 8), (byte)data.Length });
        }
        frame.AddRange(data);
        await _stream.WriteAsync(frame.ToArray());
    }

    /// <summary>
    /// The payload of the next (masked) frame from the helper.
    /// </summary>
    public async Task<byte[]> ReceiveAsync()
    {
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var head = new byte[2];
        await _stream.ReadExactlyAsync(head, cancel.Token);
        long length = head[1] & 0x7F;
        if (length == 126)
        {
            var ext = new byte[2];
            await _stream.ReadExactlyAsync(ext, cancel.Token);
            length = (ext[0] << 8) | ext[1];
        }
        var mask = new byte[4];
        await _stream.ReadExactlyAsync(mask, cancel.Token);
        var payload = new byte[length];
        await _stream.ReadExactlyAsync(payload, cancel.Token);
        for (int i = 0; i < payload.Length; i++)
        {
            payload[i] ^= mask[i % 4];
        }
        return payload;
    }

    public void Dispose()
    {
        _client?.Dispose();
        _listener.Stop();
    }
}
