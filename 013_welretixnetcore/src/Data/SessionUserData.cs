/*
 * Holds a session's user name, domain and user level as strings.
 */
namespace welreTix.netcore.Data;

public class SessionUserData
{
    public string UserName { get; set; }
    public string DomainName { get; set; }
    public string UserLevel { get; set; }
}
