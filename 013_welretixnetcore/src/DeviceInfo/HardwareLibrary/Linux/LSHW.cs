/*
 * Collects Linux hardware facts by running lshw, filling the internal properties with chassis
 * role, device type, boot state, family and memory banks, and adding graphics and disc lists taken
 * from the Linux helper classes. Start drives the whole flow. It reads the first "configuration:"
 * line of the full lshw output, parses its family, chassis and boot tokens in that order, then
 * reruns lshw for the memory class and cuts that output into per-bank blocks for Memory.Transform.
 * The properties stay unset until Start has run. GetDrives works apart from that flow and builds
 * drive DTOs from HddUaageWarnlimitLinux.
 */
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml.XPath;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.Enum;
using System.Runtime.CompilerServices;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.InterimClasses;
using System.Diagnostics;
using Newtonsoft.Json;
using static System.Formats.Asn1.AsnWriter;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class LSHW
    {

        /// <summary>
        /// Set only by GetChassisBoot, and only when the configuration line has a token starting
        /// with "boot".
        /// </summary>
        internal BootState ChassisBootupState { get; set; }

        internal PcRole PCRole { get; set; }
        internal List<GraphicModule> Module { get; set; }
        internal List<Memory> Devices { get; set; }
        internal string MotherBoard { get; set; }
        /// <summary>
        /// Can be written twice in one run: a virtual family sets VirtualServer first, and a later
        /// chassis value such as "desktop" overwrites it with Workstation.
        /// </summary>
        internal DeviceType? DeviceType { get; set; }
        internal BasicDeviceType? BasicDeviceType { get; set; }
        internal List<HardDisc> Discs { get; set; }
        /// <summary>
        /// Holds the whole space-separated token, prefix included, e.g. "family=X"; it is left null
        /// when the family looks virtual.
        /// </summary>
        internal string Family { get; set; }

        /// <summary>
        /// If the first lshw call gives null or empty output, nothing else runs and memory,
        /// graphics and disc properties all stay null.
        /// </summary>
        public void Start()
        {
            string? lshw = LinuxUtils.GetProcessOutputLSHW("");
            Console.WriteLine("LSHW START: " + lshw);
            if (!string.IsNullOrEmpty(lshw))
            {

                // Only the first output line containing "configuration:" is parsed; if there is
                // none, GetConfiguration receives null and does nothing.
                GetConfiguration(lshw.Split(Environment.NewLine)
                    .FirstOrDefault(y => y.Contains("configuration:")));
                // This is a second lshw run restricted to the memory class, so its text is
                // separate from the configuration output above.
                lshw = LinuxUtils.GetProcessOutputLSHW("-C memory");
                if (!string.IsNullOrEmpty(lshw))
                {
                    Devices = GetMemory(lshw);
                }
                this.Module = LinuxGraphicUtils.GetLinuxModule();
                if (this.Module != null)
                {
                    GlobalData.logger.Info("LinuxGraphicUtils GetLinuxModule: " + JsonConvert.SerializeObject(this.Module));
                }
                this.Discs = LinuxDiscUtils.GetDiscs();
                if (this.Discs != null)
                {
                    GlobalData.logger.Info("LinuxDiscUtils GetDiscs: " + JsonConvert.SerializeObject(this.Discs));
                }
            }
        }


        /// <summary>
        /// Converts a size text to bytes using binary multiples, e.g. "1.5G" gives 1.5 × 1073741824
        /// = 1610612736 and "512MiB" matches "512M", giving 536870912.
        /// </summary>
        private static long ParseSizeString(string sizeStr)
        {
            var units = new Dictionary<char, long>
            {
            { 'B', 1 },
            { 'K', 1024 },
            { 'M', 1024 * 1024 },
            { 'G', 1024 * 1024 * 1024 }
        };

            // Only the first number followed directly by an uppercase B, K, M or G is used;
            // lowercase units or text with no unit return 0.
            var match = Regex.Match(sizeStr.Trim(), @"(\d+(?:\.\d+)?)([BKMG])");
            if (!match.Success) return 0;

            double number = double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            char unit = match.Groups[2].Value[0];
            // The cast truncates any fraction of a byte; the largest factor, 1024³, still fits in
            // an int.
            return (long)(number * units[unit]);
        }

        /// <summary>
        /// Tokens are found by a case-insensitive prefix, and the first match of each prefix wins.
        /// Any exception, such as a chassis or boot token without "=", is caught and printed, and
        /// the steps after it are skipped.
        /// </summary>
        private void GetConfiguration(string? config)
        {
            if (!string.IsNullOrEmpty(config))
            {
                try
                {
                    string[] sepparts = config.Split(" ");
                    var family = sepparts.FirstOrDefault(y => y.ToLower().StartsWith("family"));
                    var boot = sepparts.FirstOrDefault(y => y.ToLower().StartsWith("boot"));
                    var chassi = sepparts.FirstOrDefault(y => y.ToLower().StartsWith("chassis"));
                    if (!string.IsNullOrEmpty(family))
                    {
                        // The "vm" test is a substring match, so any family text that contains
                        // those two letters counts as virtual.
                        if (family.ToLower().Contains("virtual") || family.ToLower().Contains("vm"))
                            DeviceType = Data.DeviceType.VirtualServer;
                        else
                            Family = family;
                    }
                    // Chassis is handled after family, so its DeviceType overrides the family
                    // result; boot comes last, so a chassis parse error leaves the boot state
                    // unset.
                    if (!string.IsNullOrEmpty(chassi))
                    {
                        GetPCType(chassi);

                    }
                    if (!string.IsNullOrEmpty(boot))
                    {
                        GetChassisBoot(boot);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("GetConfiguration Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps the chassis value to PCRole, DeviceType or BasicDeviceType. Each case sets only the
        /// properties it names, so the others keep earlier values, e.g. "tablet" changes only
        /// DeviceType.
        /// </summary>
        private void GetPCType(string data)
        {
            Console.WriteLine("type");
            // Takes the text between the first and second "=" and lowercases it; a token with no
            // "=" throws IndexOutOfRangeException, which GetConfiguration catches.
            switch (data.Split("=")[1].ToLower())
            {
                case "desktop":
                    this.PCRole = PcRole.Desktop;
                    this.DeviceType = Data.DeviceType.Workstation;
                    break;
                case "laptop":
                case "notebook":
                case "portable":
                case "sub-notebook":
                    this.PCRole = PcRole.Mobile;
                    this.DeviceType = Data.DeviceType.Mobile;
                    break;
                case "convertible":
                    this.PCRole = PcRole.Maximum;
                    break;
                case "server":
                    this.PCRole = PcRole.Performance_Server;
                    this.DeviceType = Data.DeviceType.Server;
                    break;
                case "embedded":
                    BasicDeviceType = Enum.BasicDeviceType.OtherTerminal;
                    break;
                case "vm":
                case "container":
                    DeviceType = Data.DeviceType.VirtualServer;
                    break;
                case "tablet":
                    DeviceType = Data.DeviceType.Mobile;
                    break;
                case "handset":
                case "watch":
                    BasicDeviceType = Enum.BasicDeviceType.Phone;
                    break;
                // An unknown chassis only resets PCRole to its default; DeviceType keeps any value
                // set from the family.
                default:
                    PCRole = default;
                    break;
            }
            Console.WriteLine(" " + this.PCRole.ToString() + " " + this.DeviceType.ToString());
        }

        /// <summary>
        /// "normal" maps to Safe, "warning" and "critical" map to Warning, and anything else,
        /// including an empty value, maps to Other.
        /// </summary>
        private void GetChassisBoot(string data)
        {
            string mod = data.Split("=")[1];

            switch (mod.ToLower())
            {
                case "normal"://boot=normal
                    ChassisBootupState = BootState.Safe;
                    break;
                case "warning":
                case "critical":
                    ChassisBootupState = BootState.Warning;
                    break;
                default:
                    ChassisBootupState = BootState.Other;
                    break;
            }
            Console.WriteLine("ch boot" + ChassisBootupState.ToString());
        }

        /// <summary>
        /// Builds a GraphicModule from one lshw display block, reading the driver and product lines
        /// with GetValue; the device id comes from the GPU manager log when that file's text is not
        /// null.
        /// </summary>
        private GraphicModule GetDisplay(string value)
        {
            string[] pieces = value.Split('\n');
            GraphicModule graphicModule = new GraphicModule();
            graphicModule.InstalledDrivers = GetValue(pieces, "configuration: driver=");

            graphicModule.Name = GetValue(pieces, "product:");
            string drivedModule = LinuxUtils.GetFile("/var/log/gpu-manager.log");
            if (drivedModule != null)
            {
                graphicModule.DeviceId = GetValue(drivedModule.Split('\n'), "Vendor/Device Id:");
            }
            return graphicModule;
        }

        /// <summary>
        /// Returns one Memory per "*-bank" block, or an empty list when the output has no bank.
        /// </summary>
        private List<Memory> GetMemory(string memories)
        {
            // Everything from the first "*-cache" on is dropped, so bank blocks that come after a
            // cache section are not parsed.
            memories = memories.Split("*-cache")[0];
            List<Memory> numbers = new List<Memory>();
            // Skip(1) drops the header text before the first bank marker.
            foreach (string value in memories.Split("*-bank").Skip(1))
            {
                numbers.Add(Memory.Transform(value));
            }
            return numbers;
        }


        /// <summary>
        /// Returns the first line that contains the pattern, with every occurrence of the pattern
        /// removed and whitespace trimmed; returns null when no line matches.
        /// </summary>
        private static string? GetValue(string[] values, string pattern)
        {
            string data = values.FirstOrDefault(y => y.Contains(pattern));
            if (data != null)
                return data.Replace(pattern, "").Trim();
            return null;
        }


        /// <summary>
        /// Each physical disk becomes one DTO tagged with the global device id. If one disk throws,
        /// the error is logged and that disk is left out, while the others are still added.
        /// </summary>
        internal static List<DriveInformationDeviceDto> GetDrives()
        {
            var result = new List<welreTix.netcore.Data.DriveInformationDeviceDto>();
            HddUaageWarnlimitLinux linuxHdd = new HddUaageWarnlimitLinux();
            foreach (var disk in linuxHdd.GetPhysicalDisks())
            {
                try
                {

                    welreTix.netcore.Data.DriveInformationDeviceDto diskInformation = new welreTix.netcore.Data.DriveInformationDeviceDto();
                    diskInformation.DeviceGuid = GlobalData.DeviceId;
                    diskInformation.DriveLetter = disk.Name;
                    diskInformation.Name = null;
                    diskInformation.IsReady = true;
                    diskInformation.Serial = "";
                    // The casts truncate, so a disk of 465.8 GB is stored as 465; Name is null, so
                    // the log line below shows an empty name.
                    long? totala = (long)disk.TotalGB;
                    long? usensd = (long)disk.UsedGB;
                    diskInformation.MemoryCapacity = totala;
                    diskInformation.MemoryUsed = usensd;

                    result.Add(diskInformation);
                    GlobalData.logger.Info($"Add DRIVE: {diskInformation.Name} {diskInformation.MemoryCapacity} {diskInformation.MemoryUsed}");
                }
                catch (Exception e)
                {

                    GlobalData.logger.Error("GetDriveInformation AddOneDevice " + e);

                }
            }
            return result;
        }

        /// <summary>
        /// Reads all of standard output before WaitForExit, so the child can't stall on a full
        /// output pipe while this method waits for it.
        /// </summary>
        private static string RunCommand(string fileName, string arguments)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
