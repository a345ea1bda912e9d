/*
 * Command-line entry point that connects to an AMT device using the host name, password and MEBx
 * password from the first three arguments. It runs the action named by the fourth argument through
 * HLApiController and appends "action: result" to amtResult.txt under the common application data
 * folder. The exit code is 0 only when the result text is exactly SUCCESS. Any other text, an
 * empty one included, gives 1, and an action that throws is recorded with the exception text.
 */
using System;
using System.Linq;
using Intel.Manageability;
using Intel.Manageability.BootControl;
using welreTix.amtnew;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using static welreTix.amtnew.HLApiController;
using System.IO;
using System.Threading.Tasks;
using Intel.Manageability.Events;

namespace welreTix.amtnew
{
    class Program
    {
        /// <summary>
        /// RedirectionController calls this field directly, so it has to be set before any
        /// redirection runs.
        /// </summary>
        public static HLApiController _HLApiClient;

        private static bool _flag = false;
        static async Task Main(string[] args)
        {
            string returnString = string.Empty;
            int returnCode = 1;
            string amtaction= string.Empty;
            // With fewer than three arguments, no connection is attempted.
            if (args.Length >= 3)
            {
                var hostName = args[0];
                var pass = args[1];
                var mebxPass = args[2];

                _HLApiClient = new HLApiController();
                // If initialisation with true fails, a fresh controller is tried with false; that
                // second result is not checked here, and isReady below decides.
                if (!_HLApiClient.HLApiControllerInit(mebxPass, hostName, pass, true))
                {
                    _HLApiClient = new HLApiController();
                    _HLApiClient.HLApiControllerInit(mebxPass, hostName, pass, false);
                }
                try
                {
                    if (_HLApiClient != null && _HLApiClient.isReady)
                    {
                        // Exactly three arguments select "default", which only reports SUCCESS.
                        amtaction = args.Length <= 3 ? "default" : args[3];
                        switch (amtaction)
                        {
                            case "Check":
                                // Exits with code 0 at once, so no line is written to the result
                                // file for this action.
                                System.Environment.Exit(0);
                                break;
                            case "UpdateAdmin":
                                // With fewer than six arguments returnString stays empty and the
                                // exit code is 1.
                                if (args.Length >= 6)
                                {
                                    returnString = _HLApiClient.UpdateAdminAccount(args[4], args[5]);
                                }
                                break;
                            case "SetNetworkSettings":
                            case "SetDefaultPort":
                                returnString = _HLApiClient.SetKvmDefaultPort();
                                break;
                            case "AlarmClock": 
                                // Parsed with the current culture's date format; an unparsable
                                // value throws and is recorded by the catch below.
                                var scheduledTime = Convert.ToDateTime(args[4]);
                                returnString = _HLApiClient.SetAlarmClock(scheduledTime, 1);
                                break;
                            case "DeleteAlarmClocks":
                                returnString = _HLApiClient.DeleteAllAlarmClocks();
                                break;
                            case "PowerState":
                                // Enum.Parse here is case-sensitive and also accepts a numeric
                                // string; an unknown name throws into the catch.
                                var state = (PowerState)Enum.Parse(typeof(PowerState), args[4]);
                                returnString = _HLApiClient.ChangeSystemPowerState(state);
                                break;
                            case "SetNextBootSource":
                                // Always the same boot source: DISK with 2 as the second argument.
                                var bootSource = new BootSource(BootSourceEnum.DISK, 2);
                                returnString = _HLApiClient.ConfigBootSource(bootSource);
                                break;
                            case "StorageRedirection":
                                var redirectionResult = await _HLApiClient.StartStorageRedirection(args[4]);
                                // A null result leaves returnString empty, which gives exit code
                                // 1.
                                if (redirectionResult != null)
                                {
                                    returnString = redirectionResult.ToString();
                                }
                                break;
                            case "StorageRedirectionBoot":
                                var redirectionResultReboot = await _HLApiClient.StartStorageRedirectionReboot(args[4]);
                                if (redirectionResultReboot != null)
                                {
                                    returnString = redirectionResultReboot.ToString();
                                }
                                break;
                            case "SetWifiProfile":
                                // Needs args[4] to args[6]; with fewer, the
                                // IndexOutOfRangeException is recorded by the catch.
                                var result = _HLApiClient.SetWifiProfile(args[4],args[5],args[6]);
                                if (result != null)
                                {
                                    returnString = result.ToString();
                                }
                                break;
                            case "DeleteWifiProfile":
                                var resultDel = _HLApiClient.DeleteWifiProfile(args[4]);
                                if (resultDel != null)
                                {
                                    returnString = resultDel.ToString();
                                }
                                break;
                            case "UnconfigureBootRelay":
                                // Reports SUCCESS whenever Unconfigure returns without throwing.
                                _HLApiClient.Unconfigure();
                                returnString = "SUCCESS";
                                break;
                            case "SetOCR":
                                if (args.Length > 3)
                                {
                                    // args[4] is the ISO target; 013 sends its options and then
                                    // "u=" and "p=" after it.
                                    var result1 = GetArgs(args.Skip(5).ToArray());

                                    // A user name with an empty password is refused. A user name
                                    // without a "p=" part gives a null password, which passes this
                                    // check.
                                    if (result1.username != null && result1.password == "")
                                    {
                                        Logger.LogError("SetOcr ERROR password ex");
                                        returnString = "ERROR";
                                        break;
                                    }

                                    // subnets, username and password may each be null here.
                                    returnString = await _HLApiClient.StartOCR(args[4], result1.subnets, result1.username, result1.password);


                                }
                                else
                                {
                                    returnString = "ERROR";
                                }

                                break;
                            default:
                                returnString = "SUCCESS";
                                break;
                        }
                    }
                    else
                    {
                        // Records why the controller can't be used.
                        returnString += (_HLApiClient == null)? "_HLApiClient == null": $"_HLApiClient {_HLApiClient.isReady}";
                        returnCode = 1;
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text, stack trace included, goes into the result file.
                    returnString += $"{ex}\n";
                    returnCode = 1;
                }
            }
            // Results from successful calls that are not exactly SUCCESS also leave the code at 1.
            if(returnString== "SUCCESS")
                returnCode = 0;

            // Also written when there are fewer than three arguments, as ": " with an empty action
            // and result. AppendAllText throws if the ServiceSecurity folder does not exist.
            File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt"), amtaction +": " +returnString +" \n");
            Environment.ExitCode= returnCode;
        }
        private static (string username, string password,string subnets) GetArgs(string[] strings)
        {

            // 013 sends the options (if any) first, then "u=" and "p=" (each optional).
            int u = Array.FindIndex(strings, s => s.StartsWith("u="));
            string subnets = strings.Length > 0 && u != 0 ? strings[0] : null;
            if (u >= 0)
            {
                // The password is read only from the element right after "u="; a "p=" anywhere
                // else is ignored.
                if(strings.Length > u + 1 && strings[u + 1].StartsWith("p="))
                {
                    var pass=Helper.GetPassword(strings[u + 1].Replace("p=",""));
                    return (strings[u].Replace("u=", ""), pass, subnets);
                }
                return (strings[u].Replace("u=", ""), null, subnets);
            }
        
            return (null, null, subnets);

        }
    }
}
