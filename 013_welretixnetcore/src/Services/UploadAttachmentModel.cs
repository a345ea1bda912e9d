/*
 * Carries a new attachment together with its package size.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Services
{
    public class UploadAttachmentModel
    {
        public AttachmentDto NewAttachment { get; set; }
        public long PackageSize { get; set; }
    }
}
