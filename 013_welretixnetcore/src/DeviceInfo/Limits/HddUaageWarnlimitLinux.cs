/*
 * Tracks disk space usage per block device on Linux for the warn-limit logic. GetPhysicalDisks
 * runs df in byte units and keeps rows whose source is a /dev/ device that is not a loop, zram or
 * ram device; it computes each device's used percentage. ChangeLimitLevel appends those
 * percentages to the shared GlobalData.HddUsage dictionary, keyed by device path. IsTicket
 * registers the limit in CurrWarnLimit, looks up the history for the device named in HddInfo, and
 * returns a ticket DTO when BayesForLimit reports a higher level. GetValue, GetValForDrive and
 * GetAvailableDriveValues derive the same kind of percentage from DriveInfo or from a per-device
 * df call.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using System.Diagnostics;

namespace welreTix.netcore.DeviceInfo.Limits
{
    /// <summary>
    /// One df row: the device path plus byte counts and a used percentage. MountPoint and
    /// FileSystem are not filled by GetPhysicalDisks.
    /// </summary>
    public class DiskInfo
    {
        public string Name { get; set; } = string.Empty;        // Laufwerksname (z.B. "/dev/sda1")
        public string MountPoint { get; set; } = string.Empty;  // Einhängepunkt (z.B. "/")
        public string FileSystem { get; set; } = string.Empty;  // Dateisystem (z.B. "ext4")
        public double TotalGB { get; set; }                     // Gesamtkapazität in Bytes
        public double UsedGB { get; set; }                      // Belegter Speicher in Bytes
        public double UsagePercent { get; set; }                // Belegung in Prozent
    }
    /// <summary>
    /// SSD/HDD Usage
    /// </summary>
    internal class HddUaageWarnlimitLinux : ILimit
    {
        /// <summary>
        /// True here, whereas the CPU and RAM limits leave it false.
        /// </summary>
        public bool UseReverseValueOrder { get; set; } = true;
        public bool IsActivState {  get; set; }
        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        /// <summary>
        /// Liest alle physischen Laufwerke (nur /dev/<name>) deterministisch via `df` aus.
        /// - Kein stat/udev/fdisk: rein userspace sichtbare Daten
        /// - Einheiten immer in Bytes: df -B1
        /// - Tmpfs & Co. werden per -x ausgefiltert
        /// - Jede physische Disk genau einmal: größter Snapshot (Total) gewinnt
        /// </summary>
        public List<DiskInfo> GetPhysicalDisks()
        {
            // The list starts empty, so every early exit and the catch return a list, never null.
            var result = new List<DiskInfo>();
            try
            {
                // Gerätespalte voll ausgeben (Source), Bytes erzwingen, typische Pseudo-FS ausschließen
                string dfArgs = "-B1 --output=source,used,size -x tmpfs -x devtmpfs -x overlay -x squashfs -x aufs -x ramfs";
                // RunCmd returns an empty string on failure, which ends at the length check below
                // with no disks.
                string output = RunCmd("df", dfArgs);
                var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                // One line or fewer means there is only the header or nothing at all, so there are
                // no data rows.
                if (lines.Length <= 1)
                    return result;

                // source -> (used, total)
                var perDisk = new Dictionary<string, (long used, long total)>(StringComparer.Ordinal);

                // lines[0] = Header
                for (int i = 1; i < lines.Length; i++)
                {
                    // Splitting on single spaces with RemoveEmptyEntries collapses column padding,
                    // so "/dev/sda1   6411168 7271400" yields three columns.
                    var cols = SplitWs(lines[i]); // dynamischer Split für beliebig viele Spaces
                    if (cols.Count < 3)
                        continue;

                    // The column order follows --output: source, used, size.
                    string source = cols[0];

                    // Nur physische Blockdevices /dev/<name>
                    // Netzwerk/Virtuell (z. B. //server/share, 10.0.0.1:/vol) werden ausgeschlossen.
                    // Zusätzlich zur Sicherheit gängige Pseudo-/Virtuell-Namen ausfiltern.
                    if (!source.StartsWith("/dev/", StringComparison.Ordinal))
                        continue;
                    // The prefix is stripped so that the filters below see bare names such as
                    // "sda1".
                    string name = source.Substring("/dev/".Length);

                    // Loop, zram and ram devices are dropped by name prefix, ignoring case.
                    if (name.StartsWith("loop", StringComparison.OrdinalIgnoreCase) ||
                        name.StartsWith("zram", StringComparison.OrdinalIgnoreCase) ||
                        name.StartsWith("ram", StringComparison.OrdinalIgnoreCase))
                        continue;


                    // Rows whose used or size column is not an integer are skipped, so one odd row
                    // does not abort the scan.
                    if (!long.TryParse(cols[1], System.Globalization.NumberStyles.Integer,
                                       System.Globalization.CultureInfo.InvariantCulture, out long used))
                        continue;
                    if (!long.TryParse(cols[2], System.Globalization.NumberStyles.Integer,
                                       System.Globalization.CultureInfo.InvariantCulture, out long total))
                        continue;
                    // Rows with a size of zero are dropped, so the percentage below never divides
                    // by zero.
                    if (total <= 0)
                        continue;

                    // pro Quelle den größten Snapshot nehmen (Safety-Net, falls trotz Filter mehrere Zeilen kommen)
                    if (!perDisk.TryGetValue(source, out var existing) || total > existing.total)
                        perDisk[source] = (used, total);
                }

                // Mapping direkt nach DiskInfo (GB)
                foreach (var kv in perDisk)
                {
                    double totalBytes = kv.Value.total;
                    double usedBytes = kv.Value.used;

                    double percent = totalBytes > 0 ? (usedBytes / totalBytes) * 100.0 : 0.0;

                    // Example: used 6411168 and size 7271400 bytes give 88.17 percent, which is
                    // stored rounded to one decimal as 88.2.
                    result.Add(new DiskInfo
                    {
                        Name = kv.Key,                 // "/dev/sda1"
                        TotalGB = totalBytes,          // im Feldnamen GB; wir schreiben Bytes
                        UsedGB = usedBytes,
                        UsagePercent = Math.Round(percent, 1)
                    });
                }
            }
            catch (Exception)
            {
            }

            // Exceptions inside the try are swallowed, so callers get an empty or partial list
            // instead of an exception.
            return result;
        }

        // Robuster Whitespace-Split (ersetzt LINQ Select/Count.Where/ToList)
        private static List<string> SplitWs(string line)
        {
            var result = new List<string>();
            // Consecutive spaces produce no empty entries, so the column indexes stay fixed
            // however wide df pads its output.
            foreach (var part in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                result.Add(part);
            return result;
        }
   
        /// <summary>
        /// Starts the program without a shell and returns its stdout; if the start or the read
        /// throws, an empty string is returned.
        /// </summary>
        private static string RunCmd(string fileName, string arguments)
        {
            using var p = new Process();
            p.StartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            try
            {
                p.Start();
                string stdout = p.StandardOutput.ReadToEnd();
                // ReadToEnd has already reached the end of the stream, so this wait of up to 3000
                // ms only lets the process exit, and the captured text is returned either way.
                p.WaitForExit(3000);
                return stdout;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Aktualisiert den internen Zustand, indem die Laufwerksbelegung je Laufwerk gespeichert wird.
        /// </summary>
        public bool ChangeLimitLevel()
        {
            // Liste der Laufwerke abrufen
            var drives = this.GetPhysicalDisks();

            // Sicherstellen, dass der Dictionary initialisiert ist
            if (GlobalData.HddUsage == null)
                GlobalData.HddUsage = new Dictionary<string, List<double>>();

            // Alle Laufwerke verarbeiten
            for (int i = 0; i < drives.Count; i++)
            {
                // Keys are full device paths such as "/dev/sda1", so each partition gets its own
                // history list, and devices that disappear keep their old lists.
                if (!GlobalData.HddUsage.ContainsKey(drives[i].Name))
                {
                    GlobalData.HddUsage.Add(drives[i].Name, new List<double>());
                }
                // Appends the rounded percentage, so each list grows by one entry per call.
                GlobalData.HddUsage[drives[i].Name].Add(drives[i].UsagePercent);

            }
            // The result is true even when df produced no disks.
            return true;

        }

        /// <summary>
        /// Computes the used percentage from free space: TotalSize 500 and TotalFreeSpace 125 give
        /// 100 - 25 = 75. It returns 0 when free space is not below the total, and -1 for null, a
        /// zero size or any exception.
        /// </summary>
        public double GetValue(DriveInfo driveInfo)
        {
            try
            {
                if (driveInfo != null)
                {
                    if (driveInfo != null && driveInfo.TotalSize > 0)
                    {
                        if (driveInfo.TotalSize > driveInfo.TotalFreeSpace)
                        {
                            double percentage = (100d * driveInfo.TotalFreeSpace) / driveInfo.TotalSize;
                            return (100 - percentage);
                        }
                        return 0;
                    }
                    return -1;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }


        /// <summary>
        /// Runs df for /dev/&lt;devName&gt; and reads the line after the header, where the first
        /// "digits%" token is the use percentage. It returns -1 when no output came back and 0 when
        /// no percentage was found.
        /// </summary>
        private double GetValForDrive(String devName)
        {
            String ret = LinuxUtils.GetProcessOutput("df", "/dev/" + devName);
            if (ret != null)
            {
                ret = ret.Split(Environment.NewLine, StringSplitOptions.None)[1];
                if (ret != null)
                {
                    // "/dev/sda1          7271400 6411168   484988  93% /";
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[0-9]+%");
                    var match = regex.Match(ret);
                    if (match.Success && Int32.TryParse(match.Value.Replace("%", ""), out int foundValue))
                    {
                        return foundValue;
                    }
                    return 0;
                }
            }
            return -1;
        }

        public List<Dictionary<String, double>> GetAvailableDriveValues()
        {
            var result = new List<Dictionary<String, double>>();
            // Only names longer than three characters are queried, so "sda1" is kept and "sda" is
            // skipped. Each hit becomes its own one-entry dictionary, and drives whose value is -1
            // are left out.
            foreach (String name in LinuxUtils.GetDrives(7).Where(x => x.Length > 3))
            {
                var value = GetValForDrive(name);
                if (value > -1)
                {
                    var dict = new Dictionary<String, double>();
                    dict.Add(name, value);
                    result.Add(dict);
                }
            }
            return result;
        }

        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            // A single entry with an empty Id counts as a placeholder and is replaced by this
            // limit. Otherwise the limit is appended once per distinct Id, so CurrWarnLimit
            // collects every drive limit it has seen.
            if (this.CurrWarnLimit.Count == 1 && this.CurrWarnLimit[0].Id == Guid.Empty)
            {
                this.CurrWarnLimit = new List<WarnLimitsDto>() { warnlimit };
            }
            else
            {
                if (this.CurrWarnLimit.FirstOrDefault(y => y.Id == warnlimit.Id) == null)
                {
                    this.CurrWarnLimit.Add(warnlimit);
                }
            }

            // Nothing is evaluated until ChangeLimitLevel has filled HddUsage, and only the
            // history of the one device named in HddInfo is passed on.
            if (GlobalData.HddUsage != null && GlobalData.HddUsage.Count() > 0
                && warnlimit.HddInfo != null && GlobalData.HddUsage.TryGetValue(warnlimit.HddInfo, out var hddUsage))
            {
                // warnlimit.HddInfo must be a device name already present in HddUsage, otherwise
                // no ticket is raised.
                KeyValuePair<double, double> limit = BayesForLimit.GetLimit(hddUsage, prozent,
                                                                WarnLimitsEnum.HddWarnlimit,
                                                                warnlimit.WarnlimitList.Select(x => x.Value).ToList());


                // Der Benutzer kann die Bereich auch nach belieben anordnen. 80, 60, 40 Prozent sind nur illustrativ.
                // Die reihenfolge muss keinen festen Regeln unterliegen.
                if (limit.Key > warnlimit.CurrentLevel)
                {
                    // A ticket is built only when the computed level is above
                    // warnlimit.CurrentLevel, and the passed limit itself is left unchanged; an
                    // equal or lower level falls through to null.
                    return new WarnLimitsDto()
                    {
                        WarnlimitList = warnlimit.WarnlimitList,
                        CurrentLevel = (int)limit.Key,
                        CurrentValue = limit.Value,
                        DeviceId = warnlimit.DeviceId,
                        Id = warnlimit.Id,
                        IsActive = warnlimit.IsActive,
                        Type = warnlimit.Type
                    };
                }
            }
            // Null means no ticket: there is no history yet, HddInfo is unknown, or the level did
            // not rise.
            return null;
        }
    }
}
