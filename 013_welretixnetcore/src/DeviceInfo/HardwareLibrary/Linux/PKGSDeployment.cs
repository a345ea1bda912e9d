/*
 * Installs, upgrades and removes Debian packages, and installs local .deb, .run, .sh and tar
 * archives, through apt-get, dpkg and sudo processes. Most checks rely on DKPG.IsInstalled and
 * DKPG.GetInfo, and apt-show-versions output is used to find upgradeable versions for the host's
 * OS release name. Package manager changes go through InstallPKG, which builds an argument list
 * for RunSudo. Because state is re-read after fixed delays or polling, results depend on dpkg
 * reporting the change within those times.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.InterimClasses;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Intrinsics.Arm;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    internal static class PKGSDeployment
    {
        /// <summary>
        /// after instalation pkg manager let for less than seconds app 
        /// </summary>
        public async static Task<bool> Install(string name, string? args = null, bool isWithGet = false)
        {
            // When isWithGet is false this runs /usr/bin/apt-get; when true it runs /usr/bin/apt.
            string apt = "/usr/bin/apt" + (!isWithGet ? "-get" : "");
            Process process = new()
            {
                StartInfo = new ProcessStartInfo
                {

                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = apt,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Arguments = "-y install " + name

                }
            };
            if (!string.IsNullOrEmpty(args))
            {
                process.StartInfo.Arguments = process.StartInfo.Arguments + " " + args;
            }
            process.Start();
            // The asynchronous reads have no handlers attached; they only keep the redirected
            // pipes drained while the loop below polls HasExited every 100 ms.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            do
            {
                await Task.Delay(100);
            }
            while (!process.HasExited);

            await Task.Delay(1000);
            var install = DKPG.IsInstalled(name);
            // A null result from DKPG.IsInstalled counts as not installed.
            return install == true;
        }


        /// <summary>
        /// Returns the candidate version for each requested package that apt-show-versions marks as
        /// upgradeable for this OS release. For example, "pkg:amd64/osname 1.0 upgradeable to 1.1"
        /// gives the pair pkg → 1.1.
        /// </summary>
        public static Dictionary<string, string> GetPackagesWithVersions(List<string> pkgs)
        {
            Dictionary<string, string> minValues = new Dictionary<string, string>();
            var osname = LinuxUtils.GetOSReleaseName();
            var dic = LinuxUtils.GetProcessOutput("apt-show-versions", "");
            if (osname != null && !string.IsNullOrEmpty(dic))
            {
                foreach (var line in dic.Split(Environment.NewLine))
                {
                    if (line.Contains("upgradeable"))
                    {
                        if (line.Contains(osname))
                        {
                            var data = GetVersion(line);
                            if (pkgs.Contains(data.Key))
                            {
                                minValues.Add(data.Key, data.Value);
                                // Removing the name from the caller's list prevents a second Add
                                // for the same key, which would throw; as a result, the caller's
                                // list is changed.
                                pkgs.Remove(data.Key);
                            }
                        }
                    }
                }
            }
            return minValues;
        }
        /// <summary>
        /// The key is the first token cut at its first ":" (which drops the architecture suffix),
        /// and the value is the last space-separated token.
        /// </summary>
        private static KeyValuePair<string, string> GetVersion(string versionLine)
        {
            var splitted = versionLine.Split(" ");
            return new KeyValuePair<string, string>(splitted[0].Split(":")[0], splitted.LastOrDefault());
        }


        /// <summary>
        /// Returns null when the OS release name is unknown, when DKPG reports apt-show-versions as
        /// false, or when the tool gives no output. A null result from DKPG triggers an install
        /// attempt instead.
        /// </summary>
        public static List<UpdatablePackage> GetPackages()
        {
            var osname = LinuxUtils.GetOSReleaseName();
            if (osname == null)
            {
                return null;
            }
            var install = DKPG.IsInstalled("apt-show-versions");
            if (install == null)
            {
                InstallPKG("apt-show-versions", "install");
            }
            else if (install == false)
            {
                return null;
            }

            var dic = LinuxUtils.GetProcessOutput("apt-show-versions", "");
            if (!string.IsNullOrEmpty(dic))
            {
                var packages = new List<UpdatablePackage>();
                foreach (var line in dic.Split(Environment.NewLine))
                {
                    // Installed lines for this release are always added; "not installed" lines are
                    // added only if no entry with that name has been collected yet, so the order
                    // of the output lines matters.
                    if (line.Contains(osname) && !line.Contains("not installed"))
                    {
                        packages.Add(UpdatablePackage.Transform(line));

                    }
                    else if (line.Contains(osname))
                    {
                        var updatable = UpdatablePackage.Transform(line);
                        if (packages.All(y => y.Name != updatable!.Name))
                        {
                            updatable.IsNotInstalled = true;
                            packages.Add(updatable);
                        }
                    }
                }
                return packages;
            }
            return null;
        }

        /// <summary>
        /// removes the package if it is installed
        /// </summary>
        public async static Task<bool> Delete(string package)
        {
            // Only a true result triggers removal; false or null returns true at once. After
            // removal it waits one second and reports success if dpkg no longer says true.
            var install = DKPG.IsInstalled(package);
            if (install == true)
            {
                InstallPKG(package, "remove");
                await Task.Delay(1000);

                install = DKPG.IsInstalled(package);
                return install != true;
            }
            return true;
        }

        /// <summary>
        /// Returns null unless the package has dpkg info and is installed, and also when no version
        /// can be found or it is already up to date. Otherwise it upgrades to the version and
        /// returns true once dpkg shows a new version, or the result of GetUpdateAnswer when two
        /// minutes pass first.
        /// </summary>
        public static async Task<bool?> Update(string package, string? version = null)
        {
            var install = DKPG.IsInstalled(package);
            DKPGBaseHealthInfo oldInfo = DKPG.GetInfo(package);
            if (oldInfo != null)
            {
                if (install == true)
                {
                    if (version == null)
                    {
                        version = GetNewestVersion(package);
                        if (version == null)
                        {
                            GlobalData.logger.Error("application not matched packagename " + package);
                            return null;
                        }
                        else if (version == "uptodate")
                        {
                            GlobalData.logger.Info("Package " + package + " has a newest version.");
                            return null;
                        }
                    }
                    // InstallPKG blocks until sudo apt-get exits; the loop that follows then polls
                    // dpkg every 100 ms.
                    InstallPKG(package, "upgrade", version);
                    DKPGBaseHealthInfo newInfo = null;
                    CancellationTokenSource cts = new CancellationTokenSource();
                    cts.CancelAfter(new TimeSpan(0, 2, 0));
                    do
                    {
                        await Task.Delay(100);
                        newInfo = DKPG.GetInfo(package);
                    }
                    while (!cts.IsCancellationRequested && (newInfo == null || newInfo.Version == oldInfo.Version));
                    if (cts.IsCancellationRequested)
                    {
                        return GetUpdateAnswer(package, newInfo, version);
                    }
                    return true;
                }
            }
            return null;
        }

        /// <summary>
        /// Explains a timed-out upgrade: missing info or an installed-and-ok state goes to GetWhy,
        /// and an installed-but-not-ok or not-installed state logs an error and returns false.
        /// </summary>
        private static bool GetUpdateAnswer(string package, DKPGBaseHealthInfo healthInfo, string version)
        {
            if (healthInfo == null)
            {
                return GetWhy(package, null, version, "package not found");
            }
            switch (healthInfo.State)
            {
                case string _ when healthInfo.State.Contains("installed") && healthInfo.State.Contains("ok"):
                    return GetWhy(package, healthInfo.Version, version, "webserver has only this version.");
                case string _ when healthInfo.State.Contains("installed") && !healthInfo.State.Contains("ok"):
                    GlobalData.logger.Error("At update package " + package + " something gone wrong.  Please update a kernel.");
                    return false;
                case string _ when !healthInfo.State.Contains("installed"):
                    GlobalData.logger.Error("At update package " + package + " something gone wrong.  Please update a os kernel.");
                    return false;
            }
            // The three cases above cover every non-null State, so this line runs only when State
            // is null.
            return GetWhy(package, healthInfo.Version, version, "package is " + healthInfo.State);
        }

        /// <summary>
        /// Returns true when apt-show-versions now reports the package as up to date; otherwise it
        /// logs an error and returns false.
        /// </summary>
        private static bool GetWhy(string package, string helthinfoVersion, string version, string details)
        {
            if (GetNewestVersion(package) == "uptodate")
            {
                GlobalData.logger.Warn("GetUPdateAnswer Version of the package " + package + " is the newest(" + helthinfoVersion + "). It couln'd be  updated to the version " + version + ". Because " + details);
                return true;
            }
            else
            {
                GlobalData.logger.Error("GetUPdateAnswer Version of the package " + package + " can't updated to a version" + version + " cause of online restrictions.");
                return false;
            }

        }
        /// <summary>
        /// Returns the last token of the first "upgradeable" line at once. It returns "uptodate"
        /// when only up-to-date lines appear, and null when there is no output or neither word
        /// appears.
        /// </summary>
        private static string? GetNewestVersion(string package)
        {
            var lines = LinuxUtils.GetProcessOutput("apt-show-versions", package);
            string result = null;
            if (lines != null)
            {
                foreach (var line in lines.Split(Environment.NewLine))
                {
                    if (line.Contains("upgradeable"))
                    {
                        return line.Split(" ").LastOrDefault();
                    }
                    else if (line.Contains("uptodate"))
                    {
                        result = "uptodate";
                    }
                }
            }
            return result;
        }
        private static void InstallPKG(string name, string installorUpdateOrRemove, string? version = null, string? args = null)
        {
            // Names or versions that start with "-" are refused, so they can't be read as apt-get
            // options; the call then only logs and returns.
            if (string.IsNullOrEmpty(name) || name.StartsWith("-") || (!string.IsNullOrEmpty(version) && version.StartsWith("-")))
            {
                GlobalData.logger.Error("InstallPKG invalid package name or version: " + name + " " + version);
                return;
            }
            // Builds the argv for sudo, e.g. ["/usr/bin/apt-get", "-y", "upgrade", "make=4.3"];
            // extra args are split on spaces into separate items.
            var arguments = new List<string> { "/usr/bin/apt-get", "-y", installorUpdateOrRemove };
            if (!string.IsNullOrEmpty(version))
            {
                name = name + "=" + version;
            }
            arguments.Add(name);
            if (args != null)
            {
                arguments.AddRange(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            RunSudo(arguments.ToArray());
        }

        /// <summary>
        /// Each array item becomes one argv entry through ArgumentList, so there is no shell
        /// parsing or quoting. The call blocks with no timeout until the process exits, and its
        /// output is read and discarded.
        /// </summary>
        private static void RunSudo(params string[] arguments)
        {
            Process process = new()
            {
                StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = "/usr/bin/sudo",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            foreach (var argument in arguments)
            {
                process.StartInfo.ArgumentList.Add(argument);
            }
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
        }
        #region Installation cenario

        /// <summary>
        /// Store packages are installed by name through apt-get. Local files are chosen by name:
        /// any ".tar" anywhere (checked first, so "x.tar.gz" goes to InstallTar), then .deb, .run
        /// and .sh endings. Any other name returns null.
        /// </summary>
        internal async static Task<bool?> InstallPkg(string path, string pkg, string? version, string? args, bool isStore)
        {
            if (isStore)
            {
                InstallPKG(pkg, "install", version);
                return DKPG.IsInstalled(pkg);
            }
            switch (pkg) 
            {
                case string _ when pkg.Contains(".tar"):
                  return await InstallTar(path, pkg);
                case string _ when pkg.EndsWith(".deb"):
                    return InstallDeb(path, pkg);
                case string _ when pkg.EndsWith(".run"):
                    return InstallRun(path, pkg);
                case string _ when pkg.EndsWith(".sh"):
                    var result=  await InstallSkript(path+"/"+pkg);
                    return result;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Waits up to ten minutes for the started process. A timeout or other error while waiting
        /// is logged, and after one more second the method returns true on every path.
        /// </summary>
        private static async Task<bool> InstallSkript(string skript)
        {
            Process buildProcess = new Process();
            CancellationTokenSource cts= new CancellationTokenSource();
            cts.CancelAfter(new TimeSpan(0,10,0));
            buildProcess.StartInfo.UseShellExecute = false;
            buildProcess.StartInfo.CreateNoWindow = true;
            buildProcess.StartInfo.RedirectStandardOutput = true;
            buildProcess.StartInfo.RedirectStandardError = true;
            buildProcess.StartInfo.FileName = "chmod";
            buildProcess.Start();
            try
            {
                await buildProcess.WaitForExitAsync(cts.Token);

            }
            catch (Exception ex) 
            {
                GlobalData.logger.Error("InstallSkript ex:" + ex.Message);
            }
            await Task.Delay(1000);
            return true;
        }

        private static async Task<bool?> InstallTar(string path, string pkg)
        {
            // Extraction is attempted only for names ending in .gz, .bz2 or .tar, each with its
            // own tar flags; other names continue without extraction. Any failed extraction
            // returns null.
            if (pkg.EndsWith(".gz") && !LinuxUtils.IsExtracted("-zxvf", path, pkg) ||
                           (pkg.EndsWith(".bz2") && !LinuxUtils.IsExtracted("-jxvf", path, pkg)) ||
                          (pkg.EndsWith(".tar") && !LinuxUtils.IsExtracted("-xvf", path, pkg)))
            {
                GlobalData.logger.Error("Files" + pkg + "couldn't extracted to directory " + path);
                return null;
            }
            // Only a null result installs apt-show-versions, followed by two seconds for dpkg to
            // settle.
            var install = DKPG.IsInstalled("apt-show-versions");
            if (install == null) 
            {
                InstallPKG("apt-show-versions", "install");
                await Task.Delay(2000);
            }
            if (!UpdateMake())
            {
                GlobalData.logger.Error("Make can't beevaluated on this computer");
                return null;
            }
            // The source directory is the archive name up to ".tar", e.g. "tool-1.2.tar.gz" in
            // /opt gives /opt/tool-1.2.
            var pth = path + "/" + pkg.Split(".tar")[0];
            // Recorded before building so that RemovePkg deletes only files and directories not
            // written after this point.
            var dateStamp = DateTime.UtcNow;
            
            if (ContainsCMakeFile(pth))
            {
                LinuxUtils.GetProcessOutput(path + "/configure", null);
                LinuxUtils.GetProcessOutput("cd", path + " && make");
                LinuxUtils.GetProcessOutput("cd", path + " && make install");
                var isInstalled=  DKPG.IsInstalled(pkg);
                if (isInstalled == true)
                {
                    RemovePkg(path, pkg,dateStamp);
                }
                return isInstalled;
            }
            // Archives without a CMakeLists.txt at the top of the extracted directory are not
            // built and count as success.
            return true;
        }

        /// <summary>
        /// The directory is deleted only when it was last written before the build started.
        /// Directory.Delete is non-recursive, so a non-empty directory throws, and that error is
        /// logged.
        /// </summary>
        private static void RemovePkg(string path,string pkg, DateTime createStamp)
        {
            if (RemoveFile(path, pkg,createStamp))
            {
                System.IO.DirectoryInfo? dinfo = null;
                try
                {
                    dinfo = new System.IO.DirectoryInfo(path + "/" + pkg.Split(" ")[0]);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("RemovePkg get dir(" + path + "/" + pkg.Split(" ")[0]+") ex:" + ex.Message);
                }
                if (dinfo != null && dinfo.LastWriteTimeUtc< createStamp)
                {
                    try
                    {
                       
                        System.IO.Directory.Delete(dinfo.FullName);
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Error("RemovePkg remove dir(" + dinfo.FullName + ") ex:" + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the archive only if it was last written at or before the stamp. Every path
        /// returns true, including failures, which are only logged.
        /// </summary>
        private static bool RemoveFile(string path, string pkg, DateTime createStamp)
        {
            System.IO.FileInfo? finfo = null;
            string fpath = path + "/" + pkg;
            try
            {
                finfo = new System.IO.FileInfo(fpath);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("RemovePkg remove file(" + fpath+ ") ex:" + ex.Message);
                return true;
            }
             if (finfo != null &&createStamp >=finfo.LastWriteTimeUtc)
            {
                try
                {
                    System.IO.File.Delete(fpath);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("RemovePkg remove file(" + fpath + ") ex:" + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// The file name comparison ignores case, so "CMakeLists.txt" matches; an empty listing
        /// gives false.
        /// </summary>
        private static bool ContainsCMakeFile(string pth) 
        {
            var files = LinuxUtils.GetFiles(pth);
            foreach (var file in files)
            {
                if (file.ToLower() == "cmakelists.txt") 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If make is upgradeable, it is upgraded to the listed version and counts as success
        /// without a recheck. If no line says "uptodate", it is installed and dpkg decides the
        /// result. Otherwise it is already current and returns true.
        /// </summary>
        private static bool UpdateMake()
        {
            var makeRes = LinuxUtils.GetProcessOutput("apt-show-versions","make");
            var lines = makeRes.Split(Environment.NewLine);
            var upgadeable = lines.FirstOrDefault(y=>y.Contains("upgradeable"));
            if (upgadeable != null)
            {
                var ver = upgadeable.Split(" ").LastOrDefault();
                InstallPKG("make", "upgrade", ver);
                return true;
            }
            var actu = lines.FirstOrDefault(y=>y.Contains("uptodate"));
            if (actu == null) 
            {
                InstallPKG("make", "install");
                var result= DKPG.IsInstalled("make");
                return result == true;

            }
            return true;
        }

        /// <summary>
        /// The result is whatever DKPG.IsInstalled reports for the file name as given, not for a
        /// package name read from the archive.
        /// </summary>
        private static bool? InstallDeb(string path, string pkg)
        {
            RunSudo("dpkg", "-i", path + "/" + pkg);
            return DKPG.IsInstalled(pkg);
        }

        /// <summary>
        /// The file is made executable and then run through sudo; both calls block until they
        /// finish.
        /// </summary>
        private static bool? InstallRun(string path, string pkg)
        {
            RunSudo("chmod", "+x", path + "/" + pkg);
            RunSudo(path + "/" + pkg);
            return DKPG.IsInstalled(pkg);
        }
        #endregion
    }
}
