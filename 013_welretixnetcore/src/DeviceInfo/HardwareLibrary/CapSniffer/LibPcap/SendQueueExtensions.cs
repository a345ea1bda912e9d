/*
 * Extension overloads let a libpcap SendQueue take a byte array, a parsed Packet or a RawCapture
 * by building the PcapHeader its Add needs. Each one sets both lengths to the byte count, and they
 * differ only in the timestamp.
 */
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.LibPcap
{
	public static class SendQueueExtensions
	{
        public static bool Add(this SendQueue queue, byte[] packet)
        {
            // The timestamp is zero; both lengths
            // equal the array length so the whole packet is sent.
            PcapHeader pcapHeader = new PcapHeader(0, 0, (uint)packet.Length, (uint)packet.Length);
            return queue.Add(pcapHeader, packet);
        }

		public static bool Add(this SendQueue queue, Packet packet)
		{
			// Goes through the byte-array overload, so the packet's serialized bytes are queued
			// with a zero timestamp.
			return queue.Add(packet.Bytes);
		}

	    public static bool Add(this SendQueue queue, RawCapture packet)
	    {
	        var bytes = packet.Data;
	        var tv = packet.Timeval;
            // Copies the capture's own seconds and microseconds into the header instead of zero.
            PcapHeader pcapHeader = new PcapHeader( (uint)tv.Seconds, (uint)tv.MicroSeconds,(uint)bytes.Length, (uint)bytes.Length);
            return queue.Add(pcapHeader, bytes);
	    }

        public static bool Add(this SendQueue queue, byte[] packet, int seconds, int microseconds)
        {
            // Negative ints wrap when cast to uint, so -1 becomes 4294967295.
            PcapHeader pcapHeader = new PcapHeader((uint)seconds, (uint)microseconds, (uint)packet.Length, (uint)packet.Length);
            return queue.Add(pcapHeader, packet);
        }
    }
}
