/*
 * Registry root choices: LOCAL_MACHINE (0), DEFAULT_USER (1) or USERDEFINDED_USER (2).
 */
using welreTix.netcore.Data.ObjectConverter;

namespace welreTix.netcore.Data
{
    public enum RegistryRootPath
    {
        LOCAL_MACHINE,

        DEFAULT_USER,

        USERDEFINDED_USER
    }
}
