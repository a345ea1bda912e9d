using PacketDotNet;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;

/// <summary>
/// Reassembles one TCP session's byte streams: each direction's payload is put in sequence order,
/// segments that arrive early wait until the gap before them is filled, and retransmitted bytes are
/// written once. The segments themselves are kept in packets.
/// </summary>
internal class TcpRecon
{
    internal readonly List<TcpPacket> packets = new List<TcpPacket>();
    private readonly Dictionary<string, Direction> _directions = new Dictionary<string, Direction>();

    private class Direction
    {
        public uint? NextSequence;
        public readonly MemoryStream Stream = new MemoryStream();
        public readonly SortedDictionary<uint, byte[]> Waiting = new SortedDictionary<uint, byte[]>();
    }

    /// <summary>The reassembled bytes each sender (address:port) sent.</summary>
    internal IReadOnlyDictionary<string, byte[]> Streams => _directions.ToDictionary(y => y.Key, y => y.Value.Stream.ToArray());

    internal void ReassemblePacket(TcpPacket tcpPacket)
    {
        packets.Add(tcpPacket);
        var ip = (IPPacket)tcpPacket.ParentPacket;
        string key = ip.SourceAddress + ":" + tcpPacket.SourcePort;
        if (!_directions.TryGetValue(key, out var direction))
        {
            direction = new Direction();
            _directions.Add(key, direction);
        }
        uint sequence = tcpPacket.SequenceNumber;
        if (direction.NextSequence == null)
        {
            direction.NextSequence = sequence + (tcpPacket.Synchronize ? 1u : 0u);
        }
        var payload = tcpPacket.PayloadData ?? Array.Empty<byte>();
        if (payload.Length > 0)
        {
            uint start = tcpPacket.Synchronize ? sequence + 1 : sequence;
            direction.Waiting[start] = payload;
        }
        while (direction.Waiting.Count > 0)
        {
            var first = direction.Waiting.First();
            uint expected = direction.NextSequence.Value;
            int offset = unchecked((int)(expected - first.Key));
            if (offset < 0)
            {
                break;
            }
            direction.Waiting.Remove(first.Key);
            if (offset < first.Value.Length)
            {
                direction.Stream.Write(first.Value, offset, first.Value.Length - offset);
                direction.NextSequence = unchecked(first.Key + (uint)first.Value.Length);
            }
        }
    }
}

/// <summary>Collects one UDP session's datagrams and their payload in arrival order.</summary>
internal class UdpRecon
{
    internal readonly List<UdpPacket> packets = new List<UdpPacket>();
    private Udpfragment _first;
    private Udpfragment _last;

    internal ulong Length { get; private set; }

    internal void ReassemblePacket(UdpPacket udpPacket)
    {
        packets.Add(udpPacket);
        var payload = udpPacket.PayloadData ?? Array.Empty<byte>();
        var fragment = new Udpfragment { data = payload, data_len = (ulong)payload.Length, len = (ulong)udpPacket.TotalPacketLength };
        if (_first == null)
        {
            _first = fragment;
        }
        else
        {
            _last.next = fragment;
        }
        _last = fragment;
        Length += fragment.data_len;
    }

    /// <summary>The payloads joined.</summary>
    internal byte[] ToArray()
    {
        var bytes = new List<byte>();
        for (var fragment = _first; fragment != null; fragment = fragment.next)
        {
            bytes.AddRange(fragment.data);
        }
        return bytes.ToArray();
    }
}
