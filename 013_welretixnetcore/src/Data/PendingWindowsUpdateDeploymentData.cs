/*
 * Tracks one Windows update deployment. Its id, requested updates, target version, feature-upgrade
 * flag and delay are init-only and fixed once the object is built. State, attempt and reboot
 * counts, last boot time and error text stay settable.
 */
using welreTix.netcore.Data;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public sealed class PendingWindowsUpdateDeploymentData
    {
        public Guid DeploymentId { get; init; }
        public List<string> RequestedUpdates { get; init; }
        public string TargetWindowsVersion { get; init; }
        public bool IsFeatureUpgrade { get; init; }
        public WindowsUpdateDeploymentState State { get; set; }
        public int AttemptCount { get; set; }
        public int RebootCount { get; set; }
        public DateTimeOffset? LastBootTimeUtc { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string LastError { get; set; } = string.Empty;
        public welreTix.netcore.Data.WindowsUpdateDelayData Delay { get; init; }
        /// <summary>
        /// Holds the creation time by default; changing the other properties does not refresh it.
        /// </summary>
        public DateTimeOffset UpdatedAtUtc { get; set; } = DateTimeOffset.UtcNow;
    }
}
