using System.Diagnostics;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    /// <summary>
    /// What the Linux agent reads and keeps on the machine: command output through the shell, files of /proc and
    /// /sys, and its own small stores ("SoftwareServiceClient", "LastStamp"), Key=Value lines in the agent's folder,
    /// under the value names the Windows agent uses in HKLM\Software\ServiceClient.
    /// </summary>
    public static class LinuxUtils
    {
        /// <summary>
        /// Folder of the agent's stores; the agent's own folder unless set.
        /// </summary>
        public static string StoreFolder { get; set; } = AppContext.BaseDirectory;

        private static readonly object _storeLock = new object();

        private static readonly Dictionary<DeviceResellerBackupEnum, string> _keyNames = new Dictionary<DeviceResellerBackupEnum, string>()
        {
            { DeviceResellerBackupEnum.DeviceId, "HardwareGuid" },
            { DeviceResellerBackupEnum.ResellerId, "ResellerGuid" },
            { DeviceResellerBackupEnum.MandantId, "MandantGuid" },
            { DeviceResellerBackupEnum.CustomerId, "CustomerGuid" },
            { DeviceResellerBackupEnum.CustomerGroupId, "GroupGuid" },
            { DeviceResellerBackupEnum.LicenseId, "DeviceLicenseId" }
        };

        #region processes

        /// <summary>
        /// Runs "command args" through /bin/sh and returns what it wrote to stdout; null when it cannot be started.
        /// </summary>
        public static string? GetProcessOutput(string command, string? args)
        {
            return RunShell(string.IsNullOrEmpty(args) ? command : command + " " + args, false);
        }

        /// <summary>
        /// Runs "command args" as root through /bin/sh (with sudo unless the agent runs as root) and returns stdout and
        /// stderr together (empty when the command printed nothing).
        /// </summary>
        public static string? GetSudoPorocess(string command, string? args)
        {
            return RunShell((Environment.IsPrivilegedProcess ? "" : "sudo ") + (string.IsNullOrEmpty(args) ? command : command + " " + args), true);
        }

        /// <summary>
        /// Output of lshw with the given arguments.
        /// </summary>
        public static string? GetProcessOutputLSHW(string args)
        {
            return GetProcessOutput("lshw", args + " 2>/dev/null");
        }

        private static string? RunShell(string commandLine, bool withErrors)
        {
            try
            {
                var startInfo = new ProcessStartInfo("/bin/sh")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add(commandLine);

                using var process = Process.Start(startInfo);
                var error = process!.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return withErrors ? output + error.Result : output;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("LinuxUtils process " + commandLine + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Extracts the archive pkg into path with tar and the given options; true when tar succeeded.
        /// </summary>
        public static bool IsExtracted(string options, string path, string pkg)
        {
            try
            {
                Directory.CreateDirectory(path);
                var startInfo = new ProcessStartInfo("tar") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                startInfo.ArgumentList.Add(options);
                startInfo.ArgumentList.Add(pkg);
                startInfo.ArgumentList.Add("-C");
                startInfo.ArgumentList.Add(path);
                using var process = Process.Start(startInfo);
                process!.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("IsExtracted " + pkg + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Names of the block devices (lsblk), leaving out those of the given major number (7: loop devices).
        /// </summary>
        public static List<string> GetDrives(int excludedMajor)
        {
            var output = GetProcessOutput("lsblk", $"-e {excludedMajor} -n -l -o NAME");
            if (string.IsNullOrEmpty(output))
            {
                return new List<string>();
            }
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        /// <summary>
        /// Installed version of a Debian package, null when it is not installed.
        /// </summary>
        public static string? GetDKPGVersionState(string package)
        {
            var output = GetProcessOutput("dpkg-query", "-W -f='${Status}|${Version}' " + package + " 2>/dev/null");
            if (!string.IsNullOrEmpty(output) && output.Contains("install ok installed"))
            {
                var version = output.Split('|').LastOrDefault()?.Trim();
                return string.IsNullOrEmpty(version) ? null : version;
            }
            return null;
        }

        /// <summary>
        /// Code name of the release (VERSION_CODENAME in /etc/os-release), as apt names its suites.
        /// </summary>
        public static string? GetOSReleaseName()
        {
            var release = GetFile("/etc/os-release");
            if (release == null)
            {
                return null;
            }
            var line = release.Split('\n').FirstOrDefault(y => y.StartsWith("VERSION_CODENAME="));
            return line?.Substring("VERSION_CODENAME=".Length).Trim().Trim('"');
        }

        /// <summary>
        /// Machine architecture (uname -m), e.g. x86_64 or aarch64.
        /// </summary>
        public static string? GetCpuArchitectureLinux()
        {
            return GetProcessOutput("uname", "-m")?.Trim();
        }

        /// <summary>
        /// DMI string "{type}-{name}-name" (dmidecode -s), read from /sys/class/dmi/id when dmidecode gives nothing.
        /// </summary>
        public static string? GetSystemInfo(string type, string name)
        {
            var value = GetProcessOutput("dmidecode", $"-s {type}-{name}-name 2>/dev/null")?.Trim();
            if (string.IsNullOrEmpty(value))
            {
                value = GetFile($"/sys/class/dmi/id/{name}_name");
            }
            return value;
        }

        /// <summary>
        /// Whether the remote-session helper runs on this machine.
        /// </summary>
        public static bool IsRemoteRunning()
        {
            return Process.GetProcessesByName("welreTix.remote").Length > 0;
        }

        #endregion

        #region files

        /// <summary>
        /// Text of a file without surrounding whitespace; null when it cannot be read.
        /// </summary>
        public static string? GetFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetFile " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Full paths of the files of a directory; empty when it cannot be read.
        /// </summary>
        public static string[] GetFiles(string path)
        {
            try
            {
                return Directory.Exists(path) ? Directory.GetFiles(path) : Array.Empty<string>();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetFiles " + path + ": " + ex.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Directories whose full path starts with the given path, e.g. "/sys/class/power_supply/BAT" gives BAT0, BAT1.
        /// </summary>
        public static string[] GetDirectory(string pathStart)
        {
            try
            {
                var parent = Path.GetDirectoryName(pathStart);
                if (parent == null || !Directory.Exists(parent))
                {
                    return Array.Empty<string>();
                }
                return Directory.GetDirectories(parent, Path.GetFileName(pathStart) + "*").OrderBy(y => y).ToArray();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetDirectory " + pathStart + ": " + ex.Message);
                return Array.Empty<string>();
            }
        }

        #endregion

        #region stores

        private static string StorePath(string name)
        {
            return Path.Combine(StoreFolder, name);
        }

        /// <summary>
        /// All values of a store; null when the store does not exist.
        /// </summary>
        public static Dictionary<string, string>? GetKeys(string name)
        {
            lock (_storeLock)
            {
                var path = StorePath(name);
                if (!File.Exists(path))
                {
                    return null;
                }
                var values = new Dictionary<string, string>();
                foreach (var line in File.ReadAllLines(path))
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
                return values;
            }
        }

        public static string? GetFromFileValue(string name, string key)
        {
            var values = GetKeys(name);
            return values != null && values.TryGetValue(key, out var value) ? value : null;
        }

        public static bool SetIntoFile(string name, string key, string value)
        {
            return SetDictionaryIntoFile(name, new Dictionary<string, string>() { { key, value } });
        }

        /// <summary>
        /// Writes the values into the store, keeping the others it holds.
        /// </summary>
        public static bool SetDictionaryIntoFile(string name, Dictionary<string, string> values)
        {
            try
            {
                lock (_storeLock)
                {
                    var all = GetKeys(name) ?? new Dictionary<string, string>();
                    foreach (var pair in values)
                    {
                        all[pair.Key] = pair.Value;
                    }
                    Write(name, all);
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("SetDictionaryIntoFile " + name + ": " + ex.Message);
                return false;
            }
        }

        public static bool RemoveData(string name, string key)
        {
            try
            {
                lock (_storeLock)
                {
                    var all = GetKeys(name);
                    if (all != null && all.Remove(key))
                    {
                        Write(name, all);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("RemoveData " + name + ": " + ex.Message);
                return false;
            }
        }

        public static bool RemoveFile(string name)
        {
            try
            {
                lock (_storeLock)
                {
                    File.Delete(StorePath(name));
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("RemoveFile " + name + ": " + ex.Message);
                return false;
            }
        }

        private static void Write(string name, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(StoreFolder);
            File.WriteAllLines(StorePath(name), values.Select(y => y.Key + "=" + y.Value));
        }

        #endregion

        #region reseller values

        /// <summary>
        /// Store values of the given ids, under the value names of the Windows registry.
        /// </summary>
        public static Dictionary<string, string> TransformKeys(Dictionary<DeviceResellerBackupEnum, Guid> guids)
        {
            return guids.ToDictionary(y => _keyNames[y.Key], y => y.Value.ToString());
        }

        /// <summary>
        /// Store values of a reseller; ids that are empty are left out, so stored ones are kept.
        /// </summary>
        public static Dictionary<string, string> DetransformResseller(Reseller reseller)
        {
            var values = new Dictionary<string, string>();
            if (reseller.DeviceId != Guid.Empty) values["HardwareGuid"] = reseller.DeviceId.ToString();
            if (reseller.ResellerId != null && reseller.ResellerId != Guid.Empty) values["ResellerGuid"] = reseller.ResellerId.ToString();
            if (reseller.CustomerId != null) values["CustomerGuid"] = reseller.CustomerId.ToString();
            if (reseller.GroupId != null) values["GroupGuid"] = reseller.GroupId.ToString();
            if (reseller.MandantId != null) values["MandantGuid"] = reseller.MandantId.ToString();
            if (reseller.LicenseGuid != Guid.Empty) values["DeviceLicenseId"] = reseller.LicenseGuid.ToString();
            if (reseller.OrderId != Guid.Empty) values["OrderGuid"] = reseller.OrderId.ToString();
            if (reseller.AssignmentId != null) values["AssignmentId"] = reseller.AssignmentId;
            if (reseller.DeviceType != null) values["DeviceType"] = reseller.DeviceType.ToString();
            if (reseller.AutoLicense != null) values["AutoLicense"] = reseller.AutoLicense.ToString();
            if (reseller.AutoAutomateIt != null) values["AutoAutomateIt"] = reseller.AutoAutomateIt.ToString();
            if (reseller.ModeType != null) values["ModeType"] = reseller.ModeType.ToString();
            if (reseller.PManagement != null) values["PManagement"] = reseller.PManagement.ToString();
            return values;
        }

        /// <summary>
        /// The reseller the store values describe.
        /// </summary>
        public static Reseller TransformReseller(Dictionary<string, string> values)
        {
            var reseller = new Reseller();
            reseller.DeviceId = GetGuid(values, "HardwareGuid") ?? Guid.Empty;
            reseller.ResellerId = GetGuid(values, "ResellerGuid");
            reseller.CustomerId = GetGuid(values, "CustomerGuid");
            reseller.GroupId = GetGuid(values, "GroupGuid");
            reseller.MandantId = GetGuid(values, "MandantGuid");
            reseller.LicenseGuid = GetGuid(values, "DeviceLicenseId") ?? Guid.Empty;
            reseller.OrderId = GetGuid(values, "OrderGuid") ?? Guid.Empty;
            reseller.AssignmentId = values.TryGetValue("AssignmentId", out var assignment) ? assignment : null;
            reseller.DeviceType = values.TryGetValue("DeviceType", out var type) && int.TryParse(type, out var typeValue) ? typeValue : null;
            reseller.AutoLicense = values.TryGetValue("AutoLicense", out var license) && bool.TryParse(license, out var licenseValue) ? licenseValue : null;
            reseller.AutoAutomateIt = values.TryGetValue("AutoAutomateIt", out var automate) && bool.TryParse(automate, out var automateValue) ? automateValue : null;
            reseller.ModeType = values.TryGetValue("ModeType", out var mode) && int.TryParse(mode, out var modeValue) ? modeValue : null;
            reseller.PManagement = values.TryGetValue("PManagement", out var pm) && bool.TryParse(pm, out var pmValue) ? pmValue : null;
            return reseller;
        }

        private static Guid? GetGuid(Dictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out var value) && Guid.TryParse(value, out var guid) ? guid : null;
        }

        /// <summary>
        /// Serial numbers as lsblk prints them, without padding and blank entries.
        /// </summary>
        public static string[] Retransform(List<string> serials)
        {
            return serials.Select(y => y.Trim()).Where(y => !string.IsNullOrEmpty(y)).ToArray();
        }

        #endregion
    }
}
