using System.IO;

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// Describes serializable RTP/RTCP packet.
/// </summary>
internal interface ISerializablePacket
{
    /// <summary>
    /// Serializes packet to stream.
    /// </summary>
    /// <param name="stream">Stream to serialize packet to.</param>
    void Serialize(Stream stream);
}
