/*
 * Declares a report model class that carries no members.
 */
namespace welreTix.netcore.Data.RemoteObjects
{
    public class BasicReportModel
    {
    }
}
