using System;

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// The NTP value is the middle 32 bits of the 64-bit NTP timestamp: 16 integer bits, then 16
/// fraction bits.
/// </summary>
internal interface IRtcpSenderStatisticsProvider
{
    /// <summary>
    /// Date time of last Sender Report from RTCP. 
    /// </summary>
    DateTime LastTimeReportReceived { get; }

    /// <summary>
    /// 32 bits of NTP timestamp from last Sender Report packet:
    ///  * Lower 16 bits of an integer part in same byte order as byte order on the host.
    ///  * First 16 bits of a fractional part.
    /// </summary>
    long LastNtpTimeReportReceived { get; }
}
