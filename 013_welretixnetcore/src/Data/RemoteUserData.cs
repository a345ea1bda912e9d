/*
 * Holds a remote user name and whether it is an admin account.
 */
namespace welreTix.netcore.Data
{
    public class RemoteUserData
    {
        public string Username { get; set; }
        public bool AdminAccount { get; set; }
    }
}
