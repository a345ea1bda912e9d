/*
 * Collects macOS device identity by running command-line tools and parsing their text output.
 * GetDeviceInfo fills a NewDeviceDto from three commands: sw_vers for the OS version,
 * system_profiler for the serial number, hardware UUID, disk serial and processor name, and scutil
 * for the computer name. Each command runs through GetProcessOutput, its output is split into
 * lines by SplitData, and labels, spaces, tabs and newlines are stripped by SplitRegex and
 * RemoveTabular. The remaining interface members return fixed answers.
 */
namespace welreTix.netcore.DeviceInfo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using welreTix.netcore.Data;
    using welreTix.netcore.Interfaces;
    
    public partial class DeviceInfo_MacOS : IDeviceInfo
    {
        public List<IReportRespository> Report { get; set; }
        /// <summary>
        /// A field whose label line is missing from the system_profiler output comes back null,
        /// while a command that yields no output leaves the serial fields as empty strings.
        /// </summary>
        public NewDeviceDto GetDeviceInfo()
        {
            NewDeviceDto device = new NewDeviceDto()
            {
                OsVersion = GetOsVersion(),
            };


            string serial;
            string boardSerial;
            string hdSerial;
            string cpuSerial;
            GetMacSerials(out serial, out boardSerial, out hdSerial, out cpuSerial);

            device.SerialNumber = serial;
            // MotherboardSerial receives the Hardware UUID value.
            device.MotherboardSerial = boardSerial;
            device.HardDiskSerial = hdSerial;
            // CpuType receives the processor name with its spaces removed, not a serial.
            device.CpuType = cpuSerial;
            device.Name = GetDeviceName();

            return device;
        }



        /// <summary>
        /// Each value comes from the first output line that contains its label. SplitRegex drops
        /// every space and then removes the space-free label, so "      Serial Number (system):
        /// ABC123" becomes "ABC123". If a label line is absent, FirstOrDefault yields null, which
        /// SplitRegex and RemoveTabular log and pass through as null.
        /// </summary>
        private void GetMacSerials(out string deviceSerial, out string boardSerial, out string hdSerial, out string cpuSerial)
        {
            deviceSerial = string.Empty;
            boardSerial = string.Empty;
            hdSerial = string.Empty;
            cpuSerial = string.Empty;
            var getserialdata = GetProcessOutput("system_profiler", "SPHardwareDataType SPSerialATADataType");
            if (!string.IsNullOrEmpty(getserialdata))
            {

                var splitdata = SplitData(getserialdata);
                if (splitdata != null && splitdata.Any())
                {
                    deviceSerial = RemoveTabular(SplitRegex(splitdata.FirstOrDefault(x => x.Contains("      Serial Number (system):")), "SerialNumber(system):"));
                    boardSerial = RemoveTabular(SplitRegex(splitdata.FirstOrDefault(x => x.Contains("     Hardware UUID:")), "HardwareUUID:"));
                    // The label "Serial Number: " does not match the "Serial Number (system):"
                    // line, because a space and a parenthesis follow "Number" there, so this takes
                    // the first other serial line in the output.
                    hdSerial = RemoveTabular(RemoveTabular(SplitRegex(splitdata.FirstOrDefault(x => x.Contains("Serial Number: ")), "SerialNumber:")));
                    // Spaces inside the name are lost as well: "Processor Name: Quad-Core Intel
                    // Core i7" yields "Quad-CoreIntelCorei7".
                    cpuSerial = RemoveTabular(SplitRegex(splitdata.FirstOrDefault(x => x.Contains(" Processor Name: ")), "ProcessorName:"));
                }
            }
            else
            {
                GlobalData.logger.Debug("GetMacSerials getserialdata NULL!");
            }

        }

        /// <summary>
        /// Returns the ComputerName with tabs and newlines removed, or an empty string when the
        /// command gives no output or only those characters.
        /// </summary>
        private string GetDeviceName()
        {
            var getName = string.Empty;

            string processoutput = GetProcessOutput("scutil", "--get ComputerName");
            if (!string.IsNullOrEmpty(processoutput))
            {

                var removeTabular = RemoveTabular(processoutput);
                if (!string.IsNullOrEmpty(removeTabular))
                {
                    getName = RemoveTabular(removeTabular);
                }
                else
                {
                    GlobalData.logger.Debug("GetDeviceName getName NULL!");
                }


            }
            else
            {
                GlobalData.logger.Debug("GetDeviceName processoutput NULL!");
            }

            return getName;
        }


        /// <summary>
        /// Runs the command without a window and returns all of its standard output as one string.
        /// ReadToEnd consumes the whole stream, so the loop normally runs once. An exception from
        /// Start is not caught here.
        /// </summary>
        private string GetProcessOutput(string command, string args)
        {
            var ret = string.Empty;
            Process beginProcess = new Process();
            ProcessStartInfo processInfo = new(command)
            {
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };

            if (!string.IsNullOrEmpty(args))
            {
                processInfo.Arguments = args;
            }
            beginProcess.StartInfo = processInfo;
            beginProcess.Start();

            try
            {
                while (!beginProcess.StandardOutput.EndOfStream)
                {
                    ret += beginProcess.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception pe)
            {
                GlobalData.logger.Debug("GetProcessOutput while !EndOfStream ERROR: " + pe?.ToString());
                // Null on a read failure and an empty string for no output, which is why callers
                // test with IsNullOrEmpty.
                return null;
            }
            return ret;


        }

        /// <summary>
        /// No regex is involved: the input loses all spaces, then every occurrence of regExp is
        /// removed by plain string replacement. Null input or a null pattern returns null.
        /// </summary>
        public static string SplitRegex(string stringData, string regExp)
        {
            if (stringData != null && regExp != null)
            {
                stringData = stringData.Replace(" ", "");
                if (stringData.Contains(regExp))
                {
                    return stringData.Replace(regExp, "");
                }
                return stringData;
            }
            GlobalData.logger.Debug("SplitRegex NULL!");
            return null;

        }

        /// <summary>
        /// Removes tabs and Environment.NewLine sequences but keeps spaces, so "macOS 14.0" comes
        /// through unchanged.
        /// </summary>
        public static string RemoveTabular(string stringData)
        {
            if (stringData != null)
            {
                if (stringData.Contains("\t"))
                {
                    stringData = stringData.Replace("\t", "");
                }
                if (stringData.Contains(Environment.NewLine))
                {
                    stringData = stringData.Replace(Environment.NewLine, "");
                }
                return stringData;
            }
            GlobalData.logger.Debug("RemoveTabular stringdata NULL!");
            return null;
        }

        /// <summary>
        /// Environment.NewLine is used as the regex pattern, so on macOS the text splits at each
        /// "\n", and a trailing newline leaves an empty last entry.
        /// </summary>
        private string[] SplitData(string stringData)
        {
            if (stringData != null)
            {
                Regex delimiterChars = new Regex(Environment.NewLine);
                return delimiterChars.Split(stringData);
            }
            GlobalData.logger.Debug("SplitData stringdata NULL!");
            return null;
        }

        public bool Tick(int count)
        {
            GlobalData.logger.Debug("tick+macos");
            return true;
        }

        /// <summary>
        /// Expects the product name on the first line and the version on the second. For
        /// "ProductName:\tmacOS" and "ProductVersion:\t14.0", the labels are removed, leaving
        /// "\tmacOS" and "\t14.0", which are joined with a space and stripped of tabs to give
        /// "macOS 14.0". Fewer than two lines gives an empty string.
        /// </summary>
        public string GetOsVersion()
        {
            string ret = string.Empty;
            string getosresult = GetProcessOutput("sw_vers", "");
            if (!string.IsNullOrEmpty(getosresult))
            {

                string returnString = string.Empty;
                var splitdata = SplitData(getosresult);
                if (splitdata != null && splitdata.Length > 1)
                {


                    returnString += SplitRegex(splitdata[0], "ProductName:");
                    returnString += " " + SplitRegex(splitdata[1], "ProductVersion:");
                    ret = RemoveTabular(returnString);
                }
                else
                {
                    GlobalData.logger.Debug("GetMacOSVersion splitdata NULL!");
                }
            }
            else
            {
                GlobalData.logger.Debug("GetMacOSVersion getOS NULL!");
            }

            return ret;
        }

        public bool ReportTick(int count)
        {
            return false;
        }

        public string GetOs()
        {
            return "";
        }

        public AgentMode GetCurrentInstalledMsiMode()
        {
            return AgentMode.Basic;
        }
    }
}
