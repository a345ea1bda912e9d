namespace welreTix.netcore.Data
{
    /// <summary>
    /// An attachment uploaded to a ticket.
    /// </summary>
    public class AttachmentDto
    {
        public string AttachmentName { get; set; }
        public string AttachmentDescription { get; set; }
        public Guid ReferenceId { get; set; }
        public AttachmentReferenceClass ReferenceClass { get; set; }
        public long FileSize { get; set; }
        public string FileType { get; set; }
        public string Checksum { get; set; }
        public Guid UploadedBy { get; set; }
        public AttachmentRestriction ViewRestriction { get; set; }
    }
}
