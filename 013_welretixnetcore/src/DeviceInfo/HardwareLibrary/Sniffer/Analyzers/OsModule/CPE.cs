/*
 * Holds one parsed CPE entry as WrapperOs.GetCPE fills it: the part kind, vendor, product,
 * dot-split version and update, edition and language.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public class CPE
    {
        public string VendorName { get; set; }
        public CPEEnum? CPEPartOf { get; set; }
        public string Product { get; set; }
        public string[] Version { get; set; }
        public string[] Update { get; set; }
        public string Edition { get; set; }
        public string Language { get; set; }
    }
}
