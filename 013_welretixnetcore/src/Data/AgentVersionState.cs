/*
 * Describes one agent package version by operating system, runtime and package type, together with
 * its file name, download path and a ValidationHash string.
 */
using System;

namespace welreTix.netcore.Data
{
    public class AgentVersionState
    {
        public Guid VersionId { get; set; }
        public AgentOsType AgentOs { get; set; }
        public string AgentVersion { get; set; }
        public string AgentMsiName { get; set; }
        public string AgentDownloadPath { get; set; }
        public AgentRuntimeType RuntimeType { get; set; }
        public string ValidationHash {  get; set; }
        public AgentPackageType PackageType { get; set; }
    }
}
