namespace Lww.Models
{
    /// <summary>
    /// One run of the LWW file server: which binary (BinaryDirectory/BinaryFileName) serves which
    /// folder on which address and port, with which account.
    /// </summary>
    public sealed class LwwRunRequest
    {
        public string BinaryDirectory { get; set; }
        public string BinaryFileName { get; set; }
        public string Folder { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string BindIp { get; set; }
    }
}
