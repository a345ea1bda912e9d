using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A local user name of this device and whether it is logged on.
    /// </summary>
    public class UserNameDto
    {
        public Guid Id { get; set; }
        public Guid DeviceGuid { get; set; }
        public string Username { get; set; }
        public UserEnum LoggingState { get; set; }
    }
}
