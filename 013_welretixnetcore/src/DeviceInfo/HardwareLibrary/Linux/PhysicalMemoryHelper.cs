/*
 * Reads the MemTotal line of /proc/meminfo and returns its first number multiplied by 1000, or 0
 * when the file is empty or the line or number is missing or can't be parsed.
 */
using welreTix.netcore.Enum;
using System.Text.RegularExpressions;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class PhysicalMemoryHelper
    {
        public static long GetMaxPhysicalMemoryAvailability()
        {            
            return GetMaxLinux();
        }

        /// <summary>
        /// Reads the value of max available physical Memory from /proc/meminfo
        /// </summary>
        private static long GetMaxLinux()
        {
            // Example: "MemTotal: 16314024 kB" matches "16314024" and returns 16314024000.
            var ram_txt = LinuxUtils.GetFile("/proc/meminfo");
            if (!string.IsNullOrEmpty(ram_txt))
            {
                string? memtotal = ram_txt.Split(Environment.NewLine)
                    .FirstOrDefault(y => y.Contains("MemTotal"));
                if (memtotal != null)
                {
                    Regex regex = new Regex(@"[0-9]+");
                    Match match = regex.Match(memtotal);
                    if (match.Success)
                    {
                        Console.WriteLine(match.Value);
                        if (memtotal != null &&  long.TryParse(match.Value, out var gb))
                        {
                            return gb * 1000;
                        }
                    }
                }
            }
            return 0;
        }
    }
}
