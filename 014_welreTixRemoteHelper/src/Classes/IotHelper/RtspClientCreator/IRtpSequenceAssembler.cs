namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

#region Delegates

/// <summary>
/// The value is passed by reference, so a value type reaches the handler without being copied.
/// </summary>
internal delegate void RefAction<T>(ref T value);

#endregion

/// <summary>
/// Interface for RTP packet sequence assemblers.
/// </summary>
internal interface IRtpSequenceAssembler
{
    /// <summary>
    /// The callback invoked when packet fully passed assembling.
    /// </summary>
    RefAction<RtpPacket> PacketPassed { get; set; }

    /// <summary>
    /// Process RTP packet.
    /// </summary>
    /// <param name="rtpPacket">RTP packet to process.</param>
    void ProcessPacket(ref RtpPacket rtpPacket);
}
