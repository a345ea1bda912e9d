/*
 * Queries and enables systemd units through sudo systemctl and reduces the answers to booleans.
 * IsExist lists all unit files, finds the row for the name with ContainsServices and maps its
 * state column through Transformstring. EnableService builds on it and runs enable only when
 * IsExist answers false. Names that reach a command line pass IsValidUnitName first, and a null
 * result means the listing itself produced no output.
 */
using System;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    internal class ServiceProvider
    {
        /// <summary>
        /// True only when is-enabled answers exactly "enabled". Invalid names, no output and states
        /// such as "static" or "masked" all give false.
        /// </summary>
        public static bool IsAutoranEnabled(string serviceName)
        {
            if (!IsValidUnitName(serviceName))
            {
                return false;
            }
            var outp = LinuxUtils.GetProcessOutput("sudo", "systemctl is-enabled -- "+ serviceName);
            if (outp != null)
            {
                if (outp == "enabled")
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Null when the listing is empty or missing, true only for an enabled unit, and false for
        /// every other state, including a name that is not listed. The name is only compared
        /// against the listing and is never put on the command line.
        /// </summary>
        public static bool? IsExist(string serviceName)
        {
            var outp = LinuxUtils.GetProcessOutput("sudo", "systemctl list-unit-files --type=service");
            if (!string.IsNullOrEmpty(outp))
            {
                var state = ContainsServices(outp, serviceName);
                GlobalData.logger.Debug("service " + serviceName + " state: " + state.ToString());
                if (state == ServiceState.Enabled)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// False for an invalid name, true when the unit is already enabled, null when the listing
        /// failed. Otherwise the result is the outcome of systemctl enable as judged by LogService,
        /// and a unit missing from the listing is also sent to enable.
        /// </summary>
        public static bool? EnableService(string serviceName)
        {
            if (!IsValidUnitName(serviceName))
            {
                return false;
            }
            var val =  IsExist(serviceName);
            if (val.HasValue)
            {
                if (val.Value)
                {
                    return true;
                }
                else
                {
                    var outp = LinuxUtils.GetProcessOutput("sudo", "systemctl enable -- " + serviceName);
                    if (!string.IsNullOrEmpty(outp))
                    {
                        if (LogService(outp))
                        {
                            return true;
                        }
                        
                    }
                    return false;
                }

            }
            return null;
        }

        private static bool IsValidUnitName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.All(c => c < 128 && (char.IsLetterOrDigit(c) || ":-_.\\@".IndexOf(c) >= 0));
        }

        /// <summary>
        /// The enable counts as successful only if some output line starts with "Created"; the
        /// first such line is logged at Info level.
        /// </summary>
        private static bool LogService(string output)
        {
            var arr = output.Split(Environment.NewLine);
            foreach (var item in arr)
            {
                if (item.StartsWith("Created"))
                {
                    GlobalData.logger.Info(item);
                    return true;
                }
                
            }
            return false;
        }

        private static ServiceState ContainsServices(string services, string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return ServiceState.NotFound;
            }
            var arr = services.Split(Environment.NewLine);
            foreach (var item in arr)
            {
                // The first column must equal the name, with or without the ".service" suffix, and
                // only the state column is read.
                var cols = item.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length > 0 && (cols[0] == serviceName || cols[0] == serviceName + ".service"))
                {
                    return Transformstring(cols.Length > 1 ? cols[1] : "");
                }
            }
            return ServiceState.NotFound;
        }

        /// <summary>
        /// Checks run in a fixed order on the state column, so "enabled-runtime" maps to Enabled.
        /// Anything matching none of the four words, including an empty column, ends up as Masked.
        /// </summary>
        private static ServiceState Transformstring(string serv)
        {
            if(serv.Contains("enabled"))
            {
                return ServiceState.Enabled;
            }
            if(serv.Contains("disabled"))
            {
                return ServiceState.Disabled;
            }
            if(serv.Contains("static"))
            {
                return ServiceState.Static;
            }
            if (serv.Contains("generated"))
            {
                return ServiceState.Genarated;
            }
            return ServiceState.Masked;
        }
    }
}
