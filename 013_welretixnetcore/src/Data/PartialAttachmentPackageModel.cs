/*
 * One numbered chunk of raw bytes belonging to an attachment.
 */
using System;

namespace welreTix.netcore.Data;

public class PartialAttachmentPackageModel
{
    public Guid AttachmentId { get; set; }
    public int Part { get; set; }
    public byte[] PackageData { get; set; }
}
