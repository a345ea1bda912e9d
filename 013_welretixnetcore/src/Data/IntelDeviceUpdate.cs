/*
 * Describes one available update by name, description, version and release date, plus information
 * and download URLs kept as unvalidated strings.
 */
using System;

namespace welreTix.netcore.Data
{
    public class IntelDeviceUpdate
    {
        public string UpdateName { get; set; }
        public string UpdateDescription { get; set; }
        public string UpdateInfoUrl { get; set; }
        public string UpdateVersion { get; set; }
        public string UpdateDownloadUrl { get; set; }
        public DateTime UpdateReleaseDate { get; set; }
    }
}
