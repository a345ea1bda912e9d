/*
 * Samples RAM usage on Linux for the warn-limit logic. ChangeLimitLevel reads MemTotal and
 * MemAvailable from /proc/meminfo through GetMemoryUsage and appends the used percentage to the
 * shared GlobalData.RamUsage history. IsTicket passes that history and the configured limit values
 * to BayesForLimit.GetLimit and returns a new DTO only when the level rises above the limit's
 * current one. GetRamUsage is a separate path built on MemFree through Transform, GetVal and
 * GetInProcent; it reports either a percentage or the free amount.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

namespace welreTix.netcore.DeviceInfo.Limits
{
    /// <summary>
    /// Ram useage for Linux
    /// </summary>
    internal class RamUsageLimitLinux : ILimit
    {

        public bool UseReverseValueOrder { get; set; }
        public Boolean IsActivState { get; set; }
        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        /// <summary>
        /// Adds one sample per call; false comes back only if appending to RamUsage throws, because
        /// GetMemoryUsage handles its own errors.
        /// </summary>
        public bool ChangeLimitLevel()
        {
            try
            {
                double currentRam = GetMemoryUsage();
                GlobalData.RamUsage.Add(currentRam);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
                // CurrWarnLimit is replaced on every call, so it holds only the most recent limit.
                this.CurrWarnLimit = new List<WarnLimitsDto>() { warnlimit };
                
                // The whole RamUsage history is evaluated, not just the latest sample.
                KeyValuePair<double, double> limit = BayesForLimit.GetLimit(GlobalData.RamUsage, prozent, 
                                                                WarnLimitsEnum.RamWarnlimit, 
                                                                warnlimit.WarnlimitList.Select(x=> x.Value).ToList());
                
                // Der Benutzer kann die Bereich auch nach belieben anordnen. 80, 60, 40 Prozent sind nur illustrativ.
                // Die reihenfolge muss keinen festen Regeln unterliegen.
                if (limit.Key > warnlimit.CurrentLevel)
                {
                    // A ticket is built only when the level exceeds the limit's current level;
                    // otherwise null is returned.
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
            
            return null;
        }

        /// <summary>
        /// Uses MemFree rather than the MemAvailable read by GetMemoryUsage, so the two percentages
        /// can differ. ramvalue stays 0 when the file is empty or MemTotal could not be read.
        /// </summary>
        public void GetRamUsage(out double ramvalue, Boolean isInProcent)
        {
            ramvalue = 0;
            String memInfoFile = LinuxUtils.GetFile("/proc/meminfo");
            if (!String.IsNullOrEmpty(memInfoFile))
            {
                KeyValuePair<double, double> transformedValues = this.Transform(memInfoFile);
                if (transformedValues.Key > 0) // 0 = Fehler Total darf nicht 0 sein.
                {
                    ramvalue = GetInProcent(transformedValues, isInProcent);
                }
            }
        }
        public double GetMemoryUsage()
        {
            try
            {
                double memTotal = 0;
                double memAvailable = 0;

                foreach (var line in System.IO.File.ReadLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                    {
                        var parts = line.Split(':', StringSplitOptions.RemoveEmptyEntries);
                        // Takes the number before the unit, so "MemTotal:       8000000 kB" gives
                        // 8000000. Both values share the kB unit, so the ratio needs no
                        // conversion.
                        memTotal = double.Parse(parts[1].Trim().Split(' ')[0],
                                                System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    {
                        var parts = line.Split(':', StringSplitOptions.RemoveEmptyEntries);
                        memAvailable = double.Parse(parts[1].Trim().Split(' ')[0],
                                                    System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Reading stops as soon as both values have been found.
                    if (memTotal > 0 && memAvailable > 0)
                        break;
                }

                // Without MemTotal, 0 is reported instead of dividing by zero.
                if (memTotal <= 0)
                    return 0;

                // Example: a total of 8000000 with 2000000 available gives 75%. If MemAvailable
                // was never found it stays 0 and the result is 100.
                double usedPercent = (memTotal - memAvailable) / memTotal * 100;
                return Math.Clamp(usedPercent, 0, 100);
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("RAMUSAGE ERROR: " + e);
                return 0;
            }
        }

        /// <summary>
        /// Returns the pair (MemTotal, MemFree). If either line is missing, the default pair (0, 0)
        /// signals failure to GetRamUsage.
        /// </summary>
        private KeyValuePair<double, double> Transform(String res)
        {
            string[] lines = res.Split(Environment.NewLine, StringSplitOptions.None);
            string mTotal = lines.FirstOrDefault(y => y.StartsWith("MemTotal:"));
            string mFree = lines.FirstOrDefault(y => y.StartsWith("MemFree:"));

            if (mTotal != null && mFree != null)
            {
                double total = GetVal(mTotal, "MemTotal:");
                double free = GetVal(mFree, "MemFree:");
                return new KeyValuePair<double, double>(total, free);
            }
            return default(KeyValuePair<double, double>);
        }
        private Double GetVal(String str, String sep)
        {
            // Removes the label and the kB unit and parses the remainder with the current culture,
            // leading and trailing spaces allowed; a parse failure gives 0.
            str = str.Replace(sep, "");
            if (str.Contains("kB"))
            {
                str = str.Replace("kB", "");
            }
            if (!String.IsNullOrWhiteSpace(str) &&
                double.TryParse(str, out double result))
            {
                return result;
            }
            return 0;
        }

        private double GetInProcent(KeyValuePair<double, double> answer, Boolean isInProcent)
        {
            if (isInProcent)
            {
                double total = answer.Key;
                // Used memory is total minus free: a total of 8000000 with 2000000 free gives 75
                // percent.
                double used = answer.Key - answer.Value;
                return (used / total) * 100;
            }
            else
            {
                // Free kB divided by 1048576, so 4194304 kB free gives 4.
                return answer.Value / (1024 * 1024);
            }
        }





    }
}
