/*
 * Process categories: System 0, Application 1 and Service 2.
 */
namespace welreTix.netcore.Enum
{
    public enum ProcessType
    {
        System,
        Application,
        Service
    }
}
