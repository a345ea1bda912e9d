/*
 * Reports installed Linux software by reading the dpkg status database at /var/lib/dpkg/status,
 * which is split into stanzas on blank lines, with the first line of each stanza taken as its
 * Package line and the second as its Status line. ReadAllPackages either turns every stanza into a
 * report and adds install dates from the rotated dpkg log, or starts from .desktop launchers and
 * fills each from a matching stanza. The static helpers answer questions about one package and
 * read the status file again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class DKPG
    {
        public bool AtWait
        {
            get;
            internal set;
        }


        /// <summary>
        /// Builds a report from the launcher's file name with ".desktop" removed, so
        /// "/usr/share/applications/gedit.desktop" becomes Name "gedit". Isx64 is set to true
        /// without inspecting anything. Returns null only if the FileInfo constructor threw, and
        /// that error is logged.
        /// </summary>
        private SoftwareReportBase GetFileInfo(string app)
        {
            System.IO.FileInfo file = null;
            try
            {
                file = new System.IO.FileInfo(app);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Get package info " + app + " ex:" + ex.Message);
            }
            if (file != null)
            {
                return new SoftwareReportBase()
                {
                    Isx64 = true,
                    Name = file.Name.Replace(".desktop", "")
                };
            }
            return null;
        }

        public List<SoftwareReportBase> ReadAllPackages(bool onlyDesktop = false)
        {
            if (onlyDesktop)
            {
                var data = GetDesktopPackages();
                var statusFile = LinuxUtils.GetFile("/var/lib/dpkg/status");
                var logfile = LinuxUtils.GetFile("/var/log/dpkg.log.1");
                if (statusFile != null)
                {
                    // Stanzas are split on "\n\n", while the lines within a stanza are split on
                    // Environment.NewLine, which is "\n" on Linux.
                    var akkFiles = statusFile.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var akkFile in akkFiles)
                    {
                        var akkData = akkFile.Split(Environment.NewLine, StringSplitOptions.None);
                        {
                            if (akkData != null&& akkData.Length>1)
                            {
                                // This is a substring test: the first launcher whose Name appears
                                // anywhere in the stanza's first line is chosen. The Exist check
                                // means a launcher is filled only from the first stanza that
                                // matches it.
                                var haveData = data.FirstOrDefault(y=>akkData[0].Contains(y.Name));
                                if(haveData != null && !haveData.Exist())
                                {
                                    var info = SoftwareReportBase.Transform(akkFile.Split(Environment.NewLine, StringSplitOptions.None));
                                    if (info != null)
                                    {
                                        haveData.Version = info.Version;
                                        haveData.Isx64 = info.Isx64;
                                        haveData.Publisher = info.Publisher;
                                        haveData.SetIsExist();
                                    }
                                }
                            }
                        }
                    }
                }
                // Only launchers that received a non-null Publisher from a stanza are returned, so
                // launchers with no matching stanza are dropped.
                return data.Where(y=>y!=null&&y.Publisher != null).ToList();

            }
            return ReadStatusFile();
        }
        /// <summary>
        /// Read status file
        /// </summary>
        internal List<SoftwareReportBase> ReadStatusFile()
        {
            // The list stays null when the status file cannot be read, and FindLastTime then
            // passes that null back to the caller.
            List<SoftwareReportBase> data = null;
            var statusFile = LinuxUtils.GetFile("/var/lib/dpkg/status");
            var logfile = LinuxUtils.GetFile("/var/log/dpkg.log.1");
            if (statusFile != null)
            {
                data = new List<SoftwareReportBase>();
                var akkFiles = statusFile.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
                foreach (var akkFile in akkFiles)
                {

                    var info = SoftwareReportBase.Transform(akkFile.Split(Environment.NewLine, StringSplitOptions.None));
                    if (info != null)
                    {
                        data.Add(info);
                    }
                }
            }
            // Install dates come from the dpkg log file "/var/log/dpkg.log.1". When that file
            // cannot be read, the packages are returned with no dates set.
            return FindLastTime(data, logfile);

        }

        internal static bool? IsInstalled(string pkgName)
        {
            var statusFile = LinuxUtils.GetFile("/var/lib/dpkg/status");
            // A null result from GetFile means the status file could not be read.
            if (statusFile == null)
            {
                return null;
            }
            var akkFiles = statusFile.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            foreach (var akkFile in akkFiles)
            {
                if (!string.IsNullOrEmpty(akkFile))
                {
                    var akkData = akkFile.Split(Environment.NewLine, StringSplitOptions.None).Take(2).ToArray();
                    {
                        // Returns on the first stanza whose first line names pkgName exactly;
                        // null means no stanza matched.
                        if (akkData.Length > 1 && akkData[0].Replace("Package:", "").Trim() == pkgName)
                        {
                            // The result is a substring test on the stanza's second line, so
                            // "Status: install ok installed" gives true.
                            return akkData[1].Contains("installed");
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same exact-name match as IsInstalled. State is the second line with the
        /// "Status:" label removed. Version is taken from any line starting with "Version:" and is
        /// an empty string when the stanza has none.
        /// </summary>
        internal static DKPGBaseHealthInfo GetInfo(string package)
        {
            var statusFile = LinuxUtils.GetFile("/var/lib/dpkg/status");
            if (statusFile == null)
            {
                return null;
            }
            var akkFiles = statusFile.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            foreach (var akkFile in akkFiles)
            {
                if (!string.IsNullOrEmpty(akkFile))
                {
                    var akkData = akkFile.Split(Environment.NewLine, StringSplitOptions.None);
                    {
                        if (akkData.Length > 1 && akkData[0].Replace("Package:", "").Trim() == package)
                        {
                            return new DKPGBaseHealthInfo()
                            {
                                State = akkData[1].Replace("Status:", "").Trim(),
                                Version = (akkData.FirstOrDefault(y => y.StartsWith("Version:")) ?? "").Replace("Version:", "").Trim()

                            };
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches a yyyy-MM-dd date, then any text, then an HH:mm:ss time with up to three
        /// optional fraction digits. Because ".*" is greedy, the match runs to the last time on the
        /// line.
        /// </summary>
        System.Text.RegularExpressions.Regex _timeRegex = new System.Text.RegularExpressions.Regex(@"[0-9]{4}-[0-9]{2}-[0-9]{2}.*[0-9]{2}:[0-9]{2}:[0-9]{2}(\.[0-9]{1,3})?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// Hàm dùng để tìm kiếm thông tin thời gian cài đặt phần mềm
        /// </summary>
        private List<SoftwareReportBase> FindLastTime(List<SoftwareReportBase> name, string times)
        {
            // Returns the list unchanged when either the package list or the log text is missing.
            if (name == null || times == null)
            {
                return name;
            }
            // Only log lines containing "installed" count as install events.
            var logs = times.Split('\n').Where(y => y.Contains("installed")).ToArray();
            foreach (var item in name)
            {
                // The last matching line is used, so a later install overwrites an earlier one.
                // The match is a substring test on the package name.
                var installItem = logs.LastOrDefault(y => y.Contains(item.Name));
                if (installItem != null)
                {
                    item.InstallDate = TransformTime(installItem);
                }
            }
            return name;
        }

        /// <summary>
        /// Returns an empty list, never null, when the applications folder cannot be listed.
        /// </summary>
        private List<SoftwareReportBase> GetDesktopPackages()
        {
            var value = new List<SoftwareReportBase>();
            var linkApp = LinuxUtils.GetFiles("/usr/share/applications");
            if (linkApp != null)
            {
                foreach (var app in linkApp)
                {
                    if (app.EndsWith(".desktop"))
                    {
                        var info = GetFileInfo(app);
                        if (info != null)
                        {
                            value.Add(info);
                        }
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// Returns DateTimeOffset.MinValue when the regex finds no timestamp or when parsing fails.
        /// </summary>
        private DateTimeOffset TransformTime(string date)
        {
            var find = _timeRegex.Match(date);
            if (find.Success && DateTimeOffset.TryParse(find.Value.Trim(), out DateTimeOffset value))
            {
                return value;
            }
            return DateTimeOffset.MinValue;
        }
        /// <summary>
        /// Unlike IsInstalled, the first line only needs to contain pkgName, and a failure to read
        /// the status file counts as "no match" rather than producing null.
        /// </summary>
        internal static bool IsInstalledApp(string pkgName)
        {
            var statusFile = LinuxUtils.GetFile("/var/lib/dpkg/status");
            var akkFiles = statusFile?.Split("\n\n", StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            foreach (var akkFile in akkFiles)
            {
                if (!string.IsNullOrEmpty(akkFile))
                {
                    var akkData = akkFile.Split(Environment.NewLine, StringSplitOptions.None).Take(2).ToArray();
                    {
                        if (akkData.Length > 1 && akkData[0].Contains(pkgName))
                        {
                            return akkData[1].Contains("installed");
                        }
                    }
                }
            }
            var linkApp = LinuxUtils.GetFiles("/usr/share/applications");
            if (linkApp != null)
            {
                // The desktop fallback is reached only when no stanza matched. It returns true
                // only when pkgName itself contains ".desktop" and some file path contains
                // pkgName.
                return linkApp.Any(y => y.Contains(pkgName) && pkgName.Contains(".desktop"));
            }
            return false;
        }
    }
}
