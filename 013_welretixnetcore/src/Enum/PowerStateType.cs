/*
 * Power actions numbered from 0: Hibernate 0, Shutdown 1 and Suspend 2.
 */
namespace welreTix.netcore.Enum
{
    public enum PowerStateType
    {
        Hibernate,

        Shutdown,

        Suspend
    }
}
