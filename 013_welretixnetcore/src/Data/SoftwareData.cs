/*
 * Describes one installed software entry: its registry key name, display name and version, a long
 * install date and a 64-bit flag.
 */
namespace welreTix.netcore.Data
{
    public class SoftwareData
    {
        public string RegKeyName { get; set; }
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public long InstallDate { get; set; }
        public bool Is64Bit { get; set; }
    }
}
