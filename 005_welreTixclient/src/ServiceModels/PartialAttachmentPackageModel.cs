/*
 * One numbered chunk of an attachment's bytes, identified by AttachmentId and Part.
 */
using System;

namespace welreTix.client.ServiceModels
{
  public class PartialAttachmentPackageModel
  {
    public Guid AttachmentId { get; set; }

    public int Part { get; set; }

    public byte[] PackageData { get; set; }
  }
}
