/*
 * Holds account, sub-account and server URL strings, each of which may be null.
 */
namespace welreTix.netcore.Data
{
    public class NewRemoteAccount
    {
        public string? SubAccountId { get; set; }
        public string? AccountId { get; set; }
        public string? ServerUrl { get; set; }
    }
}
