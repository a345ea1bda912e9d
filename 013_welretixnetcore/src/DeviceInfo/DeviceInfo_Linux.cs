/*
 * Collects hardware and operating-system identity data on Linux by running lscpu, dmidecode, lsblk
 * and df and by reading files under /proc, /sys and /etc, and it drives the agent's periodic
 * device updates, reports, heartbeats and log watching. GetDeviceInfo builds the first device
 * record with two hardware hashes, and it creates the Report list that InitializeReportService,
 * CreateGateway and ReportTick later fill and walk. Within this class Report is assigned only
 * there, so those methods expect GetDeviceInfo to have run. InitializeReportService starts a
 * watcher on /var/log, adds the report objects, and then creates and starts the log readers;
 * FileChanged later flags a reader through its AtWait property when its log changes. State is
 * shared through the static GlobalData: the connection, monitoring settings, device id, cached
 * device data and pending power states.
 */
using System.Diagnostics;
using System.Text.RegularExpressions; 
using welreTix.netcore.Enum;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller;
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.Interfaces;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.Reports;
using welreTix.netcore.Watcher;
using welreTix.netcore.Helper;

namespace welreTix.netcore.DeviceInfo
{
    

    /// <summary>
    /// class for devic einfo data for linux os
    /// </summary>
    public class DeviceInfo_Linux : IDeviceInfo
    {
        #region PRIVAT
        /// <summary>
        /// helper for error events
        /// </summary>
        private PartitionChanger? _partitionChanger;
        /// <summary>
        /// file watcher to watch  log fiel changes
        /// </summary>
        private FileSystemWatcher _file;
        /// <summary>
        /// down event wacher
        /// </summary>
        private Apport _apport;
        /// <summary>
        /// upmenu event watcher
        /// </summary>
        private Auth _auth;
        /// <summary>
        /// syslog events watcher
        /// </summary>
        private KernLog _kern;
        /// <summary>
        /// lan events watcher
        /// </summary>
        private LanController _lan;
        /// <summary>
        /// install events watcher
        /// </summary>
        private DKPG _dkpg;

        /// <summary>
        /// Created by StartReaders only when the auth reader returns session data; it stays null
        /// otherwise.
        /// </summary>
        private ShutdownWriter _shutdownWriter;
        #endregion

        /// <summary>
        /// One logger instance serves this class and is also handed to both controllers built in
        /// the constructor.
        /// </summary>
        private readonly ILogger<DeviceInfo_Linux> _logger;
        /// <summary>
        /// Used only by Tick, in the less critical update cycle, to push device info into the
        /// database.
        /// </summary>
        private readonly LinuxUpdateController updateController;
        /// <summary>
        /// Used only by Tick, in the same cycle, to start handling of provided mount files.
        /// </summary>
        private readonly MountDirectoryController provideController;



        /// <summary>
        /// get set for connectivity report
        /// </summary>
        public List<IReportRespository> Report { get; set; }


        /// <summary>
        /// event for added ata devices
        /// </summary>
        public EventHandler<AtaDeviceAdded>? DevicesAdded { get; private set; }

        /// <summary>
        /// inn and out times
        /// </summary>
        private long tickold = -1;
        /// <summary>
        /// Last count seen by ReportTick, kept apart from tickold so the device tick and the report
        /// tick de-duplicate on their own; -1 before the first call.
        /// </summary>
        private long reporttickold = -1;

        /// <summary>
        /// source for canceltoken 
        /// </summary>
        private CancellationTokenSource _cancelationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// load constructor
        /// </summary>
        /// <param name="logger"></param>
        public DeviceInfo_Linux(ILogger<DeviceInfo_Linux> logger)
        {
            // Both controllers receive this same logger, so it must be assigned before they are
            // built.
            _logger = logger;
            this.updateController = new LinuxUpdateController(_logger);
            this.provideController = new MountDirectoryController(_logger);
        }

