/*
 * Report kinds: Name (0) or UsageElementJson (1).
 */
namespace welreTix.netcore.Data.ClientDto
{
    public enum ReportType
    {
        Name,
        UsageElementJson
    }
}
