/*
 * A user name and password, plus a flag saying whether the user should be added.
 */
using welreTix.netcore.Data;


namespace welreTix.netcore.Data
{
    public class DeviceUser
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool AddUser { get; set; }
    }
}