        /// <summary>
        /// Get Device info for installation
        /// </summary>
        /// <returns></returns>
        public NewDeviceDto GetDeviceInfo()
        {
            // The architecture is stored globally first because the ARM checks below and other
            // code read GlobalData.DeviceArchitecture; lscpu runs again for retVal.Architecture
            // further down.
            GlobalData.DeviceArchitecture = GetArchitecture();
            Console.WriteLine($"GetArchitecture: {GlobalData.DeviceArchitecture}");

            // Both 32-bit and 64-bit ARM switch the serial, board, CPU and manufacturer lookups to
            // the /proc and /sys file readers, because dmidecode data is not used on those boards
            // here.
            bool isArm = GlobalData.DeviceArchitecture == ArchitectureEnum.Arm || GlobalData.DeviceArchitecture == ArchitectureEnum.Arm64;

            // Each field is filled in turn and echoed to the console; a failing lookup yields
            // "Unknown", an empty string or 0 rather than an exception, so the record is always
            // returned.
            NewDeviceDto retVal = new NewDeviceDto();

            /// ermitteln des namens des geräts
            retVal.Name = GetDeviceName();

            Console.WriteLine("Name: " + retVal.Name);

            /// ermitteln des OS des geräts
            retVal.OperatingSystem = GetOs();

            Console.WriteLine("OS: " + retVal.OperatingSystem);

            /// ermitteln der OS version des geräts
            retVal.OsVersion = GetOsVersion();

            Console.WriteLine("OS Version: " + retVal.OsVersion);

            /// ermitteln der Art der hardware des geräts
            retVal.Architecture = GetArchitecture();

            Console.WriteLine($"Architecture: {retVal.Architecture}");

            /// ermittle die seriennummer der festpaltte des geräts
            retVal.HardDiskSerial = GetMainHardDriveInfo() ?? GetHardDriveInfo();

            // GetMainHardDriveInfo returns null only when the root disk cannot be found, so only
            // then does the ?? above fall back to the joined lsblk list from GetHardDriveInfo.
            Console.WriteLine("HardDiskSerial: " + retVal.HardDiskSerial);
            // Every diagnostic line that calls a drive method reruns its df and lsblk commands, so
            // these output lines spawn further processes.
            Console.WriteLine("MAIN-HardDiskSerial: " + GetMainHardDriveInfo());

            _logger.LogInformation("HardDiskSerial: " + retVal.HardDiskSerial);
            _logger.LogInformation("Get-HardDiskSerial: " + GetHardDriveInfo());
            _logger.LogInformation("Get-MAIN-HardDiskSerial: " + GetMainHardDriveInfo());

            /// ermittle die OS id des geräts
            Guid? deviceId = GetUniqueId();
            // When /etc/machine-id cannot be read or parsed, the serial id falls back to the
            // string of Guid.Empty, and that string still goes into both hashes below.
            if (deviceId.HasValue && deviceId != Guid.Empty)
            {
                retVal.DeviceSerialId = deviceId.Value.ToString();
            }
            else
            {
                retVal.DeviceSerialId = Guid.Empty.ToString();
            }

            Console.WriteLine("OS ID: " + retVal.DeviceSerialId);

            /// ermittle die seriennummer des geräts
            retVal.SerialNumber = isArm ? GetSystemSerialNumber_Arm() : GetSystemSerialNumber();

            Console.WriteLine("Serial Number: " + retVal.SerialNumber);

            /// ermittle die seriennummer des mainboards
            retVal.MotherboardSerial = isArm ? GetMainboardSerialNumber_ARM() : GetMainboardSerialNumber();
            // The older board serial feeds only NodeId; on x86 it is the same dmidecode call as
            // the current one, while on ARM it reads only the device-tree file, without the DMI
            // fallback.
            string oldMB = isArm ? GetMainboardSerialNumber_ARM_Old() : GetMainboardSerialNumber();

            Console.WriteLine("Mainboard Serial Number: " + retVal.MotherboardSerial);

            /// ermittle die seriennummer des prozessors
            retVal.CpuSerial = isArm ? GetCpuSerialNumber_ARM() : GetCpuSerialNumber();
            // On x86 the older CPU value is the same lscpu call as the current one, so NodeId and
            // NewAuthHash differ only on ARM, where the board-serial part of the CPU value may
            // differ.
            string oldCPU = isArm ? GetCpuSerialNumber_ARM_Old() : GetCpuSerialNumber();

            Console.WriteLine("CPU Serial Number: " + retVal.CpuSerial);

            /// ermittle den prozessortyp des geräts
            retVal.CpuType = GetCpuType();

            Console.WriteLine("CPU Type: " + retVal.CpuType);

            /// ermittle den hersteller des geräts
            retVal.Manufacturer = isArm ? GetSystemManufacturer_ARM() : GetSystemManufacturer();

            Console.WriteLine("System Manufacturer: " + retVal.Manufacturer);

            retVal.PhysicalRamSize = GetRamSize();

            Console.WriteLine($"PhysicalRamSize: {retVal.PhysicalRamSize}");

            /// ermitteln des OS ags des geräts
            retVal.AgentOsType = AgentOsType.Linux;

            // A failure in the version read or the hashing is only printed, so NodeId, NewAuthHash
            // and the Report list may stay unset while the record is still returned.
            try
            {
                /// ermittle version des msi
                retVal.GALRINORClientPackageVersions = ReadMSIVersion();
              
                /// ermittle den hash
                retVal.NodeId = SecurityController.GenerateDeviceIDHardwareHash(oldCPU, oldMB, retVal.HardDiskSerial, retVal.DeviceSerialId);
                // NodeId is built from the older ARM CPU and board values and NewAuthHash from the
                // current ones; both share the disk serial and the machine id, so a change of any
                // shared input changes both hashes.
                retVal.NewAuthHash = SecurityController.GenerateDeviceIDHardwareHash(retVal.CpuSerial, retVal.MotherboardSerial, retVal.HardDiskSerial, retVal.DeviceSerialId);

                /// initialisiere report service
                Report = new List<IReportRespository>();
            }
            catch (Exception ex)
            {
                Console.WriteLine("get dev info " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// read msi version in linux os
        /// </summary>
        /// <returns></returns>
        private string ReadMSIVersion()
        {
            // The version is resolved in three steps: the installed package state, then the
            // MSIVersion value in the SoftwareServiceClient store, then the constant "1.0.0".
            string? msiVersion = null;
            try
            {
                // A thrown error and an empty answer lead to the same fallback, because the check
                // after the try only tests for null or empty.
                msiVersion = LinuxUtils.GetDKPGVersionState("welretix-agent");
                GlobalData.logger.Info("ReadMSIVersion()" + msiVersion);
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("ReadMSIVersion()" + e.Message);
                Console.WriteLine("msi ex" + e.Message);
            }

            if (string.IsNullOrEmpty(msiVersion))
            {
                try
                {
                    // The stored value is tried only when the package query gave nothing; an error
                    // here is printed and the constant below is used.
                    msiVersion = LinuxUtils.GetFromFileValue("SoftwareServiceClient", "MSIVersion");
                }
                catch (Exception ex)
                {

                    Console.WriteLine("msi 2 ex" + ex.Message);
                }

                if (string.IsNullOrEmpty(msiVersion))
                {
                    return "1.0.0";
                }
            }

            return msiVersion;
        }

        /// <summary>
        /// get ram size
        /// </summary>
        /// <returns></returns>
        private long GetRamSize()
        {
            // Reads the whole of /proc/meminfo; when the file is missing or empty, or has no
            // MemTotal line, the method returns 0, which UpdateInfo treats as "unknown" and does
            // not report.
            string? ram = LinuxUtils.GetFile("/proc/meminfo");

            if (!string.IsNullOrEmpty(ram))
            {
                // Splitting on Environment.NewLine works because on Linux that is "\n", the
                // separator the kernel uses in this file.
                string[] ramData = ram.Split(Environment.NewLine);
                string? memInfo = ramData.FirstOrDefault(y => y.StartsWith("MemTotal:"));
                if (!string.IsNullOrEmpty(memInfo))
                {
                    // MemTotal is given in kB and is scaled by 1000 here: the line "MemTotal:
                    // 16314732 kB" gives 16314732, and the method returns 16314732000.
                    return (long)(GetVal(memInfo, "MemTotal:") * Math.Pow(10, 3));
                }
            }

            return 0;
        } 
        /// <summary>
        /// get val
        /// </summary>
        /// <param name="str"></param>
        /// <param name="sep"></param>
        /// <returns></returns>
        private double GetVal(string str, string sep)
        {
            // Removes the label and the unit, leaving the padded number, for example "   16314732
            // "; double.TryParse accepts the leading and trailing blanks under its default number
            // style.
            str = str.Replace(sep, "");

            if (str.Contains("kB"))
            {
                str = str.Replace("kB", "");
            }

            double val;

            if (!string.IsNullOrWhiteSpace(str) && double.TryParse(str, out val))
            {
                return val;
            }

            // Any text that still fails to parse, or only whitespace, yields 0 rather than an
            // exception.
            return 0;
        }

        /// <summary>
        /// Get Linux Information
        /// </summary>
        /// <param name="deviceSerial"></param>
        /// <param name="boardSerial"></param>
        /// <param name="cpuType"></param>
        /// <param name="cpuSerial"></param>
        /// <param name="manufacturer"></param>
        public static void GetLinuxSerials(out string deviceSerial, out string boardSerial, out string cpuType, out string cpuSerial, out string manufacturer)
        {
            // All outputs start empty so that the caller gets empty strings, not nulls, when
            // dmidecode produces nothing.
            deviceSerial = string.Empty;
            boardSerial = string.Empty;
            cpuType = string.Empty;
            cpuSerial = string.Empty;
            manufacturer = string.Empty;

            // Runs dmidecode with no arguments to get every DMI table in one text; the later steps
            // pick values out of that single output by label.
            string? CpuInfo = GetProcessOutput("dmidecode", "");

            GlobalData.logger.Info(CpuInfo);

            if (!string.IsNullOrEmpty(CpuInfo))
            {
                // Splits the output into lines; each label test below is a substring check on a
                // whole line.
                string[] splitSerialData = SplitData(CpuInfo);

                // The first and second lines that contain "Serial Number" are taken as the device
                // and board serials; the code indexes both, so it needs at least two such lines.
                string[] serialData = splitSerialData.Where(x => x.Contains("Serial Number")).ToArray();

                // SplitRegex drops the label: "\tSerial Number: ABC123" becomes "ABC123"; the tab
                // check after it removes any tab that is still left.
                deviceSerial = SplitRegex(serialData[0], "Serial Number:");
                
                if (deviceSerial != null && deviceSerial.Contains('\t'))
                {
                    deviceSerial = deviceSerial.Replace("\t", "");
                }

                boardSerial = SplitRegex(serialData[1], "Serial Number:");

                if (boardSerial != null && boardSerial.Contains('\t'))
                {
                    boardSerial = boardSerial.Replace("\t", "");
                }

                // Each serial stands in for the other when one is empty, so a lone board serial
                // also becomes the device serial and the reverse.
                if (string.IsNullOrEmpty(boardSerial))
                {
                    boardSerial = deviceSerial;
                }
                else if (string.IsNullOrEmpty(deviceSerial))
                {
                    deviceSerial = boardSerial;
                }

                // The first line containing "UUID:" supplies the value returned as cpuSerial; when
                // there is no such line, uuid is null and the call below hits null.
                string? uuid = (from x in splitSerialData where x.Contains("UUID:") select x).FirstOrDefault();

                cpuSerial = SplitRegex(uuid, "UUID:");

                if (cpuSerial != null && cpuSerial.Contains('\t'))
                {
                    cpuSerial = cpuSerial.Replace("\t", "");
                }

                // Several DMI sections carry a Manufacturer line; the first one with a non-empty
                // value wins, in output order.
                foreach (string man in splitSerialData.Where(y => y.Contains("Manufacturer:")))
                {
                    manufacturer = SplitRegex(man.Trim(), "Manufacturer:").Trim();
                    if(!string.IsNullOrEmpty(manufacturer))
                        break;
                }

                // The CPU type comes from the "Processor Information" section, combined as
                // manufacturer plus family by the array overload below.
                cpuType = GetCpuType(splitSerialData);
            }
        }


        /// <summary>
        /// Runs lscpu and returns the text between the first and second colon of its output,
        /// trimmed, or "Unknown" when there is no colon or the process cannot be started.
        /// </summary>
        public static string GetCpuSerialNumber()
        {
            try
            {
                // The process is disposed at the end of the try block because of the using
                // declaration.
                using var process = new Process();
                process.StartInfo.FileName = "lscpu";
                process.StartInfo.Arguments = "| grep 'Serial'";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                var result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                var strRet = result.Split(':');
                return strRet.Length > 1 ? strRet[1].Trim() : "Unknown";
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving CPU Serial Number: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Asks dmidecode for one string; its trimmed output is returned even when empty, and
        /// "Unknown" comes only from an exception such as a missing executable.
        /// </summary>
        public static string GetMainboardSerialNumber()
        {
            try
            {
                using var process = new Process();
                process.StartInfo.FileName = "dmidecode";
                process.StartInfo.Arguments = "-s baseboard-serial-number";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                var result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result.Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Mainboard Serial Number: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Same pattern as the board query, but for the system UUID string; an empty output yields
        /// an empty string, not "Unknown".
        /// </summary>
        public string GetSystemUUID()
        {
            try
            {
                using var process = new Process();
                process.StartInfo.FileName = "dmidecode";
                process.StartInfo.Arguments = "-s system-uuid";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                var result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result.Trim();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System UUID: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Used by GetDeviceInfo on non-ARM systems; returns trimmed dmidecode output, or "Unknown"
        /// only when starting or reading fails.
        /// </summary>
        public string GetSystemSerialNumber()
        {
            try
            {
                using var process = new Process();
                process.StartInfo.FileName = "dmidecode";
                process.StartInfo.Arguments = "-s system-serial-number";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                var result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result.Trim();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System Serial Number: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Scans lscpu output for the first line containing "Model name" and returns the text after
        /// its first colon; used for the CPU type on every architecture and as a prefix of the ARM
        /// CPU serial.
        /// </summary>
        public static string GetCpuType()
        {
            try
            {
                
                // GetProcessOutput returns null only on an exception; empty output yields no lines
                // with "Model name" and so leads to "Unknown".
                string? data = GetProcessOutput("lscpu", "");

                if (data != null)
                {
                    string[] splitSerialData = data.Split(Environment.NewLine);

                    if (splitSerialData.Any(x => x.Contains("Model name")))
                    {
                        string? modelData = (from x in splitSerialData where x.Contains("Model name") select x).FirstOrDefault();
                        Console.WriteLine("GetCpuType : " + modelData);
                        // For "Model name:   Generic CPU 2.0GHz" the split gives two parts, and
                        // the result is "Generic CPU 2.0GHz".
                        string[] strRet = modelData.Split(':');
                        return strRet.Length > 1 ? strRet[1].Trim() : "Unknown";
                    }
                }
                    // Reached when lscpu failed or printed no "Model name" line.
                    GlobalData.logger.Info("No CpuType found");
                    return "Unknown";
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving CPU Type: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Non-ARM manufacturer lookup through dmidecode; the trimmed output is returned even when
        /// empty.
        /// </summary>
        public string GetSystemManufacturer()
        {
            try
            {
                using var process = new Process();
                process.StartInfo.FileName = "dmidecode";
                process.StartInfo.Arguments = "-s system-manufacturer";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                var result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result.Trim();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System Manufacturer: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// The first /proc/cpuinfo line starting with "Hardware" or "Model" wins; a "Model name"
        /// line also matches the "Model" test. The DMI vendor file is the fallback when no such
        /// line exists or reading fails.
        /// </summary>
        public string GetSystemManufacturer_ARM()
        {
            try
            {
                // A matched line without a colon makes the index [1] throw, which the catch logs
                // before the DMI fallback is tried.
                foreach (var line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("Hardware") || line.StartsWith("Model"))
                        return (line.Split(':')[1].Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System Manufacturer: " + ex.Message);
            }

            try
            {
                // The file is checked first so a missing file skips straight to "Unknown" without
                // logging.
                if (File.Exists("/sys/class/dmi/id/sys_vendor"))
                    return File.ReadAllText("/sys/class/dmi/id/sys_vendor").Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Product Serial Number: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// On ARM the serial is taken from the "Serial" line of /proc/cpuinfo, and the DMI
        /// product_serial file is the fallback.
        /// </summary>
        public string GetSystemSerialNumber_Arm()
        {
            try
            {
                foreach (var line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("Serial"))
                        return (line.Split(':')[1].Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System Serial Number: " + ex.Message);
            }

            try
            {
                if (File.Exists("/sys/class/dmi/id/product_serial"))
                    return File.ReadAllText("/sys/class/dmi/id/product_serial").Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Product Serial Number: " + ex.Message);
            }

            return "Unknown";
        }


        /// <summary>
        /// Same as GetSystemSerialNumber_Arm without the DMI fallback, so it returns "Unknown" when
        /// /proc/cpuinfo has no Serial line.
        /// </summary>
        public string GetSystemSerialNumber_Arm_Old()
        {
            try
            {
                foreach (var line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("Serial"))
                        return (line.Split(':')[1].Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving System Serial Number: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// Returns the part after the colon of the first cpuinfo line starting with "Model name",
        /// "Hardware" or "Processor", whichever comes first in the file.
        /// </summary>
        public string GetCpuType_ARM()
        {
            try
            {
                // A "processor" line with a lower-case p does not match the "Processor" prefix,
                // because StartsWith is case-sensitive here.
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("Model name") || line.StartsWith("Hardware") || line.StartsWith("Processor"))
                        return (line.Split(':')[1].Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving CPU Model: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// The device-tree serial is preferred, and the DMI board_serial file is the fallback; both
        /// are trimmed.
        /// </summary>
        public static string GetMainboardSerialNumber_ARM()
        {
            try
            {
                // The device-tree property may carry a trailing NUL character, which Trim() also
                // removes because it counts as white space there.
                if (File.Exists("/sys/firmware/devicetree/base/serial-number"))
                    return File.ReadAllText("/sys/firmware/devicetree/base/serial-number").Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Mainboard Serial Number: " + ex.Message);
            }

            // A missing or unreadable device-tree file reaches this fallback; a present one
            // returns before it.
            try
            {
                if (File.Exists("/sys/class/dmi/id/board_serial"))
                    return File.ReadAllText("/sys/class/dmi/id/board_serial").Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Mainboard Serial Number: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// Device-tree only; this value feeds GetCpuSerialNumber_ARM_Old and therefore NodeId.
        /// </summary>
        public static string GetMainboardSerialNumber_ARM_Old()
        {
            try
            {
                if (File.Exists("/sys/firmware/devicetree/base/serial-number"))
                    return File.ReadAllText("/sys/firmware/devicetree/base/serial-number").Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Error retrieving Mainboard Serial Number: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// Reads the kernel's boot_id, which the kernel regenerates on every boot.
        /// </summary>
        public string GetSystemUUID_ARM()
        {
            try
            {
                // Returns "Unknown" when the file does not exist or cannot be read.
                if (File.Exists("/proc/sys/kernel/random/boot_id"))
                    return File.ReadAllText("/proc/sys/kernel/random/boot_id").Trim();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error retrieving Unique ID: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// The ARM "CPU serial" is a plain concatenation with no separator: a CPU type "X" and a
        /// board serial "S" give "XS", and two failing lookups give "UnknownUnknown".
        /// </summary>
        public static string GetCpuSerialNumber_ARM()
        {
            return GetCpuType() + GetMainboardSerialNumber_ARM();
        }

        /// <summary>
        /// Same concatenation built on the device-tree-only board serial, so it differs from the
        /// current value only when the DMI fallback supplied the board serial.
        /// </summary>
        public static string GetCpuSerialNumber_ARM_Old()
        {
            return GetCpuType() + GetMainboardSerialNumber_ARM_Old();
        }


        #region Helper_Methods
        /// <summary>
        /// Finds the first line containing both "Processor" and "Information", then reads its
        /// following lines for Family and Manufacturer and returns "manufacturer family"; returns
        /// null when no such header exists.
        /// </summary>
        private static string? GetCpuType(string[] splitSerialData)
        {
            for (int i = 0; i < splitSerialData.Length; i++)
            {
                // The inner loop shares the index i with the outer one, so once the header is
                // found the outer loop never resumes; a later processor section is not inspected.
                if (splitSerialData[i].Contains("Processor") && splitSerialData[i].Contains("Information"))
                {
                    string? fdata = "";
                    string? cpuManu = "";
                    // Skips the header line itself before the value lines are read.
                    i++;

                    // Whichever of Family and Manufacturer is found second triggers the return, so
                    // for "Manufacturer: VendorX" then "Family: ModelY" the result is "VendorX
                    // ModelY".
                    for (; i < splitSerialData.Length; i++)
                    {
                        if (splitSerialData[i].Contains("Family"))
                        {
                            fdata = SplitRegex(splitSerialData[i].Trim(), "Family:");

                            if (!string.IsNullOrEmpty(cpuManu))
                            {
                                return cpuManu + " " + fdata;
                            }
                        }


                        if (splitSerialData[i].Contains("Manufacturer:"))
                        {
                            cpuManu = SplitRegex(splitSerialData[i].Trim(), "Manufacturer:");
                            if (!string.IsNullOrEmpty(fdata))
                            {
                                return cpuManu + " " + fdata;
                            }
                        }
                    }

                    // Reached when the dump ends before both labels appear; a missing part stays
                    // empty, giving for example "VendorX " with a trailing space.
                    return cpuManu + " " + fdata;
                }
            }

            // Null here ends up as the cpuType output of GetLinuxSerials.
            return null;
        }

        /// <summary>
        /// Get device name
        /// </summary>
        /// <returns></returns>
        private string GetDeviceName()
        {
            // The result starts as empty, so an unreadable or empty hostname file yields an empty
            // name rather than null.
            string? result = string.Empty;
            try
            {
                // Only the first line of /etc/hostname is used, untrimmed.
                var lines = GetFromFile(@"/etc/hostname");

                if (lines != null && lines.Length > 0)
                    result = lines[0];

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDeviceName ERROR: " + ex);

            }

            return result;
        }

        /// <summary>
        /// Get Catalouge of Hard drive
        /// </summary>
        /// <returns></returns>
        private string GetHardDriveInfo()
        {
            // Returns every disk serial from lsblk after LinuxUtils.Retransform, joined with ";";
            // it is the fallback when the root disk cannot be determined.
            string? result = string.Empty;

            try
            {
                // --nodeps lists only whole devices, not partitions, so each serial appears once
                // per disk.
                string? resultStr = GetProcessOutput("lsblk", " --nodeps -o serial");

                /* nicht mehr /dev/sda* sondern neutral*/
                if (!string.IsNullOrEmpty(resultStr))
                {
                    var linesPartitonInfo = SplitData(resultStr);

                    // Skip(1) drops the "SERIAL" header line, and blank lines for disks without a
                    // serial are removed.
                    var serialNumber = (from y in linesPartitonInfo.Skip(1)
                                        where !string.IsNullOrEmpty(y)
                                        select y).ToArray();

                    if (serialNumber.Length > 0)
                    {
                        // For the lines "S1" and "S2" the transformed values are joined as "a;b";
                        // an empty transform result gives an empty string.
                        var finalResult = LinuxUtils.Retransform(serialNumber.ToList());

                        if (finalResult.Length > 0)
                        {
                            // The ";" joined text is what GetDeviceInfo stores as HardDiskSerial
                            // in the fallback case.
                            return string.Join(";", finalResult);
                        }

                        return string.Empty;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetHardDriveInfo ERROR: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Finds the disk that holds the root file system and returns its serial; null means the
        /// disk could not be found, and an empty string means the disk has no readable serial.
        /// </summary>
        private string GetMainHardDriveInfo()
        {
            string? result = string.Empty;
            string? sda = "";

            // df prints a header first, so the source device is on the second output line; a
            // missing second line throws and is caught below, leaving sda empty.
            try
            {
                // 1. Root-Mountpoint die physische Partition (z. B. /dev/sda2)
                string dfLine = RunCommand("df", "/ --output=source").Split('\n')[1].Trim(); // z. B. /dev/sda2

                // 2. Die zugrunde liegende Disk bestimmen (z. B. sda)
                sda = RunCommand("lsblk", "-no PKNAME " + dfLine).Trim(); // z. B. sda
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler: " + ex.Message);
            }
            // An empty parent name, for example when the root is not on a partition of a disk,
            // returns null so the caller uses the all-disk list.
            if(string.IsNullOrEmpty(sda))
            {
                return null;
            }
            // RunCommand does not catch errors itself, so a failing lsblk call surfaces in the
            // catch below.
            try
            {
                // 3. Seriennummer der echten Festplatte holen
                string serial = RunCommand("lsblk", "-no SERIAL /dev/" + sda).Trim();
                if(!string.IsNullOrWhiteSpace(serial))
                {
                    // Serials printed as hexadecimal with a 0x prefix are converted to decimal
                    // text: "0x1a" becomes "26".
                    if(serial.StartsWith("0x"))
                    {
                        // Convert.ToInt64 with base 16 throws when the digits do not fit in 64
                        // bits, and that is caught and logged.
                        long intID = Convert.ToInt64(serial.Substring(2), 16);
                        return intID.ToString();
                    }
                    else
                    {
                        return serial;
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMainHardDriveInfo ERROR: " + ex);
            }
            // Reached when the serial was blank or an exception was logged; result is still empty
            // here.
            return result;
        }

        /// <summary>
        /// read out from Process
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private static string? GetProcessOutput(string command, string args)
        {
            // Starts empty so a command with no output returns "" and not null; only an exception
            // gives null.
            string? retval = string.Empty;

            try
            {

                Process process = new Process();
                // UseShellExecute is false by default in .NET Core, which standard-output
                // redirection requires; the command is run directly, not through a shell.
                var startInfo = new ProcessStartInfo { FileName = $"{command}", RedirectStandardOutput = true, CreateNoWindow = true };
                if (!string.IsNullOrEmpty(args))
                {
                    Console.WriteLine(args);
                    startInfo.Arguments = $"{args}";
                }
                process.StartInfo = startInfo;
                process.Start();

                // ReadToEnd already consumes the stream to its end, so this loop runs its body at
                // most once.
                while (!process.StandardOutput.EndOfStream)

                {
                    retval += process.StandardOutput.ReadToEnd();
                }
                // The process is not waited on; the output is complete because the stream was read
                // to its end.
                return retval;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("GetProcessOutput ERROR: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Read out from file
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string[]? GetFromFile(string name)
        {
            // Returns all lines of the file, or null on any I/O error after printing the message.
            try
            {
                return File.ReadLines(name).ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Split away
        /// </summary>
        /// <param name="stringData"></param>
        /// <returns></returns>
        private static string[] SplitData(string stringData)
        {
            // Builds a regex from the newline string, which on Linux is the single "\n" and has no
            // special regex meaning, so this is a plain line split.
            Regex regex = new Regex(Environment.NewLine);

            return regex.Split(stringData);
        }

        /// <summary>
        /// Split based on Regex
        /// </summary>
        /// <param name="stringData"></param>
        /// <param name="regExp"></param>
        /// <returns></returns>
        public static string SplitRegex(string stringData, string regExp)
        {
            // Removes tabs when the line has any, and otherwise removes all spaces, then strips
            // the label and trims: "\tManufacturer: VendorX" becomes "VendorX".
            try
            {
                // A null input throws here; the catch logs it and the final return hands the null
                // back.
                if (stringData.Contains('\t'))
                {
                    stringData = stringData.Replace("\t", "");
                }
                else
                {
                    stringData = stringData.Replace(" ", "");

                }

                // When the label is absent the cleaned line is returned unchanged, label text
                // included.
                if (stringData.Contains(regExp))
                {
                    return stringData.Replace(regExp, "").Trim();
                }

                return stringData;

            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("SplitRegex ERROR: " + ex);

            }

            return stringData;
        }

        /// <summary>
        /// Run Command on Device
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private static string RunCommand(string fileName, string arguments)
        {
            // Runs a command directly and returns its whole standard output; unlike
            // GetProcessOutput it waits for exit and lets exceptions reach the caller.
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

            // Reading the output to its end before WaitForExit prevents a deadlock when the child
            // fills the redirected pipe.
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return output;
        }

        /// <summary>
        /// Returns an empty list, so no user names are reported from Linux.
        /// </summary>
        public List<UserNameDto> InsertNames()
        {
            return new List<UserNameDto>();
        }

        /// <summary>
        /// Adds a GatewayReport to the report list that ReportTick walks; calling it twice adds two
        /// instances.
        /// </summary>
        public void CreateGateway()
        {
            this.Report.Add(new GatewayReport());
        }

        public void RemoveGateway()
        {
            // Only the first GatewayReport found is removed, so a second one added by a repeated
            // CreateGateway remains.
            var gatewayReport = this.Report.FirstOrDefault(x => x is GatewayReport);

            if (gatewayReport != null)
            {
                this.Report.Remove(gatewayReport);
            }
        }



        /// <summary>
        /// SlienceStart
        /// </summary>
        public void InitializeReportService()
        {
            // The order matters: StartReaders uses the reader objects that InitHearers creates,
            // and the reports are added to the list that GetDeviceInfo created.
            InitListener();

            InitReports();

            InitHearers();

            StartReaders();
        }

        private void InitReports()
        {
            // These three reports join any gateway report already in the list and are sent in this
            // order by ReportTick.
            Report.Add(new LimitsReports());
            Report.Add(new ConnectivityControl());
            Report.Add(new ReportFactory(""));
        }


        /// <summary>
        /// start reader
        /// </summary>
        private  async void StartReaders()
        {
            // Awaiting the task that StartNew returns for an async lambda waits only until that
            // lambda first yields, so the three readers end up running side by side.
            await Task.Factory.StartNew(async () =>
            {
                await _apport.Start();

            }, _cancelationTokenSource.Token);
            await Task.Factory.StartNew(async () =>
            {
                await (_auth).Start();
            }, _cancelationTokenSource.Token);

            await Task.Factory.StartNew(async () =>
            {
                await (_kern).Start();
            }, _cancelationTokenSource.Token);

            // The session query runs after the readers are started; errors inside the StartNew
            // body are rethrown by its await and logged here.
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var result = _auth.GetSessionsData();

                    // The shutdown writer is created only when the auth reader reports session
                    // data.
                    if (result != null)
                    {
                        _shutdownWriter = new ShutdownWriter();
                    }

                });
            }
            catch (Exception ex)
            {
                _logger.LogError("StartReaders: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the connected USB devices from a kernel-log review into the local cache; entries
        /// whose Connected flag is false are dropped.
        /// </summary>
        private void WrapReview(ApportReview? review)
        {
            Console.WriteLine("wrap" + (review != null).ToString());

            if (review != null)
            {
                // When no device is connected, the cached list is left as it was rather than
                // cleared.
                if (review.ConnectedDevices.Count(y => y.Connected) > 0)
                {
                    // Each connected device becomes a USBDeviceInfo, with its Manufacturer stored
                    // as ProviderName.
                    GlobalData.CurrentLocalCache.ActualDeviceCache.LocalUsbDeviceInfo =
                        review.ConnectedDevices.Where(y => y.Connected)
                            .Select(y =>
                                new USBDeviceInfo
                                {
                                    Name = y.Name,
                                    Description = y.Description,
                                    UsbDeviceID = y.UsbDeviceID,
                                    ProviderName = y.Manufacturer,
                                    DeviceClass = y.DeviceClass
                                }).ToList();
                }
            }
        }
        /// <summary>
        /// Asks the kernel-log reader for its full view and stores the USB result; _kern must
        /// already exist, so InitializeReportService has to run first.
        /// </summary>
        public async Task InitLinuxUSBInfo()
        {

            WrapReview(await _kern.AllDataView());
        }

        /// <summary>
        /// Starts a wrapper task for each given task; the catch covers only the StartNew call, so a
        /// fault of an awaited task surfaces inside its wrapper.
        /// </summary>
        private void AddTasks(List<Task> tasks)
        {
            foreach (var task in tasks)
            {
                try
                {
                    Task.Factory.StartNew(async () =>
                    {
                        await task;
                    });
                }
                catch { }

            }
        }

        /// <summary>
        /// Has no body on Linux; nothing is saved.
        /// </summary>
        public void SaveData()
        {
        }



        /// <summary>
        /// Returns null on Linux; reseller data is read through GetResellerFromLocalMachine32Bit
        /// instead.
        /// </summary>
        public Reseller GetCustomerRessellerCustomerGroupMandantGuids()
        {
            return null;
        }

        public void WriteNewIdToRegistry(Dictionary<DeviceResellerBackupEnum, Guid> guids)
        {

            // The GUID dictionary is converted by LinuxUtils.TransformKeys and written to the
            // SoftwareServiceClient store file.
            LinuxUtils.SetDictionaryIntoFile("SoftwareServiceClient", LinuxUtils.TransformKeys(guids));

        }

        public void RemoveFromRegistry(List<DeviceResellerBackupEnum> removeKeys)
        {
            // Removes the whole SoftwareServiceClient store through LinuxUtils.RemoveFile,
            // whatever keys are passed in.
            LinuxUtils.RemoveFile("SoftwareServiceClient");
        }

        public DeviceUpdateModel? UpdateInfo(DeviceDto dto, bool first = false)
        {
            // Null means nothing changed; the model is created lazily by the first check that
            // finds a difference.
            DeviceUpdateModel? model = null;

            if (dto == null)
            {
                return model;
            }

            // On the first run after installation a model carrying the device id and drive list is
            // returned, with the fields below cleared; the comparisons further down are skipped.
            if (first)
            {
                model = new DeviceUpdateModel()
                {
                    DeviceId = GlobalData.DeviceId 
                };

                // The drive list is also saved into the global device data so later comparisons
                // start from it.
                var lshw = LSHW.GetDrives();
                if (lshw != null && lshw.Count > 0)
                {
                    if (model == null)
                    {
                        model = new DeviceUpdateModel()
                        {
                            DeviceId = GlobalData.DeviceId,
                            Driver = lshw
                        };
                    }
                    else
                    {
                        model.Driver = lshw;
                    }

                    GlobalData.CurrentDeviceData.DriveInformation = lshw;
                }

                //update all information when installation

                //architektur
                model.Architecture = null;

                //msi
                model.GALRINORClientPackageVersions = null;

                //powershell
                model.PowershellVersion = null;

                //biosinfo
                model.BiosInfo = null;

                //devicemonitoring
                model.DeviceAgentMode = null;

                //name
                model.Name = null;

                //physicalmemory
                model.PhysicalMemory = null;
                
                //usernames
                model.UserNames = null;

                // Returns right after the first-run branch, even when LSHW found no drives and
                // only the device id is set.
                return model;
            }

            //hostname
            //check name
            var deviceName = GetDeviceName();
            // Each change found is also written to GlobalData.CurrentDeviceData; Tick passes that
            // same object as dto, so the next call finds no difference for a value already sent.
            if (dto.Name != deviceName)
            {
                model = new DeviceUpdateModel()
                {
                    DeviceId = GlobalData.DeviceId,
                    Name = deviceName
                };

                // Keeps the cached name in step with what was just reported.
                GlobalData.CurrentDeviceData.Name = deviceName;
            }

            //architektur
            //check architecture
            var archInfo = GetArchitecture();
            // GetArchitecture runs lscpu again and maps its first line, so a change in the
            // kernel's reported architecture shows up here.
            if (archInfo != dto.Architecture)
            {
                if (model == null)
                {
                    model = new DeviceUpdateModel()
                    {
                        DeviceId = GlobalData.DeviceId,
                        Architecture = archInfo
                    };
                }
                else
                {
                    model.Architecture = archInfo;
                }

                GlobalData.CurrentDeviceData.Architecture = archInfo;
            }

            //Physicalmemory
            //check ramsize
            var memInfo = GetRamSize();

            // A RAM size of 0 means /proc/meminfo could not be read and is never reported as a
            // change.
            if (memInfo != 0 && dto.PhysicalRamSize != memInfo)
            {
                if (model == null)
                {
                    model = new DeviceUpdateModel()
                    {
                        DeviceId = GlobalData.DeviceId,
                        PhysicalMemory = memInfo
                    };
                }
                else
                {
                    model.PhysicalMemory = memInfo;
                }

                GlobalData.CurrentDeviceData.PhysicalRamSize = memInfo;
            }

            //driver elements
            var drives = LSHW.GetDrives();

            // Drives are not compared; any non-empty LSHW result is attached, so in practice most
            // calls return a model whenever drives are found.
            if (drives != null && drives.Count > 0) 
            {
                if (model == null)
                {
                    model = new DeviceUpdateModel()
                    {
                        DeviceId = GlobalData.DeviceId,
                        Driver = drives
                    };
                }
                else
                {
                    model.Driver = drives;
                }

                // The cache keeps the latest drive list even though it is not used for comparison.
                GlobalData.CurrentDeviceData.DriveInformation = drives;

            }

            //msi version
            //check msiversion
            var messi = ReadMSIVersion();

            // The version comes from the package state or the store, falling back to "1.0.0", so a
            // device with neither always reports "1.0.0".
            if (dto.GALRINORClientPackageVersions != messi)
            {
                if (model == null)
                {
                    model = new DeviceUpdateModel()
                    {
                        DeviceId = GlobalData.DeviceId,
                        GALRINORClientPackageVersions = messi
                    };
                }
                else
                {
                    model.GALRINORClientPackageVersions = messi;
                }

                GlobalData.CurrentDeviceData.GALRINORClientPackageVersions = messi;
            }

            // Null only when no field differs and LSHW returned no drives.
            return model;
        }

        /// <summary>
        /// Always true on Linux.
        /// </summary>
        public bool IsFirst()
        {
            return true;
        }

        /// <summary>
        /// No interim license exists on Linux, so null is returned.
        /// </summary>
        public LicenseCreation? GetLicenseInterim()
        {
            return null;
        }

        public Reseller? GetResellerFromCurrentUser()
        {
            // Linux has no per-user store; both reseller lookups read the same
            // SoftwareServiceClient store.
            return GetResellerFromLocalMachine32Bit();
        }

        public Reseller? GetResellerFromLocalMachine()
        {
            return GetResellerFromLocalMachine32Bit();
        }

        public bool WriteIdsToLocalMachine(Reseller resellerFirst)
        {
            // The reseller is flattened by LinuxUtils.DetransformResseller into key/value pairs
            // and written to the store; the return value reports whether the write succeeded.
            return LinuxUtils.SetDictionaryIntoFile("SoftwareServiceClient", LinuxUtils.DetransformResseller(resellerFirst));
        }

        public Guid GetDeviceIdFromLocalMachine()
        {
            // Reads the HardwareGuid value from the store file.
            var value = LinuxUtils.GetFromFileValue("SoftwareServiceClient", "HardwareGuid");

            // A missing value or one that is not a GUID gives Guid.Empty.
            if (value != null && !string.IsNullOrEmpty(value) && Guid.TryParse(value, out var guid))
            {
                return guid;
            }

            return Guid.Empty;
        }

        public string? GetCurrentInstalledMsiVersion()
        {
            try
            {
                // Reads the version file from the service folder; the text is returned untrimmed.
                var value = LinuxUtils.GetFile(Path.Combine(GlobalData.ServiceFolder, "version"));

                // A missing or empty version file is treated as version "1.0.0".
                if (string.IsNullOrEmpty(value))
                {
                    return "1.0.0";
                }

                return value;
            }
            catch (Exception e)
            {
                // An exception while reading gives null, unlike the empty-file case above.
                _logger.LogError(" GetCurrentInstalledMsiVersion ex: " + e.Message);
                return null;
            }
        }

        public List<WarnLimitsDto> GetAvailableWarnlimits()
        {
            // Probes every WarnLimitsEnum value and collects one template entry for each limit
            // this machine can measure; hard disks give one entry per disk instead.
            List<WarnLimitsDto> possibleWarnlimits = new List<WarnLimitsDto>();

            // Enum values with no case in the switch leave exists false and are skipped.
            foreach (WarnLimitsEnum limit in System.Enum.GetValues(typeof(WarnLimitsEnum)))
            {
                bool exists = false;
                try
                {


                    // Each probe counts as available only when it yields a positive reading or a
                    // non-empty list.
                    switch (limit)
                    {
                        case WarnLimitsEnum.CpuWarnlimit:
                        {
                            CpuWarnLimitLinux cpuWarnLimit = new CpuWarnLimitLinux();

                            // A CPU average of exactly 0 is read as "not measurable", so an idle
                            // reading of 0 drops the CPU limit.
                            if (cpuWarnLimit.GetAverageCpuUsage() > 0)
                            {
                                exists = true;
                            }

                            break;
                        }
                        case WarnLimitsEnum.RamWarnlimit:
                        {
                            RamUsageLimitLinux ramUsageLimit = new RamUsageLimitLinux();

                            if (ramUsageLimit.GetMemoryUsage() > 0)
                            {
                                exists = true;
                            }

                            break;
                        }
                        case WarnLimitsEnum.TempWarnlimit:
                        {
                            var tempInfo = TempInfoHelper.GetCpuTemperatureMeasure();

                            if (tempInfo != null && tempInfo.Count > 0)
                            {
                                exists = true;
                            }

                            break;
                        }
                        case WarnLimitsEnum.HddWarnlimit:
                        {
                            List<DiskInfo> hddInfos = new List<DiskInfo>();
                            HddUaageWarnlimitLinux hddWarnLimit = new HddUaageWarnlimitLinux();

                            // Each non-null disk adds its own entry carrying its current usage and
                            // name, and exists stays false, so no generic HDD entry is added
                            // below.
                            hddInfos = hddWarnLimit.GetPhysicalDisks();

                            if (hddInfos != null && hddInfos.Count > 0)
                            {
                                foreach (var hdd in hddInfos)
                                {
                                    if (hdd != null)
                                    {
                                        // The disk name is stored both as Name and as HddInfo.
                                        WarnLimitsDto hddWrlt = new()
                                        {
                                            CurrentLevel = 0,
                                            CurrentValue = hdd.UsagePercent,
                                            DeviceId = GlobalData.DeviceId,
                                            IsActive = true,
                                            Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds(),
                                            Type = limit,
                                            WarnlimitList = new List<WarnLimit>(),
                                            Name = hdd.Name,
                                            HddInfo = hdd.Name
                                        };

                                        possibleWarnlimits.Add(hddWrlt);
                                    }
                                }
                            }

                            break;
                        }
                        case WarnLimitsEnum.AccuLimit:
                        {
                            var accuinfo = AccuInfoHelper.GetAccumulators();


                            if (accuinfo != null && accuinfo.Count > 0)
                            {
                                exists = true;
                            }
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception only skips the generic entry for that limit; disk entries
                    // already added stay in the list.
                    Console.WriteLine(e.Message);
                }

                // Generic entries start at level 0 and value 0, with an empty threshold list.
                if (exists)
                {
                    WarnLimitsDto wrlt = new()
                    {
                        CurrentLevel = 0,
                        CurrentValue = 0,
                        DeviceId = GlobalData.DeviceId,
                        IsActive = true,
                        Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds(),
                        Type = limit,
                        WarnlimitList = new List<WarnLimit>(),
                        Name = String.Empty
                    };

                    possibleWarnlimits.Add(wrlt);
                    GlobalData.logger.Info("GetAvailableWarnlimits ADD: " + wrlt.Type.ToString());
                }
            }

            // The upload is started without being awaited, so the list is returned at once and a
            // failing upload does not reach this caller.
            Task.Factory.StartNew(async () => GlobalData.Connection.InsertAvailableWarnlimits(possibleWarnlimits));

            return possibleWarnlimits;
        }



        /// <summary>
        /// Reads all keys of the SoftwareServiceClient store and converts them into a Reseller;
        /// null when the store cannot be read.
        /// </summary>
        public Reseller? GetResellerFromLocalMachine32Bit()
        {
            // A null dictionary means the store could not be read; its conversion is left to
            // LinuxUtils.TransformReseller.
            var dict = LinuxUtils.GetKeys("SoftwareServiceClient");

            if (dict != null)
            {
                return LinuxUtils.TransformReseller(dict);
            }

            return null;
        }

        /// <summary>
        /// Returns the unquoted value of the NAME= line of /etc/os-release: NAME="Example Linux"
        /// gives Example Linux.
        /// </summary>
        public string GetOs()
        {
            try
            {
                // The value is the text between the first and second "=", so an "=" inside the
                // value would cut it short.
                foreach (var line in File.ReadAllLines("/etc/os-release"))
                {
                    if (line.StartsWith("NAME="))
                        return (line.Split('=')[1].Trim('"'));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving OS Name: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// Uses the VERSION= line; VERSION_ID= does not match because the character after VERSION
        /// is an underscore.
        /// </summary>
        public string GetOsVersion()
        {
            try
            {
                // Returns "Unknown" when the file is missing or has no VERSION= line.
                foreach (var line in File.ReadAllLines("/etc/os-release"))
                {
                    if (line.StartsWith("VERSION="))
                        return (line.Split('=')[1].Trim('"'));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving OS Version: " + ex.Message);
            }

            return "Unknown";
        }

        /// <summary>
        /// Maps the first line of lscpu output, the Architecture line, to ArchitectureEnum; X86 is
        /// returned when lscpu could not be started.
        /// </summary>
        private ArchitectureEnum GetArchitecture()
        {
            // Empty lscpu output still gives one empty line, which ConvertArch maps to X16.
            var result = GetProcessOutput("lscpu", "");

            if (result != null)
            {
                var linesOutput = result.Split(Environment.NewLine);

                // Split always returns at least one element, so this test is always true once
                // output exists.
                if (linesOutput.Length > 0)
                {
                    return ConvertArch(linesOutput[0]);
                }
            }

            // Reached only when GetProcessOutput returned null after an exception.
            return ArchitectureEnum.X86;
        }

        /// <summary>
        /// Decides by substring: "Architecture: x86_64" gives X64, "aarch64" gives Arm64, "armv7l"
        /// gives Arm, any other text gives X86, and an empty string gives X16.
        /// </summary>
        private ArchitectureEnum ConvertArch(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // The "64" test runs first, so a 64-bit ARM name is told apart from X64 only by
                // the ARM or AARCH check inside.
                if (name.Contains("64"))
                {
                    if (name.ToUpper().Contains("ARM") ||
                        name.ToUpper().Contains("AARCH"))
                    {
                        return ArchitectureEnum.Arm64;
                    }

                    return ArchitectureEnum.X64;
                }
                else if (name.ToUpper().Contains("ARM") ||
                    name.ToUpper().Contains("AARCH"))
                {
                    return ArchitectureEnum.Arm;
                }

                return ArchitectureEnum.X86;
            }

            // X16 marks an empty first line, not a detected architecture.
            return ArchitectureEnum.X16;
        }


        /// <summary>
        /// Runs the device-update cycle once per new count value; -1 forces a run and also forces
        /// both scheduled groups below.
        /// </summary>
        public async Task<bool> Tick(int count)
        {
            // A repeated count is ignored, so a caller ticking faster than its counter changes
            // does no extra work; the method returns true in every case.
            if (count != tickold || count == -1)
            {
                tickold = count;
                // The time since the last heartbeat is computed but not used further in this
                // method.
                var timeSpan = DateTime.Now - GlobalData.LastHeartBeat;

                try
                {
                    // The flag is one-shot: it is cleared before the update, so a failing send is
                    // not retried through it.
                    if (GlobalData.UpdateDeviceInfo)
                    {
                        // Clearing the flag first also means a flag set again during the awaited
                        // send triggers another update on a later tick.
                        GlobalData.UpdateDeviceInfo = false;
                        var dto = UpdateInfo(GlobalData.CurrentDeviceData);
                        if (dto != null)
                        {
                            await GlobalData.Connection.UpdateDevice(dto);
                        }
                    }
                    else
                    {
                        // Scheduled updates run only when an update interval is set, is positive,
                        // and the device already has an id.
                        if (GlobalData.MonitoringSettings.UpdateDevice.HasValue)
                        {
                            if (GlobalData.MonitoringSettings.UpdateDevice.Value > 0 && GlobalData.DeviceId != Guid.Empty)
                            {


                                // The base interval in seconds drives two schedules: with 300 the
                                // critical update is due every 1200 seconds and the other group
                                // every 300 seconds, each delayed by GlobalData.UpdateDeviceJitter
                                // seconds.
                                var baseInterval = GlobalData.MonitoringSettings.UpdateDevice.Value;

                                // wenn eine Korrektur via WebGUI möglich ist -> 4h Fenster für Fehlerbehebung aushandeln
                                var updateBase = TimeSpan.FromSeconds(baseInterval * 4);
                                
                                // max. 1h zufaellige Verzoegerung innerhalb des Meldezyklusfenster  (SelfCheck/iWebNodeCheck)
                                var jitter = TimeSpan.FromSeconds(GlobalData.UpdateDeviceJitter);
                                // Both groups share the same jitter value, but
                                // ReportScheduleHelper tracks them under separate keys.
                                var othersInterval = TimeSpan.FromSeconds(baseInterval);
                                var othersJitter = TimeSpan.FromSeconds(GlobalData.UpdateDeviceJitter);

                                // A forced tick bypasses ReportScheduleHelper.IsDue for both
                                // groups.
                                var forceNow = count == -1;

                                //DeviceInfoController checks nodeid, other act like heartbeat every 5 min

                                // Update properties checks on backend all important information like nodeid, serialid, -> critical-> no frequnet updates
                                if (forceNow || ReportScheduleHelper.IsDue("Device::UpdateBaseProperties", updateBase, jitter))

                                {
                                    // UpdateInfo compares against the cached device data, so an
                                    // unchanged device with no drives sends nothing.
                                    var dto = UpdateInfo(GlobalData.CurrentDeviceData);
                                    if (dto != null)
                                    {
                                        await GlobalData.Connection.UpdateDevice(dto);
                                    }
                                }

                                //one log file check
                                // Update Othersproperties checks on backend all unimportant informations etc configuration values, remote settings,ARCH, OPSYS etc no critical-> frequnet updates possible
                                if (forceNow || ReportScheduleHelper.IsDue("Device::UpdateOthers", othersInterval, othersJitter))
                                {
                                    // The four steps are wrapped one by one so a failure in one
                                    // does not stop the others.
                                    try
                                    {
                                        //update servicesToWatch
                                        GlobalData.servicesToWatch = await GlobalData.Connection.GetServiceToWatch();
                                    }
                                    catch (Exception ex) { Console.WriteLine("1ex " + ex.Message); }
                                    try
                                    {
                                        //update device
                                        updateController.UpdateDeviceInfoInDatabase();
                                    }
                                    catch (Exception ex) { Console.WriteLine("2ex " + ex.Message); }

                                    //update and stream data
                                    try
                                    {
                                        provideController.StartHandleProvideFiles();
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("2ex " + ex.Message);
                                    }
                                    try
                                    {//check if no heartbeat is send
                                     // senden alle powerstates an maintanance
                                        if (GlobalData.NotSendedPowerstates.Count > 0)
                                        {

                                            // Walks backwards so RemoveAt does not shift the
                                            // indices of entries still to be visited; entries
                                            // whose send fails stay queued for the next run.
                                            for (int j = GlobalData.NotSendedPowerstates.Count - 1; j >= 0; j--)
                                            {
                                                if (await GlobalData.Connection.SetPowerState(GlobalData.NotSendedPowerstates[j]))
                                                {
                                                    GlobalData.NotSendedPowerstates.RemoveAt(j);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("4ex " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("welreTix.service global: " + ex);
                }

                // GlobalData.Tick counts the distinct ticks handled here, whether or not any
                // update was due.
                GlobalData.Tick++;
            }

            return true;
        }

        /// <summary>
        /// Sends every report in list order once per new count value, with -1 forcing a send; it
        /// always returns true.
        /// </summary>
        public async Task<bool> ReportTick(int count)
        {
            // Uses its own last-count field, so a count shared with Tick is still handled once by
            // each method.
            if (count != reporttickold || count == -1)
            {
                reporttickold = count;

                try
                {
                    // The reports run one after another; an exception from one stops the rest for
                    // this tick and is only logged.
                    for (int i = 0; i < Report.Count; i++)
                    {
                        await Report[i].SendReports(count);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("ReportTick: " + ex);
                }
            }
            return true;
        }

        /// <summary>
        /// write assignment code
        /// </summary>
        /// <param name="assignmentCode"></param>
        /// <returns></returns>
        public bool WriteAssignemtCodeToRegistry(string assignmentCode)
        {
            // An assignment code made only of zeros is replaced by the string of Guid.Empty before
            // it is stored.
            if (assignmentCode == "000000000000")
            {
                assignmentCode = Guid.Empty.ToString();
            }

            // Stored under the AssignmentId key of the SoftwareServiceClient store; the result
            // reports whether the write succeeded.
            return LinuxUtils.SetIntoFile("SoftwareServiceClient", "AssignmentId", assignmentCode);
        }
        public void DeleteAssignmentIdFromRegistry()
        {
            // Removes only the AssignmentId key and leaves the other keys of the store.
            LinuxUtils.RemoveData("SoftwareServiceClient", "AssignmentId");
        }

        /// <summary>
        /// initialize log readers
        /// </summary>
        private void InitHearers()
        {
            // Creates the log readers and subscribes to their events; InitializeReportService
            // calls it after the file watcher has been enabled.
            _partitionChanger = new PartitionChanger();

            _apport = new Apport();
            _apport.AtWait = true;
            // Each reader's StartStamp is set one minute into the past, so entries from just
            // before startup are included.
            _apport.StartStamp = DateTime.Now.AddMinutes(-1);

            _auth = new Auth();
            _auth.StartStamp = DateTime.Now.AddMinutes(-1);
            _auth.AtWait = true;

            _kern = new KernLog();
            _kern.StartStamp = DateTime.Now.AddMinutes(-1);

            _lan = new LanController();
            _lan.StartStamp = DateTime.Now.AddMinutes(-1);

            _dkpg = new DKPG();

            // The LAN handlers have empty bodies; only the auth reader's login and logout events
            // cause any action.
            _lan.ErrorChanged += ErrorChanged;
            _lan.NewState += LanNewState;
            _auth.NewLoggedState += NewLoggedState;
        }

        private void InitListener()
        {
            // Watches every file in /var/log for name changes and writes; FileChanged maps each
            // file to its reader.
            _file = new FileSystemWatcher("/var/log");
            // Only the Changed event is subscribed, so creations, deletions and renames are not
            // handled.
            _file.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            _file.Changed += FileChanged;
            _file.Filter = "*";
            _file.EnableRaisingEvents = true;
        }

        private async void FileChanged(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine("file changed" + e.Name);

            // Each log name sets its reader's AtWait flag; sys.log is ignored, and names not
            // listed are only printed.
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                if (e.Name == "sys.log")
                {
                    //sys.log is not in use
                }
                else if (e.Name == "apport.log")
                {
                    _apport.AtWait = true;
                }
                else if (e.Name == "auth.log")
                {
                    _auth.AtWait = true;
                }
                else if (e.Name.StartsWith("kern.log"))
                {
                    Console.WriteLine("file changed log" + e.Name);

                    // kern.log changes are debounced: when the reader is not already flagged, the
                    // handler is detached, waits 700 ms, flags the reader and reattaches.
                    if (!_kern.AtWait)
                    {
                        // While the handler is detached, changes to any file in /var/log, not only
                        // kern.log, go unhandled.
                        _file.Changed -= FileChanged;

                        // Because the handler is async void, this delay returns control to the
                        // watcher and the rest runs later on the thread pool.
                        await Task.Delay(700);

                        _kern.AtWait = true;

                        // Reattaching after the flag is set makes a burst of kern.log writes
                        // inside the 700 ms window lead to a single flag.
                        _file.Changed += FileChanged;
                    }
                }
                else if (e.Name.StartsWith("dkpg.log."))
                {
                    // Matched by the "dkpg.log." prefix, so only names with that prefix and a
                    // following dot set the flag.
                    _dkpg.AtWait = true;
                }
            }
        }

        /// <summary>
        /// Subscribed in InitHearers; the body is empty.
        /// </summary>
        private void LanNewState(object? sender, LanState e)
        {
        }

        private void ErrorChanged(object? sender, LanState e)
        {
        }

        /// <summary>
        /// Turns auth-log login and logout events into power-state messages; the work runs on a
        /// background task, so the reader is not blocked by the network calls.
        /// </summary>
        private void NewLoggedState(object? sender, LoggedPortition e)
        {
            // The task is not awaited or observed, so an exception inside it goes unnoticed by the
            // caller.
            Task.Factory.StartNew(async () =>
            {
                _logger.LogInformation($"{DateTime.Now.ToLongTimeString()} ••• OnSessionChange triggered = logged out SessionID: {e.SessionsNumber.ToString()} CurrentSessionID: {GlobalData.RemoteSessionID} \r\n");

                // GlobalData.StopPowerEvents suppresses both logout and login messages.
                if (!GlobalData.StopPowerEvents)
                {
                    // A logout is checked first, so an event carrying both timestamps is sent as
                    // Inactiv.
                    if (e.LoggedOut.HasValue)
                    {
                        await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState() { DeviceDto = GlobalData.DeviceId, State = (int)DeviceSessionState.Inactiv }, false);
                    }
                    else if (e.Logged.HasValue)
                    {
                        //member of admin?
                        string currentUser = e.Name;
                        if (e.Name != null)
                        {
                            // What UserUtils.GetAdminRights returns for the name is sent as the
                            // current user; the auth reader keeps the name to match the logout.
                            currentUser = UserUtils.GetAdminRights(e.Name);
                        }
                        await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState() { DeviceDto = GlobalData.DeviceId, State = (int)DeviceSessionState.Logged, CurrentUser = currentUser ?? "" }, false);

                        //send hearbeat to update

                        var headHeartBeatData = new HeadHeartBeatData()
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            HeartBeatRhythm = 900,
                            HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            IsRemoteAvailable = LinuxUtils.IsRemoteRunning()
                        };

                        // After a login a heartbeat with rhythm 900 and the remote-access state is
                        // sent right away, so the server sees the session change at once.
                        await GlobalData.Connection.SendHeartBeat(headHeartBeatData);
                    }
                }
            });
        }


        /// <summary>
        /// /etc/machine-id holds 32 hex digits without hyphens, a form Guid.TryParse accepts;
        /// unreadable or malformed content gives null.
        /// </summary>
        private Guid? GetUniqueId()
        {
            try
            {
                // LinuxUtils.GetFile reads the file; its text is passed straight to Guid.TryParse.
                if (Guid.TryParse(LinuxUtils.GetFile("/etc/machine-id"), out var deviceid))
                    return deviceid;
                return null;
            }
            catch (Exception exception)
            {
                _logger.LogError("Get Unique id ex:" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Always reports the Basic mode on Linux.
        /// </summary>
        public AgentMode GetCurrentInstalledMsiMode()
        {
            return AgentMode.Basic;
        }

        public void DeleteAutoLicenseFromRegistry()
        {
        }

        public void DeleteAutoAutomateItFromRegistry()
        {
        }

        /// <summary>
        /// Removes only the PManagement key from the store; the two delete methods above have empty
        /// bodies.
        /// </summary>
        public void DeletePManagementFromRegistry()
        {
            LinuxUtils.RemoveData("SoftwareServiceClient", "PManagement");
        }

        /// <summary>
        /// Sends one heartbeat and adjusts the rhythm: a failure drops it to 60, and success
        /// returns it to 300 or counts down maintenance mode.
        /// </summary>
        public async Task<bool> SendHeartBeat()
        {
            var data = new HeadHeartBeatData()
            {
                DeviceGuid = GlobalData.DeviceId,
                HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.Value,
                HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                BatteryInfo = AccuInfoHelper.GetBatteryInfo(),
                DeviceLocation = await GeoLocationController.GetGeoLocation()
            };

            // HeartBeat.Value is read unchecked above, so the monitoring settings must hold a
            // heartbeat value before this call.
            var success = await GlobalData.Connection.SendHeartBeat(data);
            if (!success)
            {
                // Logging and switching happen only on the first failure; while the rhythm is
                // already 60, repeated failures stay silent.
                if (GlobalData.MonitoringSettings.HeartBeat.GetValueOrDefault() != 60)
                {
                    _logger.LogError("Write HeartBeat failed.");
                    GlobalData.MonitoringSettings.HeartBeat = 60;
                }
            }
            else
            {
                // A positive counter means maintenance mode; each successful beat raises it, so a
                // counter of 1 reaches 10 after nine more successful beats.
                if (GlobalData.MaintenanceModeCounter > 0)
                {
                    GlobalData.MaintenanceModeCounter++;

                    _logger.LogInformation("Maintenance HeartBeat Tick!");

                    // At 10 the rhythm returns to 300, the counter resets, and a second heartbeat
                    // announces the new rhythm at once.
                    if (GlobalData.MaintenanceModeCounter >= 10)
                    {
                        _logger.LogInformation("Maintenance HeartBeat End!");

                        GlobalData.MonitoringSettings.HeartBeat = 300;
                        GlobalData.MaintenanceModeCounter = 0;

                        data = new HeadHeartBeatData()
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.Value,
                            HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            BatteryInfo = AccuInfoHelper.GetBatteryInfo(),
                            DeviceLocation = await GeoLocationController.GetGeoLocation()
                        };

                        // The method returns the result of this second send, not that of the
                        // first.
                        success = await GlobalData.Connection.SendHeartBeat(data);
                    }
                }
                else
                {
                    // After a successful send at any rhythm other than 300, such as 60 after a
                    // failure, the rhythm is restored and resent immediately so the server learns
                    // it.
                    if (GlobalData.MonitoringSettings.HeartBeat.GetValueOrDefault() != 300)
                    {
                        GlobalData.MonitoringSettings.HeartBeat = 300;

                        data = new HeadHeartBeatData()
                        {
                            DeviceGuid = GlobalData.DeviceId,
                            HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.Value,
                            HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            BatteryInfo = AccuInfoHelper.GetBatteryInfo(),
                            DeviceLocation = await GeoLocationController.GetGeoLocation()
                        };

                        // The success value returned reflects this resend.
                        success = await GlobalData.Connection.SendHeartBeat(data);
                    }
                }
            }

            // Logs the final success value with the local time.
            _logger.LogInformation($"HeartBeat: {success} {DateTime.Now}");

            return success;
        }
        #endregion




    }
}
