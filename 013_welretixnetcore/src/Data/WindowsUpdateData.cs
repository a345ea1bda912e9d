using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// One Windows (or Linux package) update as the device reports it. UpdateKbId holds the
    /// update id, or "KB" plus the first article id when the update has no identity.
    /// </summary>
    public class WindowsUpdateData
    {
        public string UpdateKbId { get; set; }
        public string UpdateTitle { get; set; }
        public string UpdateDescription { get; set; }
        public string UpdateURL { get; set; }
        public bool UpdateDownloaded { get; set; }
        public bool UpdateInstalled { get; set; }
        public bool UpdateUninstallable { get; set; }
        public bool UpdateRestart { get; set; }
        public bool UpdateIsRunning { get; set; }
        public DateTime LastDeploymentChangeTime { get; set; }
        public WUApiLib.DeploymentAction DeploymentAction { get; set; }
    }
}
