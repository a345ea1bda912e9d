/*
 * Describes a Windows session by its integer id, its name and a user name.
 */
namespace welreTix.netcore.Data.RemoteObjects
{
    public class WindowsSession
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }
    }
}
