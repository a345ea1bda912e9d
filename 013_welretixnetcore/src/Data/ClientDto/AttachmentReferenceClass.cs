/*
 * Matches Data.AttachmentReferenceClass member for member and in order, so numeric values line up.
 */
namespace welreTix.netcore.Data.ClientDto
{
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
