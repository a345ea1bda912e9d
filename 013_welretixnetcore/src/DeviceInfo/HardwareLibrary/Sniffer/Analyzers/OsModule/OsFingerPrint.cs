/*
 * Collects one fingerprint block: its comment lines, Class and CPE entries, and a 15-slot array of
 * test response lists. A slot stays null until its test line is read.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public class OsFingerPrint
    {
        public List<string> Description { get; set; } = new List<string>();

        public List<string> Fingeprint { get; set; } = new List<string>();


        public List<FingerPrintPacketResponse>[] Responses { get; set; } = new List<FingerPrintPacketResponse>[15];


        public List<OsClass> ClassName { get; set; } = new List<OsClass>();

        public List<CPE> OperationSystems { get; set; } = new List<CPE>();
    }
}
