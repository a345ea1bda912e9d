/*
 * Reads and writes firmware setup settings by running a configuration executable from the agent
 * tools folder as a hidden child process. GetBiosSettings deletes any earlier result file, runs
 * the tool with /o /s to export settings into it, then returns the file's text through
 * GetBiosSettingsResult. SetBiosSettings writes the given text to the script file and runs the
 * tool with /i /s to import it. Both wait for the tool to exit and log its exit code without
 * acting on it; a missing executable or an exception gives null or false.
 */
using System.Diagnostics;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    public static class AsusBiosSetupController
    {
        public static string? GetBiosSettings()
        {
            var asusExe = Path.Combine(GlobalData.PATH_AGENT_TOOLS, "iSetupCfgWin64.exe");
            if (File.Exists(asusExe))
            {
                // Removing the old export first means a run that writes nothing leads
                // GetBiosSettingsResult to return null instead of stale settings.
                if (File.Exists(GlobalData.PATH_AGENT_BIOSSETTINGSRESULT)) File.Delete(GlobalData.PATH_AGENT_BIOSSETTINGSRESULT);
                Process proc = new Process();
                // The path is wrapped in quotes so a folder name containing spaces stays a single
                // argument.
                proc.StartInfo = new ProcessStartInfo()
                {
                    FileName = asusExe,
                    Arguments = "/o /s " + "\"" + GlobalData.PATH_AGENT_BIOSSETTINGSRESULT + "\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true
                };
                // The using block disposes the process even when Start throws.
                using (var util = proc)
                {
                    try
                    {
                        proc.Start();
                        proc.WaitForExit();
                        // The exit code is only logged; a non-zero code still proceeds to read the
                        // result file.
                        var exCode = proc.ExitCode;
                        proc.Close();
                        GlobalData.logger.LogInformation("GetBiosSettings exCode: " + exCode.ToString());
                        return AsusBiosSetupController.GetBiosSettingsResult();
                    }
                    catch (Exception ex)
                    {
                        // A failure such as Start throwing is logged and falls through to return
                        // null.
                        GlobalData.logger.LogError("GetBiosSettings: " + ex.ToString());
                    }
                }
            }
            return null;
        }

        public static bool SetBiosSettings(string settingsString)
        {
            var asusExe = Path.Combine(GlobalData.PATH_AGENT_TOOLS, "iSetupCfgWin64.exe");

            if (File.Exists(asusExe))
            {
                if (File.Exists(GlobalData.PATH_AGENT_BIOSSETTINGSSCRIPT)) File.Delete(GlobalData.PATH_AGENT_BIOSSETTINGSSCRIPT);
                // The tool reads this file when started with /i, so settingsString must already be
                // in its script format.
                File.WriteAllText(GlobalData.PATH_AGENT_BIOSSETTINGSSCRIPT, settingsString);

                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo()
                {
                    FileName = asusExe,
                    Arguments = "/i /s " + "\"" + GlobalData.PATH_AGENT_BIOSSETTINGSSCRIPT + "\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true
                };
                using (var util = proc)
                {
                    try
                    {
                        proc.Start();
                        proc.WaitForExit();
                        var exCode = proc.ExitCode;
                        proc.Close();
                        GlobalData.logger.LogInformation("SetBiosSettings exCode: " + exCode.ToString());
                        // True means only that the tool ran to exit, whatever its exit code.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("SetBiosSettings: " + ex.ToString());
                    }
                }
            }
            return false;
        }

        public static string? GetBiosSettingsResult()
        {
            if (File.Exists(GlobalData.PATH_AGENT_BIOSSETTINGSRESULT))
            {
                // A read failure such as a locked file is logged and gives null, the same result
                // as a missing file.
                try
                {
                    var script = File.ReadAllText(GlobalData.PATH_AGENT_BIOSSETTINGSRESULT);
                    return script;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("GetBiosSettingsResult: " + ex.Message);
                }
            }
            return null;
        }

    }
}
