/*
 * Keeps a baseline of this machine's hardware (RAM size, disks, GPUs, OS release id) and of
 * installed programs read from the two registry Uninstall keys. Both baselines are persisted as
 * XML at the GlobalData paths, and differences are reported as change-history items through
 * GlobalData.Connection. Init must run first: it loads each baseline from disk, or scans the
 * machine and writes a new file when the file is missing or unreadable, and it publishes the
 * software list to GlobalData and to the connection as DTOs. The CheckFor… methods rescan,
 * normalize old and new data, match entries by key, emit Added, Deleted or Changed items and
 * replace the baseline. Program versions come from a fallback chain over registry values and the
 * version resource of an executable found through the uninstall entry.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// All instance state lives in the HardwareInfo and SoftwareDataList baselines plus the
    /// semaphores and the Checking flag; every check method reads and then replaces these same
    /// baselines.
    /// </summary>
    public class DeviceChangesController
    {
        /// <summary>
        /// Most failures in this class are caught and written here rather than thrown, so the log
        /// is often the only trace of a failed scan, load or save.
        /// </summary>
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Starts and ends at one slot. CheckForHardwareChanges tries it with a zero timeout, so at
        /// most one hardware check runs and a second caller returns immediately instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim _hardwareChangeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Separate from the hardware lock, so a hardware check and a software check can run at the
        /// same time while two software checks cannot.
        /// </summary>
        private readonly SemaphoreSlim _softwareChangeLock = new SemaphoreSlim(1, 1);

        public DeviceChangesController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Hardware baseline. It stays null after Init if the XML file existed but could not be
        /// read; CheckForHardwareChanges then adopts its next scan as the baseline without
        /// reporting anything.
        /// </summary>
        HardwareData HardwareInfo { get; set; }
        /// <summary>
        /// Software baseline. A failed LoadSoftwareData sets it to null, which GetLocalSoftwareData
        /// and CheckForSoftwareChanges treat as no baseline yet. After a current check it holds the
        /// normalized list, which keeps only RegKeyName, DisplayName, DisplayVersion and
        /// InstallDate.
        /// </summary>
        List<SoftwareData> SoftwareDataList { get; set; }


        Timer _softwareChangesTimer { get; set; }

        /// <summary>
        /// Reentrancy flag used only by CheckForSoftwareChanges_Old; it is a plain bool, not a
        /// lock.
        /// </summary>
        bool Checking { get; set; }
        /// <summary>
        /// Set by Init once both baselines have been loaded or scanned.
        /// </summary>
        public bool Initialized { get; set; }


        /// <summary>
        /// Hardware first, then software. The software step also publishes the list to GlobalData
        /// and sends DTOs through GlobalData.Connection, so that connection must be usable before
        /// Init runs. Returns true whenever it completes; inner load and save failures are only
        /// logged.
        /// </summary>
        public bool Init()
        {
            GetLocalHardwareData();
            GetLocalSoftwareData();
            Initialized = true;
            return true;
        }


        /// <summary>
        /// An existing file is taken as the baseline without rescanning, so hardware changed while
        /// the agent was not running shows up at the first check. If the file exists but fails to
        /// deserialize, HardwareInfo keeps its previous value (null on first start) and no rescan
        /// happens here.
        /// </summary>
        private void GetLocalHardwareData()
        {
            if (File.Exists(GlobalData.PATH_AGENT_HARDWARE))
            {
                LoadHardwareData();
            }
            else
            {
                // Without a file the fresh snapshot becomes the baseline and is written at once,
                // so the next start can load it.
                this.HardwareInfo = GetHardwareInfo();
                SaveHardwareData();
            }
        }


        /// <summary>
        /// Loads the list, falls back to a registry scan when the file is missing or
        /// LoadSoftwareData nulled the list after a read error, and writes the rebuilt file so
        /// later starts can load it.
        /// </summary>
        private void GetLocalSoftwareData()
        {
            if (File.Exists(GlobalData.PATH_AGENT_SOFTWARE))
            {
                LoadSoftwareData();
                if (SoftwareDataList == null)
                {
                    // Reached when the file exists but could not be read; the rescan overwrites
                    // the unreadable file.
                    SoftwareDataList = GetSoftwareDataRegistry();
                    SaveSoftwareData();
                }
            }
            else
            {
                SoftwareDataList = GetSoftwareDataRegistry();
                SaveSoftwareData();
            }

            // GlobalData gets the same list instance, so every later replacement of
            // SoftwareDataList has to be republished, as the check methods do.
            GlobalData.SoftwareDataList = this.SoftwareDataList;


            // DTOs are sent on every Init, even when the list came unchanged from the file.
            UpdateSoftwareDataDtos(this.SoftwareDataList);
        }


        /// <summary>
        /// Turns each entry into a DTO tagged with GlobalData.DeviceId and passes the whole batch
        /// to InsertDeviceSofwareData in one call. Entries whose DisplayName is exactly "Unknown"
        /// are left out; this test is case-sensitive, unlike ShouldIgnoreSoftware.
        /// </summary>
        public void UpdateSoftwareDataDtos(List<SoftwareData> SoftwareDataList)
        {
            List<SoftwareDataDto> dtos = new List<SoftwareDataDto>();
            foreach (SoftwareData sdata in SoftwareDataList)
            {
                SoftwareDataDto dto = new SoftwareDataDto();
                dto.DeviceId = GlobalData.DeviceId;
                dto.Name = sdata.DisplayName;
                if (sdata.DisplayName != "Unknown")
                {
                    // When DisplayVersion is null the DTO is still added, with its version fields
                    // left at their defaults.
                    if (sdata.DisplayVersion != null)
                    {
                        try
                        {
                            string[] sversion = sdata.DisplayVersion.Split(" / ")[0].Trim().Split(".");
                            if (sversion != null)
                            {
                                // Versions with fewer than three parts, such as "5.1", set no
                                // version fields at all.
                                if (sversion.Length >= 3)
                                {
                                    // A non-numeric or too-large part makes Convert.ToInt32 throw.
                                    // The empty catch still keeps the DTO, so fields assigned
                                    // before the failing part stay set: "7.x.1" leaves Major 7 and
                                    // nothing else.
                                    dto.MajorVersion = Convert.ToInt32(sversion[0]);
                                    dto.MinorVersion = Convert.ToInt32(sversion[1]);
                                    dto.BuildVersion = Convert.ToInt32(sversion[2]);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    dtos.Add(dto);
                }
            }

            // Even an empty batch is passed on, for example when every entry was named "Unknown".
            GlobalData.Connection.InsertDeviceSofwareData(dtos);
        }










        public void CheckWindowsUpdates()
        {

        }


        /// <summary>
        /// The WOW6432Node entries come first and the other Uninstall key second. The check methods
        /// keep the first entry per key, so when both keys hold the same subkey name the
        /// WOW6432Node entry wins.
        /// </summary>
        public List<SoftwareData> GetSoftwareDataRegistry()
        {
            List<SoftwareData> SoftwareDataList = new List<SoftwareData>();
            SoftwareDataList.AddRange(GetSoftwareData32BitRegistry());
            SoftwareDataList.AddRange(GetSoftwareData64BitRegistry());
            return SoftwareDataList;
        }

        /// <summary>
        /// Reads HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall and builds one
        /// SoftwareData per subkey, flagged Is64Bit = true. A failure to open the parent key is
        /// logged and yields an empty list, while a failure to enumerate subkey names returns null.
        /// Errors on a single subkey are logged, and only that entry is skipped.
        /// </summary>
        public List<SoftwareData> GetSoftwareData64BitRegistry()
        {
            List<SoftwareData> SoftwareDataList = new List<SoftwareData>();

            string subkey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            RegistryKey localMachine = null;
            try
            {
                // OpenSubKey returns null when the key is absent; that also leads to the empty
                // list returned at the end.
                localMachine = Registry.LocalMachine.OpenSubKey(subkey);
            }
            catch (Exception exc)
            {
                _logger.LogError("GetLocalSoftwareData opensubkey: " + exc.Message);
            }
            if (localMachine != null)
            {
                string[] names = null;

                try
                {
                    // The subkey names are the registry's own identifiers of the installed
                    // programs, and each becomes one entry's RegKeyName.
                    names = localMachine.GetSubKeyNames();
                }
                catch (Exception)
                {
                    return null;
                }
                List<SoftwareData> softwareDataList = new List<SoftwareData>();

                for (int i = 0; i < names.Length; i++)
                {
                    try
                    {
                        SoftwareData softwareData = new SoftwareData();

                        // OpenSubKey returns null for a subkey removed between enumeration and
                        // opening; such names are skipped without a log entry.
                        RegistryKey subKey = localMachine.OpenSubKey(names[i]);

                        if (subKey != null)
                        {
                            // The subkey name, not the display name, is the primary identity
                            // GetSoftwareKey uses when matching one scan against the next.
                            softwareData.RegKeyName = names[i];

                            //HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\App

                            var FName = subKey.GetValue("InstallDate");
                            // InstallDate can come back as an int when stored as a DWORD, or as
                            // text; both are brought to an int before the format check, and text
                            // that is not an integer is logged and skipped.
                            if (FName != null)
                            {
                                bool parseerror = false;
                                try
                                {
                                    int installDate;

                                    if (FName is int)
                                    {
                                        installDate = (int)FName;
                                    }
                                    else if (!int.TryParse(FName.ToString(), out installDate))
                                    {
                                        _logger.LogError("InstallDate konnte nicht in einen int konvertiert werden.");
                                        parseerror = true;
                                    }

                                    if (!parseerror)
                                    {
                                        // Only eight-digit values are read as yyyyMMdd; any other
                                        // length is skipped without a log entry.
                                        string dateString = installDate.ToString();

                                        // Prüfen, ob der String im Format "yyyyMMdd" ist
                                        if (dateString.Length == 8)
                                        {
                                            try
                                            {
                                                // Extrahieren von Jahr, Monat und Tag
                                                int year = int.Parse(dateString.Substring(0, 4));
                                                // Digits one to four are the year, five and six the
                                                // month, seven and eight the day. An out-of-range
                                                // month or day makes the DateTime constructor throw,
                                                // and that is logged.
                                                int month = int.Parse(dateString.Substring(4, 2));
                                                int day = int.Parse(dateString.Substring(6, 2));

                                                // UnixEpochsSeconds berechnen
                                                DateTimeOffset dateTimeOffset = new DateTimeOffset(new DateTime(year, month, day));
                                                // The DateTime has unspecified kind, so the
                                                // DateTimeOffset takes the machine's local offset
                                                // and the seconds count from local midnight of that
                                                // day.
                                                long unixEpochsSeconds = dateTimeOffset.ToUnixTimeSeconds();
                                            }
                                            catch (Exception exc)
                                            {
                                                _logger.LogError("ParseRegistryDateString: " + exc);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }


                            // A missing DisplayName becomes "Unknown", the marker
                            // UpdateSoftwareDataDtos and ShouldIgnoreSoftware use to drop the
                            // entry.
                            FName = subKey.GetValue("DisplayName");
                            if (FName != null)
                            {
                                softwareData.DisplayName = FName.ToString();
                            }
                            else
                            {
                                softwareData.DisplayName = "Unknown";
                            }


                            // Runs the version fallback chain, which may probe the file system for
                            // an executable when the registry has no usable version.
                            softwareData.DisplayVersion = GetBestSoftwareVersionFromRegistry(subKey);

                            var publisher = subKey.GetValue("Publisher");
                            if (publisher != null)
                            {
                                // The publisher is appended to the version text, giving for
                                // example "5.1 / Vendor". The version comparisons in the checks
                                // therefore also treat a publisher change as a changed version,
                                // and UpdateSoftwareDataDtos splits on " / " to parse only the
                                // number part.
                                softwareData.DisplayVersion = softwareData.DisplayVersion + " / " + publisher.ToString();
                            }

                            // Marks entries from this key. NormalizeSoftwareList does not copy the
                            // flag, so it is gone from the baseline after the first current check.
                            softwareData.Is64Bit = true;

                            SoftwareDataList.Add(softwareData);
                        }
                    }
                    catch (Exception exc)
                    {
                        _logger.LogError("GetSoftwareDataRegistry: " + exc);
                    }
                }
            }


            return SoftwareDataList;
        }


        /// <summary>
        /// Same procedure as GetSoftwareData64BitRegistry, applied to the WOW6432Node Uninstall key
        /// and with Is64Bit = false. The per-entry steps and their edge cases are the same,
        /// including null when subkey names cannot be read.
        /// </summary>
        public List<SoftwareData> GetSoftwareData32BitRegistry()
        {
            List<SoftwareData> SoftwareDataList = new List<SoftwareData>();

            string subkey = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            RegistryKey localMachine = null;

            try
            {
                localMachine = Registry.LocalMachine.OpenSubKey(subkey);
            }
            catch (Exception exc)
            {
                _logger.LogError("GetLocalSoftwareData opensubkey: " + exc.Message);
            }
            if (localMachine != null)
            {
                string[] names = null;

                try
                {
                    names = localMachine.GetSubKeyNames();
                }
                catch (Exception)
                {
                    return null;
                }


                for (int i = 0; i < names.Length; i++)
                {
                    try
                    {
                        SoftwareData softwareData = new SoftwareData();

                        RegistryKey subKey = localMachine.OpenSubKey(names[i]);

                        if (subKey != null)
                        {
                            softwareData.RegKeyName = names[i];


                            var FName = subKey.GetValue("InstallDate");
                            if (FName != null)
                            {
                                bool parseerror = false;
                                try
                                {
                                    int installDate;

                                    if (FName is int)
                                    {
                                        installDate = (int)FName;
                                    }
                                    else if (!int.TryParse(FName.ToString(), out installDate))
                                    {
                                        _logger.LogError("InstallDate konnte nicht in einen int konvertiert werden.");
                                        parseerror = true;
                                    }

                                    if (!parseerror)
                                    {
                                        string dateString = installDate.ToString();

                                        // Prüfen, ob der String im Format "yyyyMMdd" ist
                                        if (dateString.Length == 8)
                                        {
                                            try
                                            {
                                                // Extrahieren von Jahr, Monat und Tag
                                                int year = int.Parse(dateString.Substring(0, 4));
                                                int month = int.Parse(dateString.Substring(4, 2));
                                                int day = int.Parse(dateString.Substring(6, 2));

                                                // UnixEpochsSeconds berechnen
                                                DateTimeOffset dateTimeOffset = new DateTimeOffset(new DateTime(year, month, day));
                                                long unixEpochsSeconds = dateTimeOffset.ToUnixTimeSeconds();
                                            }
                                            catch (Exception exc)
                                            {
                                                _logger.LogError("ParseRegistryDateString: " + exc);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }



                            // A missing DisplayName again becomes "Unknown", so entries from both
                            // keys are filtered alike later on.
                            FName = subKey.GetValue("DisplayName");
                            if (FName != null)
                            {
                                softwareData.DisplayName = FName.ToString();
                            }
                            else
                            {
                                softwareData.DisplayName = "Unknown";
                            }


                            softwareData.DisplayVersion = GetBestSoftwareVersionFromRegistry(subKey);

                            var publisher = subKey.GetValue("Publisher");
                            if (publisher != null)
                            {
                                // The same " / publisher" suffix as in the other scan, so entries
                                // from both keys compare the same way.
                                softwareData.DisplayVersion = softwareData.DisplayVersion + " / " + publisher.ToString();
                            }

                            // Distinguishes these entries only until normalization drops the flag.
                            softwareData.Is64Bit = false;
                            SoftwareDataList.Add(softwareData);
                        }
                    }
                    catch (Exception exc)
                    {
                        _logger.LogError("GetSoftwareDataRegistry: " + exc);
                    }
                }
            }


            return SoftwareDataList;
        }





        private string GetBestSoftwareVersionFromRegistry(RegistryKey subKey)
        {
            string registryVersion = GetRegistryStringValue(subKey, "DisplayVersion");
            if (IsUsefulSoftwareVersion(registryVersion))
            {
                return registryVersion;
            }

            string quietRegistryVersion = GetRegistryStringValue(subKey, "QuietDisplayVersion");
            if (IsUsefulSoftwareVersion(quietRegistryVersion))
            {
                return quietRegistryVersion;
            }

            // The file system is touched only from here on, so entries with a usable registry
            // version never probe for an executable.
            string exePath = TryGetExecutablePathFromRegistry(subKey);

            if (!string.IsNullOrWhiteSpace(exePath))
            {
                // FileVersion is preferred over ProductVersion because it is checked first.
                string fileVersion = TryGetFileVersion(exePath);
                if (IsUsefulSoftwareVersion(fileVersion))
                {
                    return fileVersion;
                }

                // ProductVersion is tried only when FileVersion was blank or a placeholder.
                string productVersion = TryGetProductVersion(exePath);
                if (IsUsefulSoftwareVersion(productVersion))
                {
                    return productVersion;
                }
            }

            if (!string.IsNullOrWhiteSpace(registryVersion))
            {
                return registryVersion;
            }

            return "Unknown";
        }

        /// <summary>
        /// Missing values and read errors both become an empty string, so callers need only
        /// IsNullOrWhiteSpace checks. Non-string values such as DWORDs come back as their ToString
        /// text, trimmed.
        /// </summary>
        private string GetRegistryStringValue(RegistryKey subKey, string valueName)
        {
            try
            {
                object value = subKey.GetValue(valueName);
                if (value == null)
                {
                    return string.Empty;
                }

                return value.ToString()?.Trim() ?? string.Empty;
            }
            catch (Exception exc)
            {
                _logger.LogError("GetRegistryStringValue " + valueName + ": " + exc);
                return string.Empty;
            }
        }

        private static bool IsUsefulSoftwareVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            string cleaned = version.Trim();

            if (cleaned.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Platzhalter/Fake-Versionen rausfiltern
            if (cleaned.Equals("1.0.0.0", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (cleaned.Equals("1.0.0", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (cleaned.Equals("0.0.0.0", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Tries three sources in order and returns the first path that exists on disk:
        /// DisplayIcon, UninstallString, then a search of InstallLocation. An empty result means
        /// none exists. File.Exists returns false for an empty path, so an empty extraction falls
        /// through to the next source.
        /// </summary>
        private string TryGetExecutablePathFromRegistry(RegistryKey subKey)
        {
            // 1) DisplayIcon ist oft direkt die exe
            string displayIcon = ExtractExePath(GetRegistryStringValue(subKey, "DisplayIcon"));
            // DisplayIcon often looks like "C:\App\app.exe,0"; ExtractExePath cuts after ".exe",
            // leaving "C:\App\app.exe".
            if (File.Exists(displayIcon))
            {
                return displayIcon;
            }

            // 2) UninstallString enthält oft den Installer, aber nicht selten auch "-install"/"/StartMenu" o.ä.
            // Hier nur extrahieren, dann prüfen ob die exe existiert (dann finden wir evtl. genau die richtige Start-exe)
            string uninstall = ExtractExePath(GetRegistryStringValue(subKey, "UninstallString"));
            // Only existence is checked, so when the uninstall command names an uninstaller, that
            // file's version is the one reported.
            if (File.Exists(uninstall))
            {
                return uninstall;
            }

            // 3) InstallLocation -> nach Haupt-exe suchen
            string installLocation = GetRegistryStringValue(subKey, "InstallLocation");
            // InstallLocation is the last resort because it needs a directory listing and a guess
            // about which file is the program.
            string found = TryFindMainExeInInstallLocation(installLocation);
            if (File.Exists(found))
            {
                return found;
            }

            return string.Empty;
        }

        /// <summary>
        /// Pulls a file path out of a registry command or icon string without checking that it
        /// exists. In quoted form, the text between the first pair of quotes is returned whatever
        /// its extension. In unquoted form, everything up to and including the first ".exe" is
        /// returned, so spaces survive: C:\Program Files\App\app.exe -x gives C:\Program
        /// Files\App\app.exe. Anything else gives an empty string.
        /// </summary>
        private static string ExtractExePath(string rawValue)
        {
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return string.Empty;
            }

            string value = rawValue.Trim();

            // Variante 1: "C:\Pfad\App.exe" 
            if (value.StartsWith("\""))
            {
                int endQuote = value.IndexOf('"', 1);
                // endQuote > 1 rejects an empty pair and an unclosed quote, where IndexOf gives
                // -1. Both fall through to the ".exe" search on the whole value, leading quote
                // included.
                if (endQuote > 1)
                {
                    string quoted = value.Substring(1, endQuote - 1);
                    return quoted;
                }
            }

            // Variante 2: C:\Pfad\App.exe -arg1 -arg2
            int exeIndex = value.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            // exeIndex > 0 also rejects a value that begins with ".exe".
            if (exeIndex > 0)
            {
                string candidate = value.Substring(0, exeIndex + 4);
                return candidate.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists only the top level of InstallLocation for *.exe files and picks one. Files
        /// accepted by IsLikelyMainExecutable come before the rest, and within each group the
        /// largest file wins. The name hint is the folder's last segment, so C:\Tools\Foo gives
        /// "Foo"; with a trailing backslash Path.GetFileName returns an empty string, and only the
        /// keyword filter and the sizes decide.
        /// </summary>
        private string TryFindMainExeInInstallLocation(string installLocation)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(installLocation))
                {
                    return string.Empty;
                }

                string dir = installLocation.Trim();
                // Removes surrounding quotes so a quoted value still names the directory.
                dir = dir.Trim('"');

                if (!Directory.Exists(dir))
                {
                    return string.Empty;
                }

                // Subfolders are not searched, so a program whose executable sits deeper gets no
                // candidate and the result is empty.
                string[] exeFiles = Directory.GetFiles(dir, "*.exe", SearchOption.TopDirectoryOnly);
                if (exeFiles == null || exeFiles.Length == 0)
                {
                    return string.Empty;
                }

                // Heuristik: 1) exe mit Produktnamen, 2) groesste exe (meist laeufht Hauptprogramm)
                string displayName = string.Empty;
                try
                {
                    displayName = Path.GetFileName(dir);
                }
                catch
                {
                    // ignore
                }

                // OrderByDescending on a bool sorts true before false, then ThenByDescending on
                // length puts the largest file first. Example with hint "Foo": Foo.exe of 2 MB
                // beats an unmatched unins000.exe of 5 MB, and between two accepted files the
                // bigger one wins.
                string best = exeFiles
                    .OrderByDescending(x => IsLikelyMainExecutable(x, displayName))
                    .ThenByDescending(x => new FileInfo(x).Length)
                    .FirstOrDefault();

                return best ?? string.Empty;
            }
            catch (Exception exc)
            {
                _logger.LogError("TryFindMainExeInInstallLocation: " + exc);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when the file name contains the hint, ignoring case, even if it also holds
        /// an installer keyword. Otherwise it returns false for names containing unins, setup,
        /// install, update, crash or helper, and true for any other name. Example with hint "Foo":
        /// FooSetup.exe is true, setup.exe false, bar.exe true.
        /// </summary>
        private static bool IsLikelyMainExecutable(string exePath, string displayName)
        {
            if (string.IsNullOrWhiteSpace(exePath))
            {
                return false;
            }

            string fileName = Path.GetFileNameWithoutExtension(exePath);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // 1) wenn der Name des Programms im exe-Namen enthalten ist (aus DisplayName z. B. "AnyDesk" -> "AnyDesk.exe")
            if (!string.IsNullOrWhiteSpace(displayName) && fileName.Contains(displayName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // 2) typische Nicht-Main exe Filter sparen wir uns in der Entscheidung, aber bevorzugen Nicht-Installer
            string lower = fileName.ToLowerInvariant();
            if (lower.Contains("unins") || lower.Contains("setup") || lower.Contains("install") ||
                lower.Contains("update") || lower.Contains("crash") || lower.Contains("helper"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the FileVersion resource. A file without version information gives a null
        /// FileVersion, which becomes an empty string that IsUsefulSoftwareVersion rejects.
        /// </summary>
        private string TryGetFileVersion(string exePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                {
                    return string.Empty;
                }

                // Any error from reading the resource, for example an unreadable file, is logged
                // and yields an empty string, so the chain moves on.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(exePath);
                return info.FileVersion?.Trim() ?? string.Empty;
            }
            catch (Exception exc)
            {
                _logger.LogError("TryGetFileVersion: " + exc);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as TryGetFileVersion but reads ProductVersion, the fourth candidate in the chain;
        /// it can differ from FileVersion and may contain non-numeric text.
        /// </summary>
        private string TryGetProductVersion(string exePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                {
                    return string.Empty;
                }

                FileVersionInfo info = FileVersionInfo.GetVersionInfo(exePath);
                return info.ProductVersion?.Trim() ?? string.Empty;
            }
            catch (Exception exc)
            {
                _logger.LogError("TryGetProductVersion: " + exc);
                return string.Empty;
            }
        }

        /// <summary>
        /// Overwrites the software XML file with the current SoftwareDataList. The bool reports
        /// success, but every caller in this class discards it, so a failed save is visible only in
        /// the log.
        /// </summary>
        public bool SaveSoftwareData()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<SoftwareData>));
                using (StreamWriter wr = new StreamWriter(GlobalData.PATH_AGENT_SOFTWARE))
                {
                    xs.Serialize(wr, SoftwareDataList);
                }
                return true;
            }
            catch (Exception exc)
            {
                _logger.LogError("SaveSoftwareData: " + exc);
                return false;
            }
        }



        /// <summary>
        /// Replaces SoftwareDataList with the file content. Any read or format error sets the list
        /// to null, the signal GetLocalSoftwareData and CheckForSoftwareChanges use to rebuild the
        /// baseline from a fresh scan.
        /// </summary>
        public void LoadSoftwareData()
        {
            try
            {
                var xs = new XmlSerializer(typeof(List<SoftwareData>));
                using (StreamReader rd = new StreamReader(GlobalData.PATH_AGENT_SOFTWARE))
                {
                    SoftwareDataList = (List<SoftwareData>)xs.Deserialize(rd);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("LoadSofwareData: " + exc);
                SoftwareDataList = null;
            }
        }



        /// <summary>
        /// Writes HardwareInfo to the hardware XML path, overwriting the file. After a current
        /// check this is the normalized baseline, so disks keep only SerialNumber and Model and
        /// GPUs only Name.
        /// </summary>
        public bool SaveHardwareData()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(HardwareData));
                using (StreamWriter wr = new StreamWriter(GlobalData.PATH_AGENT_HARDWARE))
                {
                    xs.Serialize(wr, HardwareInfo);
                    wr.Close();
                    wr.Dispose();

                    return true;
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("SaveHardwareData: " + exc);
                return false;
            }
        }


        /// <summary>
        /// Unlike LoadSoftwareData, a failure here leaves HardwareInfo as it was instead of setting
        /// it to null.
        /// </summary>
        public void LoadHardwareData()
        {
            try
            {
                var xs = new XmlSerializer(typeof(HardwareData));
                using (StreamReader rd = new StreamReader(GlobalData.PATH_AGENT_HARDWARE))
                {
                    HardwareInfo = (HardwareData)xs.Deserialize(rd);
                    rd.Close();
                    rd.Dispose();
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("LoadHardwareData: " + exc);
            }
        }




        /// <summary>
        /// Takes a fresh snapshot from the hardware helpers and the ReleaseId registry value; the
        /// empty-string default applies when that value is absent. Called on first start and on
        /// every hardware check.
        /// </summary>
        HardwareData GetHardwareInfo()
        {
            HardwareData hardware = new HardwareData
            {
                PhysicalRamSize = PhysicalMemoryHelper.GetMaxPhysicalMemoryAvailability(),
                HardDiscList = HardDiscHelper.GethardDiscs(),
                GPUInfoList = GraphicModuleHelper.GetGraphic(),
                OsVersion = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "")!.ToString(),
            };

            return hardware;
        }


        /// <summary>
        /// Compares a fresh snapshot against the baseline and records the differences. Both sides
        /// go through NormalizeHardware first, so whitespace, blank entries and null lists cannot
        /// show up as changes. Disks are matched by key and GPUs by name, so only additions and
        /// removals are reported, never a changed detail of a matched device.
        /// </summary>
        public async Task CheckForHardwareChanges()
        {
            // WaitAsync(0) returns false at once when another check holds the slot. Returning
            // here, before the try, keeps the finally from releasing a slot this call never took.
            if (!await _hardwareChangeLock.WaitAsync(0))
            {
                return;
            }

            try
            {
                // The snapshot is taken while the slot is held, so two overlapping calls cannot
                // both compare against the same old baseline.
                HardwareData fresh = GetHardwareInfo();
                if (fresh == null)
                {
                    return;
                }

                // With no baseline (first start after a failed load), the normalized snapshot is
                // adopted and saved without reporting anything.
                if (HardwareInfo == null)
                {
                    HardwareInfo = NormalizeHardware(fresh);
                    _ = SaveHardwareData();
                    return;
                }

                // Normalizing the stored baseline again is harmless after the first check, since
                // the data is already in that form.
                HardwareData old = NormalizeHardware(HardwareInfo);
                HardwareData current = NormalizeHardware(fresh);

                List<DeviceChangeHistoryItem> changeItems = new List<DeviceChangeHistoryItem>();

                // Compared trimmed and case-insensitively, so the same release id with different
                // case or trailing spaces is not a change.
                if (!string.Equals(old.OsVersion, current.OsVersion, StringComparison.OrdinalIgnoreCase))
                {
                    changeItems.Add(new DeviceChangeHistoryItem
                    {
                        HistoryItemChangeType = HistoryItemChangeType.Changed,
                        HistoryItemType = HistoryItemType.Software,
                        VersionInfo = current.OsVersion ?? string.Empty,
                        Annotation = "OS Version",
                        InsertDate = DateTimeOffset.UtcNow
                    });
                }

                // Any difference in the raw size counts. The annotation shows the new size divided
                // by 1024 three times, so 17179869184 gives "RAM 16 GB".
                if (old.PhysicalRamSize != current.PhysicalRamSize)
                {
                    changeItems.Add(new DeviceChangeHistoryItem
                    {
                        HistoryItemChangeType = HistoryItemChangeType.Changed,
                        HistoryItemType = HistoryItemType.Hardware,
                        VersionInfo = string.Empty,
                        Annotation = "RAM " + (current.PhysicalRamSize / 1024 / 1024 / 1024) + " GB",
                        InsertDate = DateTimeOffset.UtcNow
                    });
                }

                // Disks are keyed by serial when present, otherwise by model. GroupBy with First
                // keeps one disk per key, so two serial-less disks of the same model count as one,
                // and adding a second such disk is not reported.
                Dictionary<string, HardDisc> oldDisks = old.HardDiscList
                    .GroupBy(GetHardDiskKey)
                    .ToDictionary(g => g.Key, g => g.First());

                Dictionary<string, HardDisc> newDisks = current.HardDiscList
                    .GroupBy(GetHardDiskKey)
                    .ToDictionary(g => g.Key, g => g.First());

                // Keys missing from the new scan are reported as Deleted, annotated with the old
                // disk's model.
                foreach (KeyValuePair<string, HardDisc> oldPair in oldDisks)
                {
                    if (!newDisks.ContainsKey(oldPair.Key))
                    {
                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Deleted,
                            HistoryItemType = HistoryItemType.Hardware,
                            VersionInfo = string.Empty,
                            Annotation = oldPair.Value.Model ?? "Unknown Disk",
                            InsertDate = DateTimeOffset.UtcNow
                        });
                    }
                }

                // Keys missing from the old baseline are reported as Added, annotated with the new
                // disk's model.
                foreach (KeyValuePair<string, HardDisc> newPair in newDisks)
                {
                    if (!oldDisks.ContainsKey(newPair.Key))
                    {
                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Added,
                            HistoryItemType = HistoryItemType.Hardware,
                            VersionInfo = string.Empty,
                            Annotation = newPair.Value.Model ?? "Unknown Disk",
                            InsertDate = DateTimeOffset.UtcNow
                        });
                    }
                }

                // GPUs are keyed by trimmed name and the dictionary compares case-sensitively. Two
                // identical adapters collapse into one, and a changed name string shows up as one
                // Deleted plus one Added item.
                Dictionary<string, GraphicModule> oldGpus = old.GPUInfoList
                    .GroupBy(GetGpuKey)
                    .ToDictionary(g => g.Key, g => g.First());

                Dictionary<string, GraphicModule> newGpus = current.GPUInfoList
                    .GroupBy(GetGpuKey)
                    .ToDictionary(g => g.Key, g => g.First());

                foreach (KeyValuePair<string, GraphicModule> oldPair in oldGpus)
                {
                    if (!newGpus.ContainsKey(oldPair.Key))
                    {
                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Deleted,
                            HistoryItemType = HistoryItemType.Hardware,
                            VersionInfo = string.Empty,
                            Annotation = oldPair.Value.Name ?? "Unknown GPU",
                            InsertDate = DateTimeOffset.UtcNow
                        });
                    }
                }

                foreach (KeyValuePair<string, GraphicModule> newPair in newGpus)
                {
                    if (!oldGpus.ContainsKey(newPair.Key))
                    {
                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Added,
                            HistoryItemType = HistoryItemType.Hardware,
                            VersionInfo = string.Empty,
                            Annotation = newPair.Value.Name ?? "Unknown GPU",
                            InsertDate = DateTimeOffset.UtcNow
                        });
                    }
                }

                // Drops items that are identical in type, change kind, annotation and version. For
                // example, two removed disks with different serials but the same model produce
                // only one Deleted item.
                changeItems = changeItems
                    .GroupBy(x => $"{x.HistoryItemType}|{x.HistoryItemChangeType}|{Normalize(x.Annotation)}|{Normalize(x.VersionInfo)}")
                    .Select(g => g.First())
                    .ToList();

                if (changeItems.Count > 0)
                {
                    // The result is discarded and not awaited, so whether the insert succeeded is
                    // not checked here.
                    _ = GlobalData.Connection.InsertDeviceChangeHistory(changeItems);
                }

                // The baseline is replaced after every completed check, even without changes, so
                // from the first check on the saved file holds the normalized form.
                HardwareInfo = current;
                _ = SaveHardwareData();
            }
            catch (Exception exc)
            {
                // An exception skips the baseline update, so the same differences are found again
                // on the next check.
                _logger.LogError("CheckForHardwareChanges: {exception}", exc);
            }
            finally
            {
                // Runs after every path inside the try, including the early returns, so the slot
                // is never left taken.
                _hardwareChangeLock.Release();
            }
        }



        /// <summary>
        /// Software counterpart of the hardware check: rescans both Uninstall keys, normalizes the
        /// old and new lists, matches them by GetSoftwareKey and reports Deleted, Changed and Added
        /// items, then replaces the baseline. A null or empty scan returns without touching the
        /// baseline, so a failed registry read cannot turn every program into a deletion.
        /// </summary>
        public async Task CheckForSoftwareChanges()
        {
            if (!await _softwareChangeLock.WaitAsync(0))
            {
                return;
            }

            try
            {
                // Can be slow, because entries without a usable registry version are looked up on
                // disk; the semaphore keeps a second caller from starting a parallel scan
                // meanwhile.
                List<SoftwareData> currentRaw = GetSoftwareDataRegistry();
                if (currentRaw == null || currentRaw.Count == 0)
                {
                    return;
                }

                // With no baseline (first run or a failed load), the scan is adopted, published
                // and saved without reporting changes.
                if (SoftwareDataList == null)
                {
                    SoftwareDataList = NormalizeSoftwareList(currentRaw);
                    GlobalData.SoftwareDataList = SoftwareDataList;
                    _ = SaveSoftwareData();
                    return;
                }

                // Both lists pass the ignore rules. An entry whose name turns into "Unknown" drops
                // out of newList and is therefore reported as Deleted under its old name, if the
                // old entry was not itself ignored.
                List<SoftwareData> oldList = NormalizeSoftwareList(SoftwareDataList);
                List<SoftwareData> newList = NormalizeSoftwareList(currentRaw);

                // Keyed by registry subkey name when present, otherwise by display name. A subkey
                // name found under both Uninstall keys becomes one key, and First keeps the
                // WOW6432Node entry because that list is scanned first.
                Dictionary<string, SoftwareData> oldMap = oldList
                    .GroupBy(GetSoftwareKey)
                    .ToDictionary(g => g.Key, g => g.First());

                Dictionary<string, SoftwareData> newMap = newList
                    .GroupBy(GetSoftwareKey)
                    .ToDictionary(g => g.Key, g => g.First());

                List<DeviceChangeHistoryItem> changeItems = new List<DeviceChangeHistoryItem>();

                // 1. deleted / changed
                foreach (KeyValuePair<string, SoftwareData> oldPair in oldMap)
                {
                    // TryGetValue both tests presence and fetches the new entry used by the
                    // version comparison below.
                    if (!newMap.TryGetValue(oldPair.Key, out SoftwareData newFound))
                    {
                        // Ignoranzregel vor dem Speichern
                        if (ShouldIgnoreSoftware(oldPair.Value.DisplayName, oldPair.Value.DisplayVersion))
                        {
                            continue;
                        }

                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Deleted,
                            HistoryItemType = HistoryItemType.Software,
                            InsertDate = DateTimeOffset.UtcNow,
                            Annotation = oldPair.Value.DisplayName,
                            VersionInfo = oldPair.Value.DisplayVersion
                        });

                        continue;
                    }

                    // 2. changed
                    if (!string.Equals(Normalize(oldPair.Value.DisplayVersion), Normalize(newFound.DisplayVersion), StringComparison.OrdinalIgnoreCase))
                    {
                        // Ignoranzregel vor dem Speichern
                        if (ShouldIgnoreSoftware(newFound.DisplayName, newFound.DisplayVersion))
                        {
                            continue;
                        }

                        // Version texts are compared trimmed and ignoring case. Since they include
                        // the publisher suffix, "5.1 / A" to "5.2 / A" and "5.1 / A" to "5.1 / B"
                        // both count as Changed, and the item carries the new text.
                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Changed,
                            HistoryItemType = HistoryItemType.Software,
                            InsertDate = DateTimeOffset.UtcNow,
                            Annotation = newFound.DisplayName,
                            VersionInfo = newFound.DisplayVersion
                        });
                    }
                }

                // 3. added
                foreach (KeyValuePair<string, SoftwareData> newPair in newMap)
                {
                    // Keys present only in the new scan are Added; their InsertDate is the current
                    // time, not the program's install date.
                    if (!oldMap.ContainsKey(newPair.Key))
                    {
                        // Ignoranzregel vor dem Speichern
                        if (ShouldIgnoreSoftware(newPair.Value.DisplayName, newPair.Value.DisplayVersion))
                        {
                            continue;
                        }

                        changeItems.Add(new DeviceChangeHistoryItem
                        {
                            HistoryItemChangeType = HistoryItemChangeType.Added,
                            HistoryItemType = HistoryItemType.Software,
                            InsertDate = DateTimeOffset.UtcNow,
                            Annotation = newPair.Value.DisplayName,
                            VersionInfo = newPair.Value.DisplayVersion
                        });
                    }
                }

                if (changeItems.Count > 0)
                {
                    // Dedup on trimmed fields; this key text is case-sensitive, unlike the version
                    // comparison above.
                    changeItems = changeItems
                        .GroupBy(x => $"{x.HistoryItemType}|{x.HistoryItemChangeType}|{x.Annotation?.Trim()}|{x.VersionInfo?.Trim()}")
                        .Select(g => g.First())
                        .ToList();

                    _ = GlobalData.Connection.InsertDeviceChangeHistory(changeItems);
                }

                // newList is the normalized copy, so the stored baseline loses Is64Bit. GlobalData
                // and the XML file both get this same list.
                SoftwareDataList = newList;
                GlobalData.SoftwareDataList = SoftwareDataList;
                _ = SaveSoftwareData();
            }
            catch (Exception exc)
            {
                // On an exception the baseline stays as it was, so the next check compares against
                // the same old list.
                _logger.LogError("CheckForSoftwareChanges: {exception}", exc);
            }
            finally
            {
                _softwareChangeLock.Release();
            }

            // Reached only after a full pass or a caught exception; the early returns inside the
            // try skip it. The slot is already released, so a new check can start during this
            // delay.
            await Task.Delay(500);
        }

        /// <summary>
        /// Builds a new HardwareData instead of editing the input, so HardwareInfo is never changed
        /// in place. OS text is trimmed, PhysicalRamSize is copied unchanged and null lists become
        /// empty.
        /// </summary>
        private static HardwareData NormalizeHardware(HardwareData hardware)
        {
            HardwareData result = new HardwareData
            {
                OsVersion = Normalize(hardware.OsVersion),
                PhysicalRamSize = hardware.PhysicalRamSize
            };

            // Null disks are dropped, only SerialNumber and Model are copied trimmed, and disks
            // whose serial and model are both blank are removed.
            result.HardDiscList = (hardware.HardDiscList ?? new List<HardDisc>())
                .Where(x => x != null)
                .Select(x => new HardDisc
                {
                    SerialNumber = Normalize(x.SerialNumber),
                    Model = Normalize(x.Model)
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.SerialNumber) || !string.IsNullOrWhiteSpace(x.Model))
                .ToList();

            // Only Name is copied, and GPUs with a blank name are removed.
            result.GPUInfoList = (hardware.GPUInfoList ?? new List<GraphicModule>())
                .Where(x => x != null)
                .Select(x => new GraphicModule
                {
                    Name = Normalize(x.Name)
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .ToList();

            return result;
        }

        /// <summary>
        /// The prefixes keep a serial and a model with the same text apart: serial "X1" gives
        /// "SER:X1", while a serial-less disk of model "X1" gives "MODEL:X1".
        /// </summary>
        private static string GetHardDiskKey(HardDisc disk)
        {
            string serial = Normalize(disk.SerialNumber);
            string model = Normalize(disk.Model);

            if (!string.IsNullOrWhiteSpace(serial))
            {
                return "SER:" + serial;
            }

            return "MODEL:" + model;
        }

        /// <summary>
        /// Trimmed name only; the dictionaries built from it compare case-sensitively.
        /// </summary>
        private static string GetGpuKey(GraphicModule gpu)
        {
            return Normalize(gpu.Name);
        }

        /// <summary>
        /// Filters with ShouldIgnoreSoftware on the raw values, copies trimmed RegKeyName,
        /// DisplayName and DisplayVersion plus InstallDate into new objects, and drops entries with
        /// neither a key name nor a display name. Example: key "{ABC}", name " Foo " and version
        /// "2.0 / Bar " become "{ABC}", "Foo" and "2.0 / Bar".
        /// </summary>
        private static List<SoftwareData> NormalizeSoftwareList(List<SoftwareData> input)
        {
            return input
                .Where(x => x != null)
                .Where(x => !ShouldIgnoreSoftware(x.DisplayName, x.DisplayVersion))
                .Select(x => new SoftwareData
                {
                    RegKeyName = Normalize(x.RegKeyName),
                    DisplayName = Normalize(x.DisplayName),
                    DisplayVersion = Normalize(x.DisplayVersion),
                    InstallDate = x.InstallDate
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.RegKeyName) || !string.IsNullOrWhiteSpace(x.DisplayName))
                .ToList();
        }

        /// <summary>
        /// The REG: and NAME: prefixes stop a display name from matching a registry key name that
        /// happens to be the same text.
        /// </summary>
        private static string GetSoftwareKey(SoftwareData item)
        {
            if (!string.IsNullOrWhiteSpace(item.RegKeyName))
            {
                return "REG:" + item.RegKeyName;
            }

            return "NAME:" + item.DisplayName;
        }


        /// <summary>
        /// Maps null, empty and whitespace-only text to the empty string and trims everything else,
        /// so "  7.1 " gives "7.1" and blank and missing values compare equal.
        /// </summary>
        private static string Normalize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }


        /// <summary>
        /// Ignores entries named "Unknown", entries whose whole version text is "Unknown", and the
        /// one named framework, all compared after trimming and ignoring case. Because the
        /// publisher is appended to the version, "Unknown / Vendor" is not ignored; only entries
        /// with neither a usable version nor a publisher are.
        /// </summary>
        private static bool ShouldIgnoreSoftware(string displayName, string displayVersion)
        {
            string name = Normalize(displayName);
            string version = Normalize(displayVersion);

            if (string.Equals(name, "Unknown", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(version, "Unknown", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(name, "Microsoft .NET Framework 1.1", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }



        /// <summary>
        /// Earlier hardware comparison kept next to the current one. It compares raw data without
        /// normalization, matches disks by exact serial and GPUs by exact name, and does nothing
        /// when there is no baseline. The baseline is replaced and saved only when at least one
        /// change was found.
        /// </summary>
        public void CheckForHardwareChanges_Old()
        {
            try
            {
                HardwareData hwData = GetHardwareInfo();
                List<DeviceChangeHistoryItem> changeItems = new List<DeviceChangeHistoryItem>();
                if (HardwareInfo != null)
                {

                    // os changed
                    if (HardwareInfo.OsVersion != null && hwData.OsVersion != null)
                    {
                        // The OS change is reported only when both values are non-null; the
                        // comparison is ordinal and case-sensitive.
                        if (HardwareInfo.OsVersion != hwData.OsVersion)
                        {
                            DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                            change.HistoryItemChangeType = HistoryItemChangeType.Changed;
                            change.HistoryItemType = HistoryItemType.Software;
                            change.VersionInfo = hwData.OsVersion;
                            change.Annotation = "OS Version";
                            change.InsertDate = DateTimeOffset.UtcNow;
                            changeItems.Add(change);
                        }
                    }



                    // The same RAM rule and annotation as in the current check, without a null
                    // check on the snapshot.
                    if (HardwareInfo.PhysicalRamSize != hwData.PhysicalRamSize)
                    {

                        DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                        change.HistoryItemChangeType = HistoryItemChangeType.Changed;
                        change.HistoryItemType = HistoryItemType.Hardware;
                        change.VersionInfo = "";
                        change.Annotation = "RAM " + (hwData.PhysicalRamSize / 1024 / 1024 / 1024) + " GB";
                        change.InsertDate = DateTimeOffset.UtcNow;
                        changeItems.Add(change);
                    }


                    foreach (HardDisc hditem in HardwareInfo.HardDiscList)
                    {
                        // Disks with null serials all match one another here, so a serial-less
                        // disk is reported only when no serial-less disk remains on the other
                        // side.
                        HardDisc newFound = hwData.HardDiscList.FirstOrDefault(x => x.SerialNumber == hditem.SerialNumber);
                        if (newFound == null)
                        {
                            // deleted
                            DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                            change.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                            change.HistoryItemType = HistoryItemType.Hardware;
                            change.VersionInfo = "";
                            change.Annotation = hditem.Model;
                            change.InsertDate = DateTimeOffset.UtcNow;
                            changeItems.Add(change);
                        }
                    }

                    foreach (HardDisc hditem in hwData.HardDiscList)
                    {
                        // The mirror search for Added disks, with the same exact-serial rule.
                        HardDisc found = HardwareInfo.HardDiscList.FirstOrDefault(x => x.SerialNumber == hditem.SerialNumber);
                        if (found == null)
                        {
                            // new
                            DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                            change.HistoryItemChangeType = HistoryItemChangeType.Added;
                            change.HistoryItemType = HistoryItemType.Hardware;
                            change.VersionInfo = "";
                            change.Annotation = hditem.Model;
                            change.InsertDate = DateTimeOffset.UtcNow;
                            changeItems.Add(change);
                        }
                    }


                    // gpu

                    foreach (GraphicModule gpitem in HardwareInfo.GPUInfoList)
                    {
                        // GPUs match only by exact, untrimmed name, so whitespace differences
                        // count as one removal plus one addition.
                        GraphicModule newFound = hwData.GPUInfoList.FirstOrDefault(x => x.Name == gpitem.Name);
                        if (newFound == null)
                        {
                            // deleted
                            DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                            change.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                            change.HistoryItemType = HistoryItemType.Hardware;
                            change.VersionInfo = "";
                            change.Annotation = gpitem.Name;
                            change.InsertDate = DateTimeOffset.UtcNow;
                            changeItems.Add(change);
                        }
                    }

                    foreach (GraphicModule gpitem in hwData.GPUInfoList)
                    {
                        GraphicModule found = HardwareInfo.GPUInfoList.FirstOrDefault(x => x.Name == gpitem.Name);
                        if (found == null)
                        {
                            // new
                            DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                            change.HistoryItemChangeType = HistoryItemChangeType.Added;
                            change.HistoryItemType = HistoryItemType.Hardware;
                            change.VersionInfo = "";
                            change.Annotation = gpitem.Name;
                            change.InsertDate = DateTimeOffset.UtcNow;
                            changeItems.Add(change);
                        }
                    }

                    // Unlike the current version, an unchanged scan leaves the baseline and the
                    // file as they were.
                    if (changeItems.Count > 0)
                    {
                        _ = GlobalData.Connection.InsertDeviceChangeHistory(changeItems);

                        HardwareInfo = hwData;
                        _ = SaveHardwareData();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("CheckForHardwareChanges: " + exc);
            }
        }


        /// <summary>
        /// Earlier software comparison, guarded by the Checking flag instead of a semaphore. It
        /// compares raw scans by RegKeyName with ordinal string equality and skips entries whose
        /// name or version is exactly "Unknown".
        /// </summary>
        public async Task CheckForSoftwareChanges_Old()
        {
            try
            {
                if (!Checking)
                {
                    Checking = true;
                    List<SoftwareData> chasft = GetSoftwareDataRegistry();
                    // A null scan clears the flag before returning, so later calls are not
                    // blocked.
                    if (chasft == null)
                    {
                        Checking = false;
                        return;
                    }

                    bool newdata = false;
                    List<DeviceChangeHistoryItem> historyChangeItemList = new List<DeviceChangeHistoryItem>();

                    // With no baseline nothing is recorded, and the baseline stays null.
                    if (SoftwareDataList != null)
                    {
                        // search data for deleted or changed
                        foreach (SoftwareData sdata in SoftwareDataList)
                        {
                            if (sdata.DisplayName != "Unknown" && sdata.DisplayVersion != "Unknown")
                            {
                                // Matched by subkey name only, so an entry present under both
                                // Uninstall keys matches whichever copy comes first.
                                SoftwareData newFound = chasft.FirstOrDefault(x => x.RegKeyName == sdata.RegKeyName);
                                DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();

                                if (newFound != null)
                                {

                                    if (sdata.DisplayVersion != newFound.DisplayVersion)
                                    {
                                        // changed version
                                        change.HistoryItemChangeType = HistoryItemChangeType.Changed;
                                        change.HistoryItemType = HistoryItemType.Software;
                                        change.InsertDate = DateTimeOffset.UtcNow;
                                        change.Annotation = newFound.DisplayName;
                                        change.VersionInfo = newFound.DisplayVersion;
                                        // The named framework is excluded by an exact,
                                        // case-sensitive annotation match.
                                        if (change.Annotation != "Microsoft .NET Framework 1.1")
                                        {
                                            historyChangeItemList.Add(change);
                                            newdata = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // deleted
                                    change.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                                    change.HistoryItemType = HistoryItemType.Software;
                                    change.InsertDate = DateTimeOffset.UtcNow;
                                    change.Annotation = sdata.DisplayName;
                                    change.VersionInfo = sdata.DisplayVersion;

                                    if (change.Annotation != "Microsoft .NET Framework 1.1")
                                    {
                                        historyChangeItemList.Add(change);
                                        newdata = true;
                                    }
                                }

                            }
                        }


                        // search for new
                        foreach (SoftwareData sdata in chasft)
                        {
                            if (sdata.DisplayName != "Unknown" && sdata.DisplayVersion != "Unknown")
                            {
                                SoftwareData newFound = SoftwareDataList.FirstOrDefault(x => x.RegKeyName == sdata.RegKeyName);
                                if (newFound == null)
                                {
                                    // new found
                                    DeviceChangeHistoryItem change = new DeviceChangeHistoryItem();
                                    change.HistoryItemChangeType = HistoryItemChangeType.Added;
                                    change.HistoryItemType = HistoryItemType.Software;
                                    // Added items use the entry's InstallDate as Unix seconds when
                                    // it is positive; otherwise they use the current time.
                                    if (sdata.InstallDate > 0)
                                    {
                                        change.InsertDate = DateTimeOffset.FromUnixTimeSeconds(sdata.InstallDate);
                                    }
                                    else
                                    {
                                        change.InsertDate = DateTimeOffset.UtcNow;
                                    }
                                    change.Annotation = sdata.DisplayName;
                                    change.VersionInfo = sdata.DisplayVersion;

                                    if (change.Annotation != "Microsoft .NET Framework 1.1")
                                    {
                                        historyChangeItemList.Add(change);
                                        newdata = true;
                                    }
                                }
                            }
                        }


                        // The baseline is replaced with the raw, unnormalized scan only when
                        // something was reported.
                        if (newdata)
                        {
                            _ = GlobalData.Connection.InsertDeviceChangeHistory(historyChangeItemList);
                            SoftwareDataList = chasft;
                            GlobalData.SoftwareDataList = SoftwareDataList;

                            _ = SaveSoftwareData();
                        }
                    }

                    Checking = false;
                }
            }
            catch (Exception exc)
            {
                // Reset here as well; otherwise an exception would leave Checking true, and every
                // later call would skip its work.
                Checking = false;
                _logger.LogError("CheckForSoftwareChanges: " + exc);
            }

            await Task.Delay(500);
        }
    }
}
