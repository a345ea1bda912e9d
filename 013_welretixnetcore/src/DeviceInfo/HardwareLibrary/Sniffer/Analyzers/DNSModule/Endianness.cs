using System.Net.Sockets;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule
{
    // -- WHAT WILL OUR PACKET ENDIANESS BE? --
    public enum Endianness
    {
        /// <summary>
        /// Byte order used when reading fields from a packet.
        /// </summary>
        Big,
        Little
    }
}
