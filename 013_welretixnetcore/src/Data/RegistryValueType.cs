/*
 * Registry value data types, SZ (0) through EXPAND_SZ (5).
 */
namespace welreTix.netcore.Data
{
    public enum RegistryValueType
    {
        SZ,
        BINARY,
        DWORD,
        QWORD,
        MULTI_SZ,
        EXPAND_SZ
    }
}
