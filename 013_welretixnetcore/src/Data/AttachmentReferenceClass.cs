namespace welreTix.netcore.Data
{
    /// <summary>
    /// What an attachment belongs to (same members and order as the ClientDto version).
    /// </summary>
    public enum AttachmentReferenceClass
    {
        Task,
        Project,
        Company,
        Device,
        Location,
        Invoice
    }
}
