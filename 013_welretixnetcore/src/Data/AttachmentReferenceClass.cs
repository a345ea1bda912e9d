/*
 * Lists the record kinds an attachment can reference, Task (0) through Invoice (5).
 */
namespace welreTix.netcore.Data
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
