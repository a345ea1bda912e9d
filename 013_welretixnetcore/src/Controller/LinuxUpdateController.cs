/*
 * Manages Linux packages through apt, dpkg logs and PKGSDeployment, filling data types named after
 * Windows Update. InitializeWindowsUpdatesFullTask runs apt-get update and upgrade through
 * LinuxUtils. UpdateDeviceInfoInDatabase turns PKGSDeployment's package list into
 * WindowsUpdateData JSON and stores it in GlobalData's local cache. InstallPackage and
 * UninstallPackage each build a name-to-version map, from PKGSDeployment or from the dpkg logs,
 * and pass it to UpdatePackage. UpdatePackage calls PKGSDeployment.Update for each entry, and the
 * install and uninstall methods then report updated and remaining names through
 * LinuxUpdateProgressData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.InterimClasses;
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using welreTix.netcore.Controller;

namespace welreTix.netcore.Controller
{
    class LinuxUpdateController
    {

        private readonly ILogger<object> _logger;

        public LinuxUpdateController(ILogger<object> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Runs synchronously. The bool is first reported through progress and then returned as an
        /// already completed task.
        /// </summary>
        public Task InitializeWindowsUpdatesFullTask(IProgress<bool> progress)
        {
            _logger.LogInformation("InitializeWindowsUpdatesFullTask!");
            bool b = InitializeLinuxFullUpdate();

            _logger.LogInformation($"InitializeWindowsUpdatesFullTask Result: {b}");

            progress.Report(b);
            return Task.FromResult<bool>(b);
        }

        /// <summary>
        /// The update runs before the upgrade so the upgrade uses freshly fetched package lists.
        /// The method returns true after both calls, whatever their output.
        /// </summary>
        private bool InitializeLinuxFullUpdate()
        {
            string upgradeOut = LinuxUtils.GetSudoPorocess("apt-get", "-y update")
                + LinuxUtils.GetSudoPorocess("apt-get", "-y upgrade");

            return true;
        }

        /// <summary>
        /// Builds the record for GlobalData.DeviceId and stores it in the local cache. When no
        /// packages are found, the JSON fields stay unset. It returns true in every case.
        /// </summary>
        internal bool UpdateDeviceInfoInDatabase()
        {
            DeviceWindowsUpdateInfo dwui = new DeviceWindowsUpdateInfo();
            dwui.DeviceId = GlobalData.DeviceId;
            WindowsUpdateJsonStrings updatesJsonString = GetUpdatesJsonString();
            if (updatesJsonString != null)
            {
                dwui.InstalledUpdatesJson = updatesJsonString.InstalledUpdatesJson;
                dwui.NotInstalledUpdatesJson = updatesJsonString.NotInstalledUpdatesJson;
                dwui.RecurringUpdatesJson = updatesJsonString.NotInstalledRecurringUpdatesJson;
            }


            GlobalData.CurrentLocalCache.ActualDeviceCache.LocalWindowsUpdateInfo = dwui;
            return true;
        }

        /// <summary>
        /// Moves packages back to the versions found in the dpkg logs.
        /// GetPreviousVersionsOfPackages removes every matched name from pkg, so by the time of
        /// reporting pkg holds only names with no log entry, and UpdatesLeft lists exactly those.
        /// </summary>
        internal async Task UninstallPackage(IProgress<LinuxUpdateProgressData> progress,List<string> pkg)
        {
            Dictionary<string, string> pwv= GetPreviousVersionsOfPackages(pkg);
            List<string> packages =await UpdatePackage(pwv);
            LinuxUpdateProgressData data = new LinuxUpdateProgressData();
            data.UpdatesToInstall=string.Join(",",packages);
            data.UpdatesLeft = string.Join(",", pkg.Except(packages));
            progress.Report(data);
        }

        /// <summary>
        /// UpdatesLeft lists the requested names that UpdatePackage did not report as updated;
        /// Except also drops duplicate names.
        /// </summary>
        internal async Task InstallPackage(IProgress<LinuxUpdateProgressData> progress, List<string> pkg)

        {
            Dictionary<string, string> pwv = PKGSDeployment.GetPackagesWithVersions(pkg);
            List<string> packages = await UpdatePackage(pwv);
            LinuxUpdateProgressData data = new LinuxUpdateProgressData();
            data.UpdatesToInstall = string.Join(",", packages);
            data.UpdatesLeft = string.Join(",", pkg.Except(packages));
            progress.Report(data);

        }

        /// <summary>
        /// Entries are awaited one after another in dictionary order. Only names whose Update call
        /// returns true are returned; null (not installed) and false (target version not reached)
        /// are only logged. For example, {a:"1", b:"2"} where a returns true and b returns null
        /// gives ["a"].
        /// </summary>
        internal async Task<List<string>> UpdatePackage(Dictionary<string,string> packageList)
        {
            List<string> packages = new List<string>();
            foreach (KeyValuePair<string, string> p in packageList)
            {
                bool? updatable = await PKGSDeployment.Update(p.Key, p.Value);
                if (updatable != null && updatable == true)
                {
                    packages.Add(p.Key);
                }
                else if (updatable == null)
                {
                    _logger.LogInformation("package " + p.Key + "is not installed");
                }
                else
                {
                    _logger.LogInformation("package " + p.Key + "cant be to version " + p.Value + " updated");
                }
            }
            return packages;
        }

        /// <summary>
        /// Takes the last log line that names the app and contains "upgrade", and
        /// removes matched apps from the caller's list.
        /// </summary>
        private Dictionary<string, string> GetPreviousVersionsOfPackages(List<string> apps)
        {
            Dictionary<string, string> upackages = new Dictionary<string,string>();
            // The match is by substring: a name matches any line that contains it together with
            // "upgrade". Files are searched in GetDkpg order, each from its last line upward, and
            // the first match wins. A duplicate name in apps is matched again and makes
            // Dictionary.Add throw.
            for (int i = 0; i < apps.Count; i++)
            {
                bool found = false;
                foreach (string file in GetDkpg())
                {
                    string[] lines = file.Split(Environment.NewLine);
                    for (int y = lines.Length - 1; y > -1; y--)
                    {
                        if (lines[y].Contains(apps[i]) && lines[y].Contains("upgrade"))
                        {
                            // In a dpkg line of the form "<date> <time> upgrade name:arch OLD
                            // NEW", the second-to-last space-separated token is OLD, the version
                            // before the upgrade.
                            string[] versions = lines[y].Split(" ");
                            upackages.Add(apps[i], versions[versions.Length - 2]);
                            // Removing shifts the list, so i steps back to recheck the entry
                            // that moved into this position.
                            apps.Remove(apps[i]);
                            i--;
                            y = 0;
                            found = true;
                            break;
                        }
                    }
                    // Stops after the first file with a match, so later files cannot add the same
                    // name a second time.
                    if (found) break;
                }

            }
            return upackages;
        }

        private string[] GetDkpg()
        {
            // Only files in /var/log whose path contains "dpkg.log" are read, and each is read in
            // full.
            string[] files = LinuxUtils.GetFiles("/var/log");
            List<string> dkpgs = new List<string>();
            foreach (string s in files.Where(y => y.Contains("dpkg.log")))
            {
                dkpgs.Add(LinuxUtils.GetFile(s));
            }
            return dkpgs.ToArray();
        }

        /// <summary>
        /// Returns null when PKGSDeployment gives no packages. Otherwise a JSON string is set only
        /// for a group that has entries, and an empty group leaves its property null.
        /// </summary>
        private WindowsUpdateJsonStrings GetUpdatesJsonString()
        {
            List<UpdatablePackage> v = PKGSDeployment.GetPackages();
            GetNewerVersions();

            if (v != null && v.Count > 0)
            {
                WindowsUpdateJsonStrings ws = new WindowsUpdateJsonStrings();

                List<WindowsUpdateData> wuds_notinstalled = TransformAddons(v.Where(y => y.IsNotInstalled));
                List<WindowsUpdateData> wud_installed = TransformAddons(v.Where(y => !y.IsNotInstalled));

                if (wud_installed.Count > 0)
                {
                    ws.InstalledUpdatesJson = Newtonsoft.Json.JsonConvert.SerializeObject(wud_installed);
                }
                if (wuds_notinstalled.Count > 0)
                {
                    ws.NotInstalledUpdatesJson = Newtonsoft.Json.JsonConvert.SerializeObject(wuds_notinstalled);
                }
                return ws;
            }
            else return null;
        }

        /// <summary>
        /// Every entry is marked as uninstallable. With NewestVersion "B", Version "A", IsSecurity
        /// true and Description "d", UpdateKbId is "B" and UpdateDescription is "Security-Update |
        /// B | d". Without a NewestVersion, "A" is used in both places.
        /// </summary>
        private List<WindowsUpdateData> TransformAddons(IEnumerable<UpdatablePackage> enumerable)
        {
            List<WindowsUpdateData> wds = new List<WindowsUpdateData>();
            foreach (UpdatablePackage p in enumerable)
            {
                wds.Add(new WindowsUpdateData()
                {
                    UpdateKbId = (p.NewestVersion != null) ? p.NewestVersion : p.Version,
                    UpdateUninstallable = true,
                    UpdateInstalled = !p.IsNotInstalled,
                    UpdateDescription = (p.IsSecurity ? "Security-Update | " : "") + (p.NewestVersion != null ? p.NewestVersion : p.Version) + " | " + p.Description,
                    UpdateTitle = p.Name
                });
            }
            return wds;
        }

        /// <summary>
        /// For each output line of `do-release-upgrade -c` that contains both "New release" and
        /// "available", the text between the first pair of single quotes is taken, so "New release
        /// 'X' available" yields "X". The method returns null when there is no output or no such
        /// line.
        /// </summary>
        private List<string> GetNewerVersions()
        {
            string updOut = LinuxUtils.GetProcessOutput("do-release-upgrade", "-c");
            if (!string.IsNullOrEmpty(updOut))
            {
                string[] lines = updOut.Split(Environment.NewLine, StringSplitOptions.None).Where(y => y.Contains("New release") && y.Contains("available")).ToArray();
                if (lines.Length > 0)
                {
                    List<string> list = new List<string>();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        list.Add(lines[i].Split("'")[1]);
                    }
                    return list;
                }
            }
            return null;

        }
    }

    /// <summary>
    /// Carries the result of an install or rollback to the progress handler as comma-joined package
    /// names.
    /// </summary>
    public class LinuxUpdateProgressData
    {
        public bool Success { get; set; }
        public string AptGetUpdateResult { get; set; }
        public string UpdatesToInstall { get; set; }
        public string UpdatesLeft { get; set; }

        /// <summary>
        /// The text has three blocks separated by blank lines: the apt result, the names to be
        /// installed, and the names left over.
        /// </summary>
        public override string ToString()
        {
            return $"WindowsUpdate Result: {AptGetUpdateResult}\n" +
                $"\n" +
                $"Updates to be installed:\n" +
                $"{UpdatesToInstall}\n" +
                $"\n" +
                $"Left updates:\n" +
                $"{UpdatesLeft}";
        }
    }
}
