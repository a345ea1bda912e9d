/*
 * Registry value kinds numbered from 0 in declared order, so BINARY is 0, DWORD is 1 and SZ is 10.
 */
namespace welreTix.netcore.Enum
{
    public enum RegistryValueType
    {
        BINARY,

        DWORD,

        EXPAND_SZ,

        LINK,

        MULTI_SZ,

        NONE,

        QWORD,

        REG_RESOURCE_LIST,

        REG_FULL_RESOURCE_DESCRIPTOR,

        REG_RESOURCE_REQUIREMENTS_LIST,

        SZ
    }
}
