/*
 * Tracks a chunked attachment upload by its last part, total parts, chunk size and last upload
 * time.
 */
using System;

namespace welreTix.netcore.Data;

public class PartialUploadInfoModel
{
    public Guid AttachmentId { get; set; }
    public int LastPart { get; set; }
    public int TotalParts { get; set; }
    public long ChunkSize { get; set; }
    public DateTimeOffset LastUploadDate { get; set; }
}
