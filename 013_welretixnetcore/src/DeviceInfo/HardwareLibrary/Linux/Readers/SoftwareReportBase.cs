/*
 * Builds a software record from the lines of one Debian package status block, returning null
 * unless the block shows the package as installed. Name, Publisher and Version come from the
 * Package, Maintainer and Version fields, and Isx64 comes from Architecture. A separate existence
 * flag starts false and can only be set by SetIsExist.
 */
using welreTix.netcore.Data;
using System;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class SoftwareReportBase
    {
        bool _isExist;
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public bool Isx64 { get; set; }
        public DateTimeOffset InstallDate { get; set; }

        public bool Exist()
        {
            return _isExist;
        }

        public void SetIsExist()
        {
            _isExist = true;
        }

        /// <summary>
        /// Each field is taken from the first line containing its label, with the label removed;
        /// for example, "Package: curl" gives Name "curl". A missing field leaves the property
        /// null, and Version is not trimmed.
        /// </summary>
        public static SoftwareReportBase Transform(string[] list)
        {
            if (!GetIsInstalled(list))
                return null;

            SoftwareReportBase software = new SoftwareReportBase();
            software.Name = list.FirstOrDefault(y => y.Contains("Package:"));
            if(software.Name!=null)
                software.Name = software.Name.Replace("Package:", "").Trim();
            software.Publisher = list.FirstOrDefault(y => y.Contains("Maintainer: "));
            if (software.Publisher != null)
                software.Publisher = software.Publisher.Replace("Maintainer: ", "").Trim();

            software.Version = list.FirstOrDefault(y => y.Contains("Version: "));
            if (software.Version != null)
                software.Version = software.Version.Replace("Version: ", "");


            software.Isx64 = GetArch(list);

            return software;
        }

        private static bool GetArch(string[] list)
        {
            var arch = list.FirstOrDefault(y => y.StartsWith("Architecture:"));
            // True for architectures containing "64" or the value "all", such as amd64 or arm64;
            // false for i386 or when the line is missing.
            return !string.IsNullOrEmpty(arch) && (arch.Contains("64") || arch.Contains("all"));
        }

        /// <summary>
        /// "install ok installed" counts as installed and "install ok uninstalled" does not.
        /// Otherwise, a Status line whose state is "installed" counts as installed.
        /// </summary>
        private static bool GetIsInstalled(string[] list)
        {
            var isInstalled = list.Any(y => y.Contains("install ok installed"));
            if (!isInstalled)
            {
                isInstalled = list.Any(y => y.Contains("install ok uninstalled"));
                if (isInstalled)
                    return false;
                // Fallback: any Status line ending in " installed", such as "Status: hold ok
                // installed", counts as installed.
                isInstalled = list.Any(y => y.TrimStart().StartsWith("Status:") && y.TrimEnd().EndsWith(" installed"));
            }
            return isInstalled;
        }
    }
}
