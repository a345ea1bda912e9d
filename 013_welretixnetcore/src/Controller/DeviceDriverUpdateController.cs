/*
 * Works out the machine model, fetches the list of offered driver, app and BIOS updates for it,
 * marks which ones are installed or newer than what is installed, and stores the result in the
 * local cache when it differs from the cached one. UpdateDriverStatus drives the flow:
 * GetSystemModel reads WMI and may swap in a mainboard model or a "NUC" name from the service
 * document. BIOS entries are checked against the WMI BIOS version and ranked by
 * MarkHighestVersionAsUpgrade. Other entries are looked up in turn in signed PnP drivers, registry
 * uninstall keys and store apps. The PnP driver list is cached in _drivers for the lifetime of the
 * instance.
 */
using welreTix.netcore.Data;
using welreTix.netcore;
using welreTix.netcore.Enum;
using welreTix.netcore.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class DeviceDriverUpdateController
    {
        /// <summary>
        /// Matches a run of exactly four digits with no digit on either side: "X.0028.Y" yields
        /// "0028", while "12345" yields no match at all.
        /// </summary>
        private static readonly Regex FourDigits = new Regex(@"(?<!\d)(\d{4})(?!\d)", RegexOptions.Compiled);

        /// <summary>
        /// Filled on the first FindBestPnPDriverVersion call and reused by every later lookup on
        /// this instance without refresh, so drivers installed afterwards are only seen by a new
        /// controller.
        /// </summary>
        private List<Drivers> _drivers;

        /// <summary>
        /// Reads only the first Win32_OperatingSystem object and checks its caption for the
        /// substring "Windows 10"; any WMI exception is logged and counts as not Windows 10.
        /// </summary>
        private bool IsWindows10()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                {
                    using (var result = searcher.Get())
                    {
                        IEnumerable<ManagementObject> os = result.OfType<ManagementObject>();

                        if (os != null)
                        {
                            // With no object or no caption the fallback "Unknown" never contains
                            // "Windows 10", so the method returns false.
                            string osCaption = os.FirstOrDefault()?.GetPropertyValue("Caption")?.ToString() ?? "Unknown";

                            // Check for Windows 10
                            if (osCaption.Contains("Windows 10"))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("IsWindows10: " + ex);
            }

            return false;
        }


        /// <summary>
        /// Takes Model from Win32_ComputerSystem, where the last object wins if there are several,
        /// and skips WMI on Linux so the model stays null. A non-null model without "NUC" is
        /// remapped. A known mainboard whose manufacturer contains "asus" returns the mainboard
        /// model. A model containing ';' uses its second segment as an item number to find a
        /// service-document component. That component's description yields a word starting with
        /// "NUC", so "Kit NUCABC12 Mini" gives "NUCABC12". Otherwise the raw model is returned.
        /// </summary>
        public async Task<string> GetSystemModel()
        {
            string _model = null;

            if (GlobalData.CurrentOS != OSType.Linux)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT Model FROM Win32_ComputerSystem"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            _model = obj["Model"]?.ToString();
                        }

                        GlobalData.logger.LogDebug("RAWMODEL: " + _model);
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("DeviceDriverController GetSystemModel: " + ex);
                }
            }

            // Null models and models already containing "NUC" skip all remapping and are returned
            // unchanged.
            if (_model != null && !_model.Contains("NUC"))
            {
                // The manufacturer is lower-cased first, so any casing of "asus" inside a longer
                // vendor string matches. A known mainboard model takes priority over the ';' path.
                if (GlobalData.CurrentMainboardInfo != null
                    && GlobalData.CurrentMainboardInfo.Manufacturer.ToLower().Contains("asus")
                    && !string.IsNullOrEmpty(GlobalData.CurrentMainboardInfo.Model))
                {
                    return GlobalData.CurrentMainboardInfo.Model;
                }
                else if (_model.Contains(";"))
                {
                    string[] _arr = _model.Split(";");
                    // The Contains(";") check guarantees at least two segments; "A;" gives an
                    // empty item number, which matches a component only if its ItemNo is also
                    // empty.
                    string componentID = _arr[1];
                    // A null service document, null component list or missing component leaves the
                    // raw WMI model as the result.
                    Data.ServiceSchein serviceSchein = await GlobalData.Connection.GetDeviceServiceSchein();
                    if (serviceSchein != null)
                    {
                        GlobalData.logger.LogInformation("serviceSchein != null");

                        if (serviceSchein.Componenten != null)
                        {
                            GlobalData.logger.LogInformation("serviceSchein.Componenten != null");

                            var _componente = serviceSchein.Componenten.FirstOrDefault(x => x.ItemNo == componentID);

                            if (_componente != null && !string.IsNullOrEmpty(_componente.Description))
                            {
                                GlobalData.logger.LogDebug("_componente.Description: " + _componente.Description);

                                string[] _desc = _componente.Description.Split(" ");
                                if (_desc != null)
                                {
                                    // When several words qualify, the last one wins. Length > 5
                                    // rejects short words such as "NUC" or "NUC11".
                                    foreach (string _descItem in _desc)
                                    {
                                        if (_descItem.StartsWith("NUC") && _descItem.Length > 5)
                                        {
                                            _model = _descItem;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return _model;
        }



        /// <summary>
        /// Builds the update status and writes it to the local cache. Each return statement returns
        /// true, so the value signals nothing beyond completion, and callers see the outcome only
        /// through the cache. WMI errors from GetBiosInfo are not caught here and propagate.
        /// </summary>
        public async Task<bool> UpdateDriverStatus()
        {
            string _model = await GetSystemModel();
            GlobalData.logger.LogInformation("UpdateDriverStatus MODEL: " + _model);


            // A null model, from Linux or a WMI failure, and "Virtual Machine" end the check
            // without touching the cache.
            if (_model == null || _model == "Virtual Machine")
            {
                return true;
            }


            // Strips a single suffix, so "NUCABC12-XY" becomes "NUCABC12". A model with two or
            // more hyphens splits into more than two parts and is kept whole.
            if (_model.Contains("NUC") && _model.Contains("-"))
            {
                string[] _arr = _model.Split("-");
                if (_arr.Length == 2)
                {
                    _model = _arr[0];
                }
            }

            // Null only when Win32_BIOS returns no object; in that case no BIOS entry can be
            // marked installed below.
            var bios = GetBiosInfo();
            if (bios == null)
            {
                GlobalData.logger.LogInformation("UpdateDriverStatus: BIOS information == null");
            }

            bool isWin10 = IsWindows10();
            GlobalData.logger.LogInformation("IsWindows10: " + isWin10.ToString());

            AsusDriverController controller = new AsusDriverController(null, null);

            // The returned list is mutated in place below, and synthetic entries are appended to
            // it.
            List<DeviceDriverUpdate> driverUpdates = await controller.UpdateDriverStatus(_model, isWin10); ;

            if (driverUpdates == null)
            {
                GlobalData.logger.LogInformation("UpdateDriverStatus: driverUpdates == null");

                return true;
            }
            else
            {
                List<DeviceDriverUpdate> allDownloads = new List<DeviceDriverUpdate>();
                // Only BIOS entries are ranked. MarkHighestVersionAsUpgrade clears their upgrade
                // flags, flags the one with the highest four-digit number and returns it.
                List<DeviceDriverUpdate> bios_updates = driverUpdates.Where(x => x.IsBiosUpdate).ToList();

                DeviceDriverUpdate? biosUpgradeObj = null;
                if (bios_updates.Count > 0)
                    biosUpgradeObj = MarkHighestVersionAsUpgrade(bios_updates);

                foreach (var update in driverUpdates)
                {

                    if (update.IsBiosUpdate)
                    {
                        // Installed means the BIOS display version contains the offered version as
                        // a case-insensitive substring; a display version "ABC.0028.X" matches an
                        // offered "0028".
                        if (bios != null &&
                            !string.IsNullOrWhiteSpace(bios.DisplayVersion) &&
                            !string.IsNullOrWhiteSpace(update.UpdateVersion) &&
                            bios.DisplayVersion.Contains(update.UpdateVersion, StringComparison.OrdinalIgnoreCase))
                        {
                            update.UpdateIsInstalled = true;

                            // For the installed BIOS entry the upgrade flag is inverted. If it was
                            // the top-ranked entry, the flag is cleared. Otherwise it is set, and
                            // the top-ranked entry's UpgradeObject points at this installed entry.
                            if (update.UpdateIsUpgrade)
                            {
                                update.UpdateIsUpgrade = false;
                            }
                            else
                            {
                                update.UpdateIsUpgrade = true;
                                if (biosUpgradeObj != null)
                                {
                                    biosUpgradeObj.UpgradeObject = update;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failure while looking up one entry is logged and affects only that
                        // entry; the loop carries on with the rest.
                        try
                        {
                            UpdateInfo updateInfo = new UpdateInfo
                            {
                                UpdateName = update.UpdateName,
                                UpdateVersion = update.UpdateVersion
                            };

                            // Lookups run in a fixed order, and the first non-empty result wins.
                            // The order is token search over PnP drivers and uninstall entries,
                            // then a substring search of uninstall keys, then store apps.
                            string installedVersion = GetInstalledVersionByName(updateInfo);

                            //1.Try standard
                            if (string.IsNullOrEmpty(installedVersion))
                            {
                                installedVersion = GetInstalledSoftwareVersion(updateInfo.UpdateName);
                            }

                            //2. Try Apps
                            if (string.IsNullOrEmpty(installedVersion))
                            {
                                installedVersion = GetStoreAppVersion(updateInfo.UpdateName);
                            }

                            if (!string.IsNullOrEmpty(installedVersion) && !string.IsNullOrEmpty(update.UpdateVersion))
                            {
                                // Only -1 and 0 are handled. Any other result leaves both flags
                                // unchanged, so an installed version newer than the offer is
                                // neither installed nor an upgrade.
                                int cmp = Helper.VersionCompare.Compare(installedVersion, update.UpdateVersion);

                                if (cmp == -1)
                                {
                                    update.UpdateIsUpgrade = true;

                                    // Synthetic entry that describes the installed version. It is
                                    // flagged as installed and as an upgrade, has an empty URL and
                                    // Unknown type, and is linked from the offer through
                                    // UpgradeObject.
                                    var obj = new DeviceDriverUpdate
                                    {
                                        UpdateVersion = installedVersion,
                                        UpdateDescription = update.UpdateDescription,
                                        UpdateType = DeviceUpdateType.Unknown,
                                        UpdateDownloadUrl = string.Empty,
                                        IsBiosUpdate = update.IsBiosUpdate,
                                        UpdateCategory = update.UpdateCategory,
                                        UpdateIsInstalled = true,
                                        UpdateName = update.UpdateName,
                                        UpdateIsUpgrade = true,
                                    };

                                    // Collected separately because adding to driverUpdates inside
                                    // its own foreach would throw an InvalidOperationException;
                                    // the entries are appended after the loop.
                                    allDownloads.Add(obj);
                                    update.UpgradeObject = obj;

                                }
                                else if (cmp == 0)
                                {
                                    update.UpdateIsInstalled = true;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogInformation("UpdateDriverStatus Foreach: " + ex);
                        }
                    }

                }

                if (allDownloads.Count > 0)
                {
                    driverUpdates.AddRange(allDownloads);
                }

                // Sorting gives a stable JSON order no matter how the controller ordered its
                // entries, which keeps the cache comparison from reporting order-only changes.
                var normalizedUpdates = NormalizeDriverUpdates(driverUpdates);

                welreTix.netcore.Data.DeviceUpdateStatusDto currentDto = new welreTix.netcore.Data.DeviceUpdateStatusDto
                {
                    AvailableUpdatesJson = JsonConvert.SerializeObject(normalizedUpdates),
                    CurrentBIOSSettings = AsusBiosSetupController.GetBiosSettings()
                };

                // The null-conditional chain only covers reading the cached entry. Both branches
                // below dereference CurrentLocalCache directly, so it must be non-null when a
                // model was found.
                var cachedDto = GlobalData.CurrentLocalCache?.LocalDeviceCache?.DeviceUpdateStatusLocal;

                if (cachedDto != null)
                {
                    // The cached entry is first replaced by a deep copy of itself. It is then
                    // overwritten with currentDto only when the comparison finds a change.
                    GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                    {
                        cache.DeviceUpdateStatusLocal = CloneDeviceUpdateStatus(cachedDto);
                    });

                    if (DeviceUpdateStatusChanged(cachedDto, currentDto))
                    {
                        GlobalData.logger.LogInformation("UpdateDriverStatus: Driver/BIOS update status changed.");

                        GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                        {
                            cache.DeviceUpdateStatusLocal = currentDto;
                        });
                    }
                    else
                    {
                        GlobalData.logger.LogInformation("UpdateDriverStatus: No Driver/BIOS update status changes.");
                    }
                }
                else
                {
                    GlobalData.logger.LogInformation("UpdateDriverStatus: No cached Driver/BIOS update status found.");

                    GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                    {
                        cache.DeviceUpdateStatusLocal = currentDto;
                    });
                }

                return true;
            }

        }


        /// <summary>
        /// Splits the name into search tokens and returns the highest matching PnP driver version,
        /// falling back to the highest matching uninstall-entry version. A blank name returns null,
        /// and a null argument throws. "Wireless Bluetooth Driver" searches with "wireless" and
        /// "bluetooth".
        /// </summary>
        public string? GetInstalledVersionByName(UpdateInfo update)
        {
            if (update == null)
                throw new ArgumentNullException(nameof(update));

            string rawName = (update.UpdateName ?? "").Trim();
            if (string.IsNullOrEmpty(rawName))
                return null;

            var tokens = Tokenize(rawName);

            string? pnpVer = FindBestPnPDriverVersion(tokens);
            if (pnpVer != null) return pnpVer;

            return FindBestProgramVersion(tokens);
        }

        /// <summary>
        /// Deep copy through a JSON round trip: only members Newtonsoft serializes survive, and a
        /// null source gives null.
        /// </summary>
        private static Data.DeviceUpdateStatusDto CloneDeviceUpdateStatus(Data.DeviceUpdateStatusDto? source)
        {
            if (source == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Data.DeviceUpdateStatusDto>(
                JsonConvert.SerializeObject(source)
            );
        }

        /// <summary>
        /// Two nulls count as unchanged and a single null as changed. Otherwise the update lists
        /// are compared order-insensitively, then BIOS settings are compared structurally as JSON
        /// trees.
        /// </summary>
        private static bool DeviceUpdateStatusChanged(Data.DeviceUpdateStatusDto? cached, Data.DeviceUpdateStatusDto? current)
        {
            if (cached == null && current == null)
            {
                return false;
            }

            if (cached == null || current == null)
            {
                return true;
            }

            //1. Drivers / Apps
            if (!DriverUpdateJsonEquals(cached.AvailableUpdatesJson, current.AvailableUpdatesJson))
            {
                return true;
            }

            //2. BIOS-Settings
            JToken cachedBiosToken = cached.CurrentBIOSSettings == null
                ? JValue.CreateNull()
                : JToken.FromObject(cached.CurrentBIOSSettings);

            JToken currentBiosToken = current.CurrentBIOSSettings == null
                ? JValue.CreateNull()
                : JToken.FromObject(current.CurrentBIOSSettings);

            if (!JToken.DeepEquals(cachedBiosToken, currentBiosToken))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two blank strings are equal and one blank string is unequal. A deserialization failure
        /// is logged and reported as a change, so the cache gets rewritten.
        /// </summary>
        private static bool DriverUpdateJsonEquals(string? oldJson, string? newJson)
        {
            if (string.IsNullOrWhiteSpace(oldJson) && string.IsNullOrWhiteSpace(newJson))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(oldJson) || string.IsNullOrWhiteSpace(newJson))
            {
                return false;
            }

            try
            {
                List<DeviceDriverUpdate> oldUpdates =
                    JsonConvert.DeserializeObject<List<DeviceDriverUpdate>>(oldJson)
                    ?? new List<DeviceDriverUpdate>();

                List<DeviceDriverUpdate> newUpdates =
                    JsonConvert.DeserializeObject<List<DeviceDriverUpdate>>(newJson)
                    ?? new List<DeviceDriverUpdate>();

                // Both sides are re-sorted so that lists with the same content compare equal even
                // if one was stored in a different order.
                oldUpdates = NormalizeDriverUpdates(oldUpdates);
                newUpdates = NormalizeDriverUpdates(newUpdates);

                JToken oldToken = JToken.FromObject(oldUpdates);
                JToken newToken = JToken.FromObject(newUpdates);

                return JToken.DeepEquals(oldToken, newToken);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("DriverUpdateJsonEquals: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Drops null entries and sorts them. Non-BIOS entries sort first because false orders
        /// before true. Ties break on category, then name and version case-insensitively, then the
        /// installed and upgrade flags. LINQ ordering is stable, so fully equal entries keep their
        /// input order.
        /// </summary>
        private static List<DeviceDriverUpdate> NormalizeDriverUpdates(IEnumerable<DeviceDriverUpdate> updates)
        {
            if (updates == null)
            {
                return new List<DeviceDriverUpdate>();
            }

            return updates
                .Where(x => x != null)
                .OrderBy(x => x.IsBiosUpdate)
                .ThenBy(x => x.UpdateCategory)
                .ThenBy(x => x.UpdateName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.UpdateVersion ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.UpdateIsInstalled)
                .ThenBy(x => x.UpdateIsUpgrade)
                .ToList();
        }

        /// <summary>
        /// Replaces every non-alphanumeric character with a space, lower-cases the text and splits
        /// it. Only distinct words of three or more characters that are not stop words are kept.
        /// "Intel(R) Wi-Fi 6 AX201 Driver for Windows 10 64-bit" leaves only "ax201". A name made
        /// only of stop words gives no tokens and so no match anywhere.
        /// </summary>
        private static IEnumerable<string> Tokenize(string s)
        {
            string[] parts = new string(s.Select(ch => char.IsLetterOrDigit(ch) ? ch : ' ').ToArray())
                        .ToLowerInvariant()
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries);

            var stop = new HashSet<string>(new[]
            {
                "for","and","the","win","windows","driver","update","intel","asus","nuc","kit","mini","pcs","64","bit","package"
            });

            return parts.Where(t => t.Length >= 3 && !stop.Contains(t)).Distinct();
        }

        /// <summary>
        /// A driver is a candidate when any token is a substring of its Hay value. The highest
        /// version among all candidates is returned, or null if there are none.
        /// </summary>
        private string? FindBestPnPDriverVersion(IEnumerable<string> tokens)
        {
            using var searcher = new ManagementObjectSearcher(
                "SELECT DeviceName, DriverVersion, InfName, DriverProviderName FROM Win32_PnPSignedDriver");
            // The searcher is built on every call, but it is enumerated only on the first call.
            // WMI properties are cast straight to string, so missing values stay null.
            if (_drivers == null)
            {
                _drivers = new List<Drivers>();

                foreach (ManagementObject mo in searcher.Get())
                {
                    var driverItem = new Drivers();

                    driverItem.DeviceName = (string)mo.GetPropertyValue("DeviceName");
                    driverItem.DriverProviderName = (string)mo.GetPropertyValue("DriverProviderName");
                    driverItem.InfName = (string)mo.GetPropertyValue("InfName");
                    driverItem.DriverVersion = (string)mo.GetPropertyValue("DriverVersion");
                    driverItem.GetHash();

                    _drivers.Add(driverItem);
                }



            }


            // One shared token is enough, so a broad token can pull in unrelated drivers, and the
            // highest version among them wins.
            var candidates = _drivers.Where(y => tokens.Any(t => y.Hay.Contains(t)))
                .Select(d => d.DriverVersion)
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .ToList();

            return MaxVersion(candidates);
        }

        /// <summary>
        /// Same matching as the PnP search, over each uninstall entry's name plus publisher. The
        /// registry is re-read on every call rather than cached.
        /// </summary>
        private static string? FindBestProgramVersion(IEnumerable<string> tokens)
        {
            var programs = ReadUninstall();

            var candidates = programs
                .Where(p =>
                {
                    var hay = (p.Name + " " + p.Publisher).ToLowerInvariant();
                    return tokens.Any(t => hay.Contains(t));
                })
                .Select(p => p.Version)
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .ToList();

            return MaxVersion(candidates);
        }


        #region windows registry
        /// <summary>
        /// Gathers name, version and publisher from the machine uninstall key, its WOW6432Node twin
        /// and the current-user key. Entries without a DisplayName are skipped, version and
        /// publisher may be null, and duplicates across keys are kept.
        /// </summary>
        private static List<(string Name, string Version, string Publisher)> ReadUninstall()
        {
            var list = new List<(string Name, string Version, string Publisher)>();

            void Read(RegistryKey root, string sub)
            {
                using var key = root.OpenSubKey(sub);
                if (key == null) return;

                foreach (var appName in key.GetSubKeyNames())
                {
                    using var app = key.OpenSubKey(appName);
                    string? name = app?.GetValue("DisplayName")?.ToString();
                    if (string.IsNullOrWhiteSpace(name)) continue;

                    string? ver = app?.GetValue("DisplayVersion")?.ToString();
                    string? pub = app?.GetValue("Publisher")?.ToString();

                    list.Add((name!, ver, pub));
                }
            }

            
            Read(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            Read(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            Read(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

            return list;
        }

        /// <summary>
        /// Returns the raw string of the highest parseable version. A version-less string is
        /// remembered only while no parsed version has been seen. For ["abc", "1.2", "3.0"] the
        /// result is "3.0", and an empty input gives null.
        /// </summary>
        private static string? MaxVersion(IEnumerable<string> versions)
        {
            Version? best = null;
            string? bestRaw = null;

            foreach (var v in versions)
            {
                if (v == null) continue;

                // Loose-Parse: „4.8“, „5.38.735.62“, „3.14.1 (x64)“ → System.Version
                if (TryParseLooseVersion(v, out Version? parsed))
                {
                    // Equal versions keep the first raw string, so "4.8" beats a later "4.8.0".
                    if (best is null || parsed > best)
                    {
                        best = parsed;
                        bestRaw = v;
                    }
                }
                else
                {
                    // Nicht parsbar (z. B. „1.2.3-alpha“), als Fallback merken
                    bestRaw ??= v;
                }
            }

            return bestRaw;
        }

        private static bool TryParseLooseVersion(string input, out Version version)
        {
            // „1.2-abc“ oder „2.0 (x64)“ → „1.2“ / „2.0“
            string core = Regex.Match(input, @"\d+(\.\d+)*").Value;

            // A component that does not fit an int, such as "99999999999", becomes 0 instead of
            // throwing.
            int P(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

            // mindestens 2 Teile, maximal 4 übernehmen, restliche Teile werden 0
            var parts = core.Split('.', StringSplitOptions.RemoveEmptyEntries).Take(4).ToList();
            if (parts.Count == 0) { version = new Version(0, 0); return false; }

            while (parts.Count < 2) parts.Add("0");
            while (parts.Count < 4) parts.Add("0");

            version = new Version(P(parts[0]), P(parts[1]), P(parts[2]), P(parts[3]));
            return true;
        }
        #endregion

        #region BIOS
        /// <summary>
        /// Reads through WMI only, whatever the current OS is.
        /// </summary>
        public BiosInfo? GetBiosInfo()
        {
            return GetBiosInfoWindows();
        }



        /// <summary>
        /// Uses the first Win32_BIOS object. DisplayVersion prefers SMBIOSBIOSVersion, then
        /// Version, then the first BIOSVersion string, then "". It returns null when WMI yields no
        /// object.
        /// </summary>
        private BiosInfo? GetBiosInfoWindows()
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");

            foreach (ManagementObject bios in searcher.Get())
            {
                BiosInfo info = new BiosInfo()
                {
                    Manufacturer = bios["Manufacturer"]?.ToString() ?? "",
                    VersionRaw = bios["Version"]?.ToString() ?? "",
                    SmbiosVersion = bios["SMBIOSBIOSVersion"]?.ToString() ?? "",
                    ReleaseDate = ParseWmiDate(bios["ReleaseDate"]?.ToString()),
                    BiosVersionStrings = ((string[])(bios["BIOSVersion"] ?? Array.Empty<string>())).ToList()
                };

                info.DisplayVersion =
                    !string.IsNullOrWhiteSpace(info.SmbiosVersion) ? info.SmbiosVersion :
                    !string.IsNullOrWhiteSpace(info.VersionRaw) ? info.VersionRaw :
                    info.BiosVersionStrings.FirstOrDefault() ?? "";

                return info;
            }

            return null;
        }


        /// <summary>
        /// Uses only the first eight characters as yyyyMMdd and ignores the WMI time and offset
        /// part. Shorter or invalid input gives null.
        /// </summary>
        private static DateTime? ParseWmiDate(string? wmiDate)
        {
            if (string.IsNullOrWhiteSpace(wmiDate) || wmiDate.Length < 8)
                return null;

            string y = wmiDate.Substring(0, 4);
            string m = wmiDate.Substring(4, 2);
            string d = wmiDate.Substring(6, 2);

            if (DateTime.TryParseExact(
                $"{y}-{m}-{d}",
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out var dt))
            {
                return dt;
            }

            return null;
        }

        /// <summary>
        /// Tries month/day/year with and without leading zeros, then ISO year-month-day, then a
        /// general invariant-culture parse. Blank or unparseable input gives null.
        /// </summary>
        private static DateTime? ParseLinuxBiosDate(string? biosDate)
        {
            if (string.IsNullOrWhiteSpace(biosDate))
                return null;

            string s = biosDate.Trim();

            // Nuc normally US-String
            if (DateTime.TryParseExact(
                s,
                new[]
                {
                    "MM/dd/yyyy",
                    "M/d/yyyy",
                    "yyyy-MM-dd"
                },
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out var dt))
            {
                return dt;
            }

            if (DateTime.TryParse(
                s,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out dt))
            {
                return dt;
            }

            return null;
        }


        #endregion

        #region Helper-Function
        /// <summary>
        /// Returns the largest four-digit number in the string: "ABC.0028.1234" gives 1234.
        /// int.Parse cannot fail here because every match is exactly four digits.
        /// </summary>
        private static int? ExtractMaxFourDigit(string? version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return null;

            var matches = FourDigits.Matches(version);
            if (matches.Count == 0)
                return null;

            return matches.Select(mm => int.Parse(mm.Value)).Max();
        }

        /// <summary>
        /// Clears every entry's upgrade flag, then flags the entry with the highest four-digit
        /// number. Ties go to the newer release date, then to the earlier list position. If no
        /// entry has a four-digit number, none is flagged and null is returned.
        /// </summary>
        public static DeviceDriverUpdate? MarkHighestVersionAsUpgrade(IList<DeviceDriverUpdate> updates)
        {
            if (updates == null) throw new ArgumentNullException(nameof(updates));
            if (updates.Count == 0) return null;

            foreach (var u in updates)
                u.UpdateIsUpgrade = false;

            // IndexPrio: first Item has prio
            var best =
            updates
            .Select((u, idx) => new
            {
                Item = u,
                Index = idx,
                Key = ExtractMaxFourDigit(u.UpdateVersion),
                u.UpdateReleaseDate
            })
            .Where(x => x.Key.HasValue)                                // only valid versions
            .OrderByDescending(x => x.Key!.Value)                      // highest 4-digit number
            .ThenByDescending(x => x.UpdateReleaseDate)                 // if same: newest date
            .ThenBy(x => x.Index)                                      // if still same: first item in list
            .FirstOrDefault();                                         // return first.

            if (best is null) return null;

            best.Item.UpdateIsUpgrade = true;
            return best.Item;
        }





        /// <summary>
        /// Escapes backslash and quote for the WQL string literal, and wraps [, % and _ in brackets
        /// so LIKE matches them literally. A null name yields LIKE '%%', which matches every store
        /// program. The first non-blank version is returned, and errors are logged and give null.
        /// </summary>
        public static string? GetStoreAppVersion(string nameLike)
        {
            try
            {
                string escapedName = (nameLike ?? string.Empty)
                    .Replace("\\", "\\\\")
                    .Replace("'", "\\'")
                    .Replace("[", "[[]")
                    .Replace("%", "[%]")
                    .Replace("_", "[_]");

                // WMI-Classes  (full Version)
                using var searcher = new ManagementObjectSearcher(new ManagementScope(@"\\.\root\cimv2"),
                    new SelectQuery($@"SELECT Name, Version FROM Win32_InstalledStoreProgram WHERE Name LIKE '%{escapedName}%'"));
                foreach (ManagementObject mo in searcher.Get())
                {
                    string? name = mo["Name"] as string;
                    string? version = mo["Version"] as string;
                    if (!string.IsNullOrWhiteSpace(version))
                        return version;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("GetStoreAppVersion " + ex);
            }

            return null;
        }


        /// <summary>
        /// Searches the uninstall keys of the machine and user hives in both 64- and 32-bit views
        /// for case-insensitive substring matches. Exact name matches are preferred, then the
        /// newest InstallDate, then the longest version string. Searching "Audio" finds both
        /// "Audio" and "Audio Console", and the exact "Audio" wins. Any exception gives null.
        /// </summary>
        public string? GetInstalledSoftwareVersion(string softwareName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(softwareName))
                    return null;

                var matches = new List<(string DisplayName, string? Version, DateTime? Install, bool ExactMatch)>();

                string query = softwareName.Trim();

                foreach (RegistryHive hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
                {
                    foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                    {
                        using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                        using var uninstallRoot = baseKey.OpenSubKey(
                            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                        if (uninstallRoot == null)
                            continue;

                        foreach (string subKeyName in uninstallRoot.GetSubKeyNames())
                        {
                            using var app = uninstallRoot.OpenSubKey(subKeyName);
                            if (app == null)
                                continue;

                            if (app.GetValue("DisplayName") is not string displayName ||
                                string.IsNullOrWhiteSpace(displayName))
                                continue;

                            if (!displayName.Contains(query, StringComparison.OrdinalIgnoreCase))
                                continue;

                            bool exactMatch = displayName
                                .Trim()
                                .Equals(query, StringComparison.OrdinalIgnoreCase);

                            string? version = GetVersionFromKey(app);
                            DateTime? install = ParseYyyyMmDd(app.GetValue("InstallDate") as string);

                            matches.Add((displayName, version, install, exactMatch));
                        }
                    }
                }

                if (matches.Count == 0)
                    return null;

                // Entries without an install date sort as DateTime.MinValue and lose to dated
                // ones. Among equal dates "6.0.1234.1" beats "6.0".
                var preferred = (matches.Any(m => m.ExactMatch)
                        ? matches.Where(m => m.ExactMatch)
                        : matches.AsEnumerable())
                    .OrderByDescending(m => m.Install ?? DateTime.MinValue)
                    .ThenByDescending(m => (m.Version ?? string.Empty).Length)
                    .FirstOrDefault();

                // Only the chosen entry's version counts, so a chosen entry without one returns
                // null even if another match had a version.
                return string.IsNullOrWhiteSpace(preferred.Version)
                    ? null
                    : preferred.Version;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Prefers DisplayVersion, then VersionMajor.VersionMinor (6 and 0 give "6.0", a major
        /// value alone gives "6"), then BundleVersion, otherwise null.
        /// </summary>
        private static string? GetVersionFromKey(RegistryKey app)
        {
            string? displayVersion = app.GetValue("DisplayVersion") as string;
            if (!string.IsNullOrWhiteSpace(displayVersion))
                return displayVersion;

            object? major = app.GetValue("VersionMajor");
            object? minor = app.GetValue("VersionMinor");
            if (major != null || minor != null)
            {
                int? maj = TryToInt(major);
                int? min = TryToInt(minor);

                if (maj.HasValue && min.HasValue)
                    return $"{maj.Value}.{min.Value}";

                if (maj.HasValue)
                    return maj.Value.ToString(CultureInfo.InvariantCulture);
            }

            // Bundle-Version für AppX-/MSIX-Uninstall-Einträge
            string? bundleVersion = app.GetValue("BundleVersion") as string;
            if (!string.IsNullOrWhiteSpace(bundleVersion))
                return bundleVersion;

            return null;
        }

        /// <summary>
        /// Handles DWORD values and numeric strings; values Convert.ToInt32 rejects give null
        /// instead of throwing.
        /// </summary>
        private static int? TryToInt(object? value)
        {
            try
            {
                return value == null
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts only exactly eight digits in yyyyMMdd order; any other format gives null.
        /// </summary>
        private static DateTime? ParseYyyyMmDd(string yyyymmdd)
        {
            if (string.IsNullOrWhiteSpace(yyyymmdd))
                return null;

            return DateTime.TryParseExact(
                yyyymmdd,
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out DateTime dt)
                ? dt
                : null;
        }
        #endregion
    }
}
