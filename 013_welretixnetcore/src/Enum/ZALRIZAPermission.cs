/*
 * Permission levels numbered in declared order, from NONE 0 to FULL_ACCESS 7.
 */
namespace welreTix.netcore.Enum
{
    public enum ZALRIZAPermission
    {
        NONE,

        READ,

        READ_EDIT,

        READ_NEW_EDIT,

        READ_WRITE,

        READ_WRITE_CHANGE,

        READ_WRITE_DELETE,

        FULL_ACCESS
    }
}
