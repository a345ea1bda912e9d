// Stand-in for the signalling server of a local remote session, the other side of 014's LocalSignal
// (a server the product does not hold): listens on ws://127.0.0.1:<--port>/, lets each helper that
// answers its question into the room and prints the session until the helper leaves.
using welreTix.signalling;

int port = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[i + 1]);
    }
    else if (args[i] == "--ids")
    {
        // The device's ids (its SoftwareServiceClient file), which the question is made from.
        File.Copy(args[i + 1], Path.Combine(AppContext.BaseDirectory, "SoftwareServiceClient"), true);
    }
}

using var peer = new LocalPeer(port);
Console.WriteLine($"signalling stand-in on ws://127.0.0.1:{peer.Port}/");
while (true)
{
    try
    {
        byte[] room = await peer.AcceptAsync();
        Console.WriteLine($"session set up: device {new Guid(room.AsSpan(0, 16))} ticket {new Guid(room.AsSpan(16, 16))} session {BitConverter.ToInt32(room, 32)}");
        while (true)
        {
            try
            {
                Console.WriteLine($"received {(await peer.ReceiveAsync()).Length} bytes");
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("session ended: " + ex.Message);
    }
}
