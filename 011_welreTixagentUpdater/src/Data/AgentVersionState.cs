/*
 * Holds one agent release as returned by the version endpoints: its id, target OS and runtime,
 * version, package name, download path, validation hash and package type.
 */
using System;

namespace welreTix.agent_Updater.Data
{
    public class AgentVersionState
    {
        public Guid VersionId { get; set; }
        public AgentOsType AgentOs { get; set; }
        public string AgentVersion { get; set; }
        public string AgentMsiName { get; set; }
        public string AgentDownloadPath { get; set; }
        public AgentRuntimeType RuntimeType { get; set; }
        public string ValidationHash { get; set; }
        public AgentPackageType PackageType { get; set; }

    }
}
