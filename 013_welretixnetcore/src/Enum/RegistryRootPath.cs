/*
 * The five registry root hives, numbered 0 for HKEY_CLASSES_ROOT up to 4 for HKEY_CURRENT_CONFIG.
 */
namespace welreTix.netcore.Enum
{
    public enum RegistryRootPath
    {
        HKEY_CLASSES_ROOT,

        HKEY_CURRENT_USER,

        HKEY_LOCAL_MACHINE,

        HKEY_USERS,

        HKEY_CURRENT_CONFIG
    }
}
