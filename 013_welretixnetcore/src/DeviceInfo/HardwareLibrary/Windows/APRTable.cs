using System.Diagnostics;
using System.Text.RegularExpressions;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// The machine's address resolution table: IP and MAC of the neighbours it has talked to. Windows
    /// answers `arp -a`; Linux keeps it in /proc/net/arp. MACs are upper case with dashes.
    /// </summary>
    public class APRTable : IAprTable
    {
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }

        public List<IAprTable> GetAPRTable()
        {
            var table = new List<IAprTable>();
            string text;
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using var process = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                else
                {
                    text = File.Exists("/proc/net/arp") ? File.ReadAllText("/proc/net/arp") : string.Empty;
                }
            }
            catch (Exception)
            {
                return table;
            }

            foreach (Match match in Regex.Matches(text, @"(\d{1,3}(?:\.\d{1,3}){3})\s+(?:0x\w+\s+0x\w+\s+)?([0-9a-fA-F]{2}(?:[-:][0-9a-fA-F]{2}){5})"))
            {
                string mac = match.Groups[2].Value.Replace(':', '-').ToUpperInvariant();
                if (mac != "00-00-00-00-00-00" && mac != "FF-FF-FF-FF-FF-FF")
                {
                    table.Add(new APRTable { IPAddress = match.Groups[1].Value, MacAddress = mac });
                }
            }
            return table;
        }
    }
}
