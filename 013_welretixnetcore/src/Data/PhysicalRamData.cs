/*
 * Describes installed RAM as totals and slot counts, plus a list of per-module PhysicalRamUnit
 * entries.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class PhysicalRamData
    {
        /// <summary>
        /// Seeds AvailableRamUnits with an empty list so callers can Add without a null check. The
        /// setter can still replace it with null.
        /// </summary>
        public PhysicalRamData()
        {
            AvailableRamUnits = new List<PhysicalRamUnit>();
        }
        public long TotalRamSize { get; set; }
        public int TotalRamSlots { get; set; }
        public int UsedRamSlots { get; set; }
        public int RamSpeed { get; set; }
        public List<PhysicalRamUnit> AvailableRamUnits { get; set; }
    }

    /// <summary>
    /// One memory module with its size, both speeds and its identifying strings.
    /// </summary>
    public class PhysicalRamUnit
    {
        public long Size { get; set; }
        public int MaxSpeed { get; set; }
        public int Speed { get; set; }
        public string Manufacturer { get; set; }
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
    }
}
