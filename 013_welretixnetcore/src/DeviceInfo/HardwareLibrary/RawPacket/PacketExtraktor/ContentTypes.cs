namespace welreTix.netcore.DeviceInfo.HardwareLibrary.RawPacket.PacketExtraktor
{
    /// <summary>
    /// Zugriff auf die mögliche einteilung der TLS Packets
    /// https://www.snia.org/sites/default/files/SDC15_presentations/security/WENingChi_Transport_Layer_Security_Protocol_Implementation_Analysis_RevA.pdf
    /// </summary>
    enum ContentTypes : byte
    {
        /// <summary>
        /// TLS record header content type bytes; the values 20 to 23 must match the protocol
        /// exactly.
        /// </summary>
        ChangeCipherSpec = 0x14,
        Alert = 0x15,
        Handshake = 0x16,
        Application = 0x17
    }
}
