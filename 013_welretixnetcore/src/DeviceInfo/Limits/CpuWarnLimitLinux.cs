/*
 * Samples CPU load on Linux for the warn-limit logic. ChangeLimitLevel turns the one-minute load
 * average from /proc/loadavg into a percentage, caches it and appends it to the shared
 * GlobalData.CpuUsage history. IsTicket hands that whole history, the caller's percentage and the
 * configured limit values to BayesForLimit.GetLimit, and builds a new warn-limit DTO when a level
 * above zero comes back. GetUsage reports the cached sample, so it reflects a reading only after
 * ChangeLimitLevel has run.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

namespace welreTix.netcore.DeviceInfo.Limits
{
    internal class CpuWarnLimitLinux : ILimit
    {
        /// <summary>
        /// Last sample written by ChangeLimitLevel and read by GetUsage; it is 0 until the first
        /// sample.
        /// </summary>
        private float _currentValue;

        public bool UseReverseValueOrder { get; set; }
        public Boolean IsActivState {  get; set; }
        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        /// <summary>
        /// Aktualisiert den aktuellen CPU-Wert (durchschnittliche Auslastung).
        /// </summary>
        public bool ChangeLimitLevel()
        {
            _currentValue = GetAverageCpuUsage();
            GlobalData.CpuUsage.Add(_currentValue);
            return true;
        }

        /// <summary>
        /// Liefert die durchschnittliche CPU-Auslastung (0–100%) über /proc/loadavg.
        /// </summary>
        public float GetAverageCpuUsage()
        {
            try
            {
                string content = File.ReadAllText("/proc/loadavg");
                // The file holds space-separated fields, and only the first one, the one-minute
                // load average, is used.
                var parts = content.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < 1)
                    return 0;

                // Invariant culture keeps the decimal point from being misread on locales that use
                // a comma, and a failed parse yields 0.
                if (!float.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out float loadAvg))
                    return 0;

                int coreCount = Environment.ProcessorCount;
                // The load is taken per core and scaled to percent: a load of 2.0 on 4 cores gives
                // 50, while 6.0 on 4 cores gives 150, which is clamped to 100.
                float usagePercent = (loadAvg / coreCount) * 100f;
                return Math.Clamp(usagePercent, 0f, 100f);
            }
            catch (Exception e)
            {
                // Any read or parse failure, for example a missing /proc/loadavg, is logged and
                // reported as 0 usage.
                GlobalData.logger.Error("CPU ERROR: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Reads /proc/stat and prefers the aggregate "cpu " line; if that line is not found, it
        /// sums the per-core percentages of every line starting with "cpu" whose utilization
        /// parsed.
        /// </summary>
        private float GetCurrentUsage()
        {
            string line = LinuxUtils.GetFile("/proc/stat");
            if (!String.IsNullOrEmpty(line))
            {
                GlobalData.logger.Info("GetCurrentUsage readFile: " + line);
                var firstCpu = line.Split(Environment.NewLine, StringSplitOptions.None)
                              .FirstOrDefault(x => x.StartsWith("cpu "));
                GlobalData.logger.Info("GetCurrentUsage: val: " + firstCpu);
                if (firstCpu != null)
                {

                    return GetUtilization(firstCpu) * 100;
                }
                else
                {
                    GlobalData.logger.Info("GetCurrentUsage: val: NULL");
                    var cpus = new List<float>();
                    foreach (var lineItem in line.Split(Environment.NewLine, StringSplitOptions.None))
                    {
                        if (lineItem.StartsWith("cpu"))
                        {
                            var utilization = GetUtilization(lineItem);
                            if (utilization > -1)
                            {
                                cpus.Add(utilization * 100);
                            }
                        }
                    }
                    return cpus.Sum();
                }

            }
            return 0;
        }

        private float GetUtilization(string line)
        {
            // Drops the empty tokens left by repeated spaces and the cpu label, leaving only the
            // counters, and treats the fourth counter as idle time. For "cpu  100 0 50 850 0 0 0"
            // the sum is 1000 and the result is 1 - 850/1000 = 0.15. Fewer than five counters, or
            // an unparsable idle value, gives -1.
            var parts = line.Split(" ", StringSplitOptions.None).Where(y => y != "" && !y.StartsWith("cpu")).ToList();
            if (parts.Count() > 4 && Int32.TryParse(parts[3], out int idlevalue))
            {
                return 1 - (float)idlevalue / parts.Select(y => Int32.Parse(y)).Sum();
            }
            return -1;
        }

        /// <summary>
        /// Bestimmt anhand der Bayes-Logik, ob eine WarnLimit-Überschreitung vorliegt.
        /// </summary>
        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            // Key is used as the resulting level and Value as the stored value; the whole CpuUsage
            // history is evaluated, not only the latest sample.
            KeyValuePair<double, double> limit = BayesForLimit.GetLimit(GlobalData.CpuUsage, prozent,
                                                  WarnLimitsEnum.CpuWarnlimit,
                                                  warnlimit.WarnlimitList.Select(x => x.Value).ToList());

            if (limit.Key > 0)
            {
                warnlimit.CurrentValue = limit.Value;
                // CurrWarnLimit is replaced only when a limit triggers, and it then holds just
                // this one entry.
                this.CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };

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

            // A level of zero or below means no ticket, which is signalled by null.
            return null;
        }

        /// <summary>
        /// Liefert den letzten gültigen CPU-Wert.
        /// </summary>
        public void GetUsage(out float cpuvalue)
        {
            try
            {
                cpuvalue = _currentValue;
            }
            catch (Exception)
            {
                cpuvalue = 0;
            }
        }
    }
}
