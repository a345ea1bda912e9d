/*
 * Drives systemd units through systemctl to bring a service back up, and turns one line of a unit
 * listing into a ServiceJson. Restart reads systemctl status, then does one of three things: it
 * enables a failed or disabled unit, stops a running one, or reloads a unit that is not loaded. It
 * then starts the unit. The stop and start steps each run under a CancellationTokenSource timed to
 * maxTime. Reload calls back into Restart with isLoaded set, so a unit that is still not loaded on
 * that second pass ends there instead of reloading again. Every name put on a command line here
 * has passed IsValidUnitName and follows "--", so systemctl cannot read it as an option.
 */
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;

using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class ServiceJsonHelper
    {
        /// <summary>
        /// Returns without doing anything in three cases: the name fails validation, systemctl
        /// status gives no output, or a stop outlasts maxTime. Every other path that reaches the
        /// end tries a start. maxTime is in milliseconds; it is both a plain wait after enabling
        /// and the cancellation deadline of the stop and start steps.
        /// </summary>
        public static async Task Restart(string name, int maxTime, bool isLoaded = false)
        {
            if (!IsValidUnitName(name))
            {
                GlobalData.logger.Error("invalid service name " + name);
                return;
            }

            var state = LinuxUtils.GetProcessOutput("systemctl", "status -- " + name);
            if (state != null)
            {
                var tokenSource = new CancellationTokenSource();
                var strings = state.Split(Environment.NewLine);
                if (!string.IsNullOrEmpty(strings.FirstOrDefault(x => x.Contains("Loaded: loaded"))))
                {
                    var status = strings.FirstOrDefault(y => y.Contains("Active: "));
                    if (status != null)
                    {
                        // A failed or disabled unit is enabled and given maxTime to settle. A unit
                        // whose Active line shows both " active" and "running" is stopped first.
                        // Any other Active state goes straight to the start below.
                        if (status.Contains("failed") || status.Contains("disabled"))
                        {
                            if (!EnableService(name))
                            {
                                GlobalData.logger.Error("enabling of service " + name + " is failed");
                                return;
                            }
                            await Task.Delay(maxTime);
                        }
                        else if (status.Contains(" active") && status.Contains("running"))
                        {

                            tokenSource = new CancellationTokenSource();
                            // The token is only handed to Task.Run, so it does not interrupt
                            // StopService; the check below only shows whether the stop took longer
                            // than maxTime. StopService waits 4000 ms after a successful stop, so
                            // a maxTime below that ends Restart here without a start.
                            tokenSource.CancelAfter(maxTime);
                            await Task.Run(async () =>
                            {
                                await StopService(name);

                            }, tokenSource.Token);
                            if (tokenSource.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }
                else
                {
                    if (!isLoaded)
                    {
                        await Task.Run(async () =>
                        {
                            // The reload gets twice the budget. With maxTime 1000, Reload receives
                            // 2000 ms, cancels its command after 3000 ms and calls Restart again
                            // with 2000.
                            await Reload(name, maxTime * 2);

                        });
                    }
                    else
                    {
                        return;
                    }
                }

                tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(maxTime);
                await Task.Run(async () =>
                {
                    await StartService(name);

                }, tokenSource.Token);
                if (tokenSource.IsCancellationRequested)
                {
                    GlobalData.logger.Error(" service" + name + " can't started time exception");
                }
            }



        }

        private static bool IsValidUnitName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.All(c => c < 128 && (char.IsLetterOrDigit(c) || ":-_.\\@".IndexOf(c) >= 0));
        }

        private static bool EnableService(string name)
        {
            // Success needs both a non-null enable output and an is-enabled answer exactly equal
            // to "enabled"; an answer such as "static" counts as failure.
            if (LinuxUtils.GetProcessOutput("systemctl", "enable -- " + name) != null)
            {
                var res = LinuxUtils.GetProcessOutput("systemctl", "is-enabled -- " + name);
                if (!string.IsNullOrEmpty(res))
                {
                    GlobalData.logger.Debug("service " + name + " " + res);
                }
                return res == "enabled";
            }
            return false;
        }

        private static async Task Reload(string name, int v)
        {
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter((int)(v * 1.5));
            // RunSynchronously runs the command on the calling thread. The token can only keep it
            // from starting, so a cancellation seen afterwards means the reload outlasted 1.5
            // times v; any exception is logged and ends the reload.
            var task = new Task<string>(() =>
            {
                return LinuxUtils.GetProcessOutput("systemctl", "reload -- " + name);
            }, tokenSource.Token);
            try
            {
                task.RunSynchronously();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error(" reload service " + name + " ex:" + ex.Message);
                return;
            }

            // A non-null reload output within the deadline counts as success. The unit then gets
            // 2000 ms before Restart is entered again with isLoaded true.
            if (!tokenSource.IsCancellationRequested && task.IsCompleted && task.Result != null)
            {
                await Task.Delay(2000);
                GlobalData.logger.Debug("service " + name + " reloaded");
                await Task.Run(() => Restart(name, v, true));
            }
            else
            {
                GlobalData.logger.Error(" reload service " + name + " time ex:");
            }
        }

        private static async Task StartService(string name)
        {
            // A null start output skips the status check. Otherwise, after 4000 ms, the Active
            // line of the new status is logged at Debug level.
            if (LinuxUtils.GetProcessOutput("systemctl", "start -- " + name) != null)
            {
                await Task.Delay(4000);
                var res = LinuxUtils.GetProcessOutput("systemctl", " status -- " + name);
                if (!string.IsNullOrEmpty(res))
                {
                    var arr = res.Split(Environment.NewLine);
                    var status = arr.FirstOrDefault(y => y.Contains("Active: "));
                    if (!string.IsNullOrEmpty(status))
                    {
                        GlobalData.logger.Debug("service " + name + " " + status);
                    }
                    
                }
            }
            GlobalData.logger.Error("service " + name + "can't started");
        }

        private static async Task StopService(string name)
        {
            
            // systemctl stop counts as successful only when it prints nothing. Any output is
            // logged as a failure, and the status check is skipped.
            if(string.IsNullOrEmpty(LinuxUtils.GetProcessOutput("systemctl", "stop -- " + name)))
            {
                await Task.Delay(4000);
            }
            else
            {
                GlobalData.logger.Error(" service can't stoped " + name);
                return;
            }
              

            var state = LinuxUtils.GetProcessOutput("systemctl", "status -- " + name);
            // The unit counts as stopped when the status output exists and contains "running"
            // nowhere.
            if(state!=null&& !state.Contains("running"))
            {
                GlobalData.logger.Debug("service " + name + " stoped");
            }
            else
            {
                GlobalData.logger.Debug("service " + name + "can't stoped status "+state);
            }
        }

        /// <summary>
        /// Splits a whitespace-separated listing line and needs at least six tokens. For "a.service
        /// loaded active running Some desc", the name fills both name fields, tokens 1 to 3 give
        /// the status and "Some desc" becomes ServiceType. Shorter lines give null.
        /// </summary>
        private static ServiceJson TransformString(string data)
        {
            var json = data.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (json.Length > 5)
            {
                var service = new ServiceJson()
                {
                    DisplayName = json[0],
                    ServiceName = json[0],
                    Status = CheckStatus(json[1..4]),
                    ServiceType = string.Join(" ", json[4..])
                };
                return service;
            }
            return null;

        }

        /// <summary>
        /// Reports Running only when the three tokens are loaded, active and running in that order,
        /// compared case-insensitively. Any other combination is reported as Stopped.
        /// </summary>
        private static string CheckStatus(string[] strings)
        {
            if (strings[0].ToLower() == "loaded" && strings[1].ToLower() == "active" && strings[2].ToLower() == "running")
            {
                return ServiceControllerStatus.Running.ToString();
            }
            return ServiceControllerStatus.Stopped.ToString();
        }
    }
}
