/*
 * Device method states numbered Success 0, Failed 1 and NotExcecuted 2.
 */
namespace welreTix.netcore.Enum
{
    public enum ZALRIZADeviceMethodStateType
    {
        Success,

        Failed,

        NotExcecuted
    }
}
