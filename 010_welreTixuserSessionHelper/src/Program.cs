/*
 * Command-line entry point that runs one action per invocation, chosen by the first argument.
 * Exactly one argument selects a data-gathering action. Two or more select an action that uses the
 * following arguments. Unknown switches do nothing, and every exception is written to the console,
 * so the process ends normally either way.
 */
using welreTix.userSessionHelper.Controller;
using System;

namespace welreTix.userSessionHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args != null && args.Length == 1)
                {
                    switch (args[0])
                    {
                        case "-GetDisplayData":
                            ScreenDataController.GetAllScreensData();
                            break;
                        case "-GetTouchData":
                            ScreenDataController.GetTouchData();
                            break;
                        case "-GetGpoReport":
                            GpoReportController.GetGpResultXml();
                            break;
                        case "-GetIntelSysInfo":
                            IntelSysInfoController.GetReportJson();
                            break;

                        default:

                            break;
                    }
                }

                // A one-argument switch given with extra arguments matches nothing here and is
                // ignored, and the reverse also holds.
                if (args != null && args.Length > 1)
                {
                    switch (args[0])
                    {
                        case "-SetWallpaper":
                            WindowsSettingController.SetWallpaper(args[1]);
                            break;
                        case "-InstallStoreApp":
                            WindowsGetController.InstallSoftwareByName(args[1]);
                            break;
                        case "-RunPowerShell":
                            Console.WriteLine(args[0]);
                            Console.WriteLine(args[1]);
                            // The literal "noparams" means no parameters. Anything else must be
                            // Base64 of UTF-8 JSON holding an array of objects with Name, Value
                            // and Type, e.g. [{"Name":"Path","Value":"a,b","Type":"string[]"}].
                            // Invalid Base64 throws FormatException, caught below, and the script
                            // does not run.
                            string papArg = args[1];
                            if (papArg == "noparams")
                            {
                                PowerShellController.RunPowerShellScript(null);
                            }else
                            {
                                byte[] data = Convert.FromBase64String(papArg);
                                string decodedString = System.Text.Encoding.UTF8.GetString(data);
                                Console.WriteLine(decodedString);
                                PowerShellController.RunPowerShellScript(Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<DeploymentDataSettingParameterDto>>(decodedString));
                                
                            }
                            

                            break;
                        case "-ShowRebootWindow":
                            // Joins args[1] through args[5] with spaces, so at least six arguments
                            // are required. Fewer throw IndexOutOfRangeException, caught below,
                            // before the helper starts. Arguments containing spaces are not
                            // re-quoted.
                            RebootWindowController.StartRebootWindow(args[1] + " " + args[2] + " " + args[3] + " " + args[4] + " " + args[5]);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
