namespace Lww.Configuration
{
    /// <summary>
    /// What the gateway asks the LWW worker to serve; an empty BindIp or Folder is filled in by
    /// the worker (first LAN/WAN adapter that is up, the shared-files folder).
    /// </summary>
    public sealed class LwwConfiguration
    {
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string BinaryFileName { get; set; }
        public string BindIp { get; set; }
        public string Folder { get; set; }
    }
}
