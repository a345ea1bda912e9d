namespace Lww.Configuration
{
    /// <summary>
    /// How the LWW worker watches and restarts its process: at most MaximumRestarts restarts
    /// within RestartWindow, then a RestartCooldown pause.
    /// </summary>
    public sealed class LwwWorkerOptions
    {
        public bool StopAllExistingProcessesOnStartup { get; set; } = true;
        public TimeSpan ProcessMonitorInterval { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan FirewallVerificationInterval { get; set; } = TimeSpan.FromMinutes(15);
        public int MaximumRestarts { get; set; } = 3;
        public TimeSpan RestartWindow { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan RestartCooldown { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan RestartDelay { get; set; } = TimeSpan.FromSeconds(5);
        public string Folder { get; set; }
        public int Port { get; set; } = 3001;
        public string Username { get; set; }
        public string Password { get; set; }
        public string BindIp { get; set; }
    }
}
