/*
 * Turns one lshw memory-bank text block into a Memory record by reading labelled lines such as
 * "size:", "slot:" and "clock:". Lines whose label is missing leave their field null, and a size
 * that can't be parsed gives 0.
 */
using System.Security.Permissions;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class Memory
    {
        public string Id { get; set; }
        public string Product { get; set; }
        public string Serial { get; set; }
        public string Description { get; set; }
        public string Clock { get; set; }
        public long Size { get; set; }


        internal static Memory Transform(string data)
        {
            string[] pieces = data.Split('\n');
            var mem = new Memory();
            // Only the first line containing "size:" is used, and its text after the label goes to
            // TransformSize.
            string size = GetValue(pieces, "size:");
            mem.Size = TransformSize(size);
            mem.Serial = GetValue(pieces, "serial:");
            // Id holds the slot text, not a numeric identifier.
            mem.Id = GetValue(pieces, "slot:");
            mem.Product = GetValue(pieces, "product:");
            mem.Description = GetValue(pieces, "description:");
            mem.Clock = GetValue(pieces, "clock:");
            if (mem.Clock != null)
            {
                // Keeps only the text before the first space, e.g. "2667MHz (0.4ns)" becomes
                // "2667MHz".
                mem.Clock = mem.Clock.Split(" ")[0];
            }
            return mem;
        }

        /// <summary>
        /// Returns the size in KiB: "16GiB" gives 16 × 1048576 = 16777216, "512MiB" gives 512 ×
        /// 1024 = 524288, and "Ki" uses factor 1. Units are checked in the order Gi, Mi, Ki. A
        /// value with none of them, or a decimal value such as "1.5GiB", fails Int32.TryParse and
        /// gives 0.
        /// </summary>
        private static long TransformSize(string size)
        {
            try
            {
                double multikator = 1;
                string si = "";
                if (!string.IsNullOrEmpty(size))
                {
                    if (size.Contains("Gi"))
                    {
                        multikator = Math.Pow(1024, 2);
                        si = size.Split("Gi")[0];
                    }
                    else if (size.Contains("Mi"))
                    {
                        multikator = 1024;
                        si = size.Split("Mi")[0];
                    }
                    else if (size.Contains("Ki"))
                    {
                        si = size.Split("Ki")[0];
                    }
                    if (Int32.TryParse(si, out var tyd))
                        return (long)(tyd * multikator);
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
            return 0;
        }


        /// <summary>
        /// Same lookup as in LSHW: the first matching line with the pattern removed and trimmed, or
        /// null.
        /// </summary>
        private static string? GetValue(string[] values, string pattern)
        {
            string data = values.FirstOrDefault(y => y.Contains(pattern));
            if (data != null)
                return data.Replace(pattern, "").Trim();
            return null;
        }
    }
}
