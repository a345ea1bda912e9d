/*
 * Internal record of a username with a nullable boolean Role.
 */
using welreTix.netcore.Controller.Recognizer.SNMP;

namespace welreTix.netcore.Data
{
    internal class UpdateUserData
    {
        public string Username { get; set; }
        public bool? Role { get; set; }
    }
}
