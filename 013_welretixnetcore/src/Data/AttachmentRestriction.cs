namespace welreTix.netcore.Data
{
    /// <summary>
    /// Who may see an attachment (same members and order as the ClientDto version).
    /// </summary>
    public enum AttachmentRestriction
    {
        None,
        GroupMembers,
        PrimaryCompany,
        Confidential
    }
}
