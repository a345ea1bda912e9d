/*
 * Progress record for a chunked attachment upload: the last part, the total number of parts, a
 * long chunk size and the time of the last upload.
 */
using System;

namespace welreTix.client.ServiceModels
{
  public class PartialUploadInfoModel
  {
    public Guid AttachmentId { get; set; }

    public int LastPart { get; set; }

    public int TotalParts { get; set; }

    public long ChunkSize { get; set; }

    public DateTimeOffset LastUploadDate { get; set; }
  }
}
