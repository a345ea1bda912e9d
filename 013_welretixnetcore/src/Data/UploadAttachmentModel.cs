/*
 * Wraps a new attachment record together with a package size held in a long.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Data
{
    public class UploadAttachmentModel
    {
        public AttachmentDto NewAttachment { get; set; }
        public long PackageSize { get; set; }
    }
}
