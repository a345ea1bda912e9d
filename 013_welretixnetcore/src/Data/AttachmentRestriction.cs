/*
 * Attachment restriction levels, from None (0) to Confidential (3).
 */
namespace welreTix.netcore.Data
{
    public enum AttachmentRestriction
    {
        None,
        GroupMembers,
        PrimaryCompany,
        Confidential
    }
}
