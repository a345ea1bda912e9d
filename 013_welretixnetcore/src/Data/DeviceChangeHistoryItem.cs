/*
 * One change entry for a device. Each new instance gets a fresh ItemId and the local time of
 * construction, both kinds start as Unknown, and VersionInfo holds a fixed string until
 * overwritten.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeviceChangeHistoryItem
    {
        public Guid ItemId { get; set; } = Guid.NewGuid();
        public Guid DeviceId { get; set; } = Guid.Empty;
        public HistoryItemType HistoryItemType { get; set; } = HistoryItemType.Unknown;
        public HistoryItemChangeType HistoryItemChangeType { get; set; } = HistoryItemChangeType.Unknown;
        public DateTimeOffset InsertDate { get; set; } = DateTimeOffset.Now;
        public string? Annotation { get; set; } = null;
        public string VersionInfo { get; set; } = "v3.0.12.0";
    }
}
