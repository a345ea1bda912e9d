namespace welreTix.netcore.Service.Wiki
{
    /// <summary>
    /// The stored log-on of a device under test: user name, password and SNMPv3 privacy phrase
    /// (both encrypted, base64), and the SNMPv3 authentication and privacy provider names.
    /// </summary>
    public class UsernameDeviceDto
    {
        public string Username { get; set; }
        public string UserPassword { get; set; }
        public string Phrase { get; set; }
        public string AuthProvider { get; set; }
        public string PrivacyProvider { get; set; }
    }
}
