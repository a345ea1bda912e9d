using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Facts about this machine that deployment conditions are checked against.
    /// </summary>
    public class MachineInfo
    {
        /// <summary>
        /// True when every condition holds. A condition names a fact (OS, MachineName, Is64Bit,
        /// HasLoggedInUser) and the value it must have (case ignored); an unknown fact fails.
        /// No conditions hold trivially.
        /// </summary>
        public bool CheckConditions(ILogger logger, List<DeploymentDataSettingParameterDto> conditions)
        {
            if (conditions == null)
                return true;

            foreach (var condition in conditions)
            {
                string actual;
                switch (condition.Name)
                {
                    case "OS":
                        actual = GlobalData.CurrentOS.ToString();
                        break;
                    case "MachineName":
                        actual = Environment.MachineName;
                        break;
                    case "Is64Bit":
                        actual = Environment.Is64BitOperatingSystem.ToString();
                        break;
                    case "HasLoggedInUser":
                        actual = HasLoggedInUser().ToString();
                        break;
                    default:
                        logger?.LogInformation($"CheckConditions: unknown condition {condition.Name}");
                        return false;
                }

                if (!string.Equals(actual, condition.Value?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    logger?.LogInformation($"CheckConditions: {condition.Name} is {actual}, not {condition.Value}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A user is logged in: a desktop shell runs (Windows) or who lists a session (Linux).
        /// </summary>
        public bool HasLoggedInUser()
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return Process.GetProcessesByName("explorer").Length > 0;

                var startInfo = new ProcessStartInfo("who") { UseShellExecute = false, RedirectStandardOutput = true };
                using var process = Process.Start(startInfo);
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return !string.IsNullOrWhiteSpace(output);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
