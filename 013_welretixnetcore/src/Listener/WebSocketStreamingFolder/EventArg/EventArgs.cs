/*
 * Property-bag event arguments for device events, mostly keyed by a Guid DeviceId and carrying
 * payloads such as raw bytes, file details, a key, report lists or a stop reason; none holds logic
 * or checks its values.
 */
using welreTix.netcore.Data;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Listener.WebSocketStreamingFolder.EventArg
{
    public class DataFrameEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        public byte[] Data { get; set; }
    }

    public class FileGetEventArgs : EventArgs
    {
        public string FilePath { get; set; }
        public long Length { get; set; }
        public Guid DeviceId { get; set; }
    }

    public class HeardBeatEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        public byte[] Key { get; set; }
    }


    public class ReportDtoEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        public List<ReportDto> Report { get; set; }
        public List<TicketDto> Tickets { get; set; }
        public List<AdapterDto> Adapters { get; set; }
    }

    /// <summary>
    /// Unlike the other classes here, this one has no DeviceId property.
    /// </summary>
    public class ReverseReport : EventArgs
    {
        public List<AdapterReportDto> Adapters { get; set; }
        public List<WarnLimitsDto> Warnlimits { get; set; }
    }

    public class StopEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        /// <summary>
        /// Disconnected and Error are set independently; nothing ties a non-null Error to either
        /// flag value.
        /// </summary>
        public bool Disconnected { get; set; }
        public string Error { get; set; }
    }
}
