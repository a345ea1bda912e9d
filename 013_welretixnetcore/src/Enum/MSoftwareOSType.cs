/*
 * Operating system kinds numbered from 0, Windows 0 through Ubuntu 3.
 */
namespace welreTix.netcore.Enum
{
    public enum MSoftwareOSType
    {
        Windows,

        MacOS,

        CentOS,

        Ubuntu
    }


}
