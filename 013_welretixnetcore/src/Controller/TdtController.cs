/*
 * Runs a threat-detection sample executable as a child process, reports each detection line it
 * prints to the server as a device incident, and handles an emergency plan that may turn off
 * BitLocker on C: and disable all network adapters. Every server call goes through
 * GlobalData.Connection, and every ticket is filled from the GlobalData device, reseller, customer
 * and group identifiers. The detection runs are awaited by their caller and block until the child
 * exits. Incident sends and plan handling run as fire-and-forget tasks. Reboot requests are
 * dispatched on GlobalData.CurrentOS, and the Windows path sets power-state flags in GlobalData
 * before scheduling the restart.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.Controller
{
    public class TdtController
    {
        /// <summary>
        /// Set to true each time StartRansomwareDetection begins, before the executable is checked
        /// for.
        /// </summary>
        public bool firstRansomwareReport { get; set; }
        /// <summary>
        /// Set to true each time StartCryptominingDetection begins, even when the required files
        /// are missing.
        /// </summary>
        public bool firstCryptominingReport { get; set; }


        /// <summary>
        /// Starts two independent tasks and returns at once, so no order holds between the incident
        /// ticket and the emergency-plan request.
        /// </summary>
        public void SpdDemo()
        {
            // The outer task is not awaited, so a failed send is not observed by the caller.
            Task.Factory.StartNew(async () =>
            {
                await  GlobalData.Connection.SendDeviceIncident(
                    new CreateDeviceTicketDto(){
                        HardwareId = GlobalData.DeviceId,
                        Name = "selfprotecting device alert " + GlobalData.CurrentDeviceData.Name,
                        Description = "selfprotecting device plan started.",
                        WarningType = "SPD alert",
                        Impact = 5,
                        Priority = 5,
                        ResellerId = GlobalData.ResellerId,
                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                    },
                    TicketCustomNotificationType.SPD
                );
            });
           

            Task.Factory.StartNew(async () =>
            {
                // The server answers with the plan, and each of its flags is handled below.
                SpdEmergencyPlanDto _plan =  await GlobalData.Connection.SendSPDalert();
                // Requires both at least one drive with active BitLocker and a plan that says
                // true; a null flag compares false. For example, two drives with only D: encrypted
                // still pass this check.
                if (GlobalData.CurrentDeviceData.DriveInformation.FirstOrDefault(x=> x.BitLockerIsActiv == true) is not null && _plan.DeactivateBitLocker == true){
                   // Always targets C:, whichever drive matched above, and the second-phase alert
                   // is sent only after this call completes.
                   await WindowsDriveController.DeactivateBitLocker("C:");
                    await GlobalData.Connection.SendSPDalertSecondPhase();
                }
                // Isolation is checked whether or not the BitLocker step ran.
                if (_plan.IsolateDevice == true){
                    NetworkAdapterController.DisableAllNetworkAdapters();
                }
            });


            
        }

        public void SimulateRansomwareAttack()
        {
            // Fixed sample detection text, sent unchanged as the ticket description.
            string tdtresult = "SAMPLE: detection:{profile_name:tdt_rsw_1-2-5_RC,profile_description:Detects suspected ransomwareactivity,profile_author:Intel(C) Corp.,profile_date:2020 - 07 -22,last_n_detections:17,avg_severity_of_last_n_detections:0.980882,start_timestamp:1595975496,stop_timestamp:1595975496,plugin_origin:random_forest_classifier,message:Detected suspected ransomwareactivity!,pid:4788,tid:5508,cpu:null severity:0.975,process_name:maze.exe,process_path:c:\\users\\wdagutilityaccount\\documents\\maze\\maze\\maze.exe,eof:null}}";
            Task.Factory.StartNew(async () =>
            {
                await GlobalData.Connection.SendDeviceIncident(
                       new CreateDeviceTicketDto()
                       {
                           HardwareId = GlobalData.DeviceId,
                           Name = "Intel TDT alert!",
                           Description = tdtresult,
                           WarningType = "SPD alert",
                           Impact = 5,
                           Priority = 5,
                           ResellerId = GlobalData.ResellerId,
                           CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                           CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                       },
                       TicketCustomNotificationType.None);

               // Runs only after the incident send has completed, because both share one task.
               // Unlike SpdDemo, only the isolation flag of the plan is acted on.
               SpdEmergencyPlanDto _plan = await GlobalData.Connection.SendSPDalert();
               if (_plan.IsolateDevice == true)
               {
                   NetworkAdapterController.DisableAllNetworkAdapters();
               }
            });
        }

        /// <summary>
        /// Returns false only when starting or waiting on the process throws. Detections are
        /// reported through the output handler while the process runs.
        /// </summary>
        public async Task<bool> StartCryptominingDetection()
        {

            firstCryptominingReport = true;
            // Both the executable and the blob must exist; otherwise nothing runs and true is
            // still returned.
            if (File.Exists(Path.Combine(GlobalData.PATH_AGENT_TDT, "TDTSampleApplicationCpp_Static.exe")) && File.Exists(Path.Combine(GlobalData.PATH_AGENT_TDT, "tdt_cm_1-2-4-5.blob")))
            {
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(GlobalData.PATH_AGENT_TDT, "TDTSampleApplicationCpp_Static.exe"),
                    Arguments = @"tdt_cm_1-2-4-5.blob",
                    WorkingDirectory = GlobalData.PATH_AGENT_TDT,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = false
                };
                
                using (process)
                {
                    try
                    {
                        // Subscribed before Start so that no line read after BeginOutputReadLine
                        // is missed.
                        process.OutputDataReceived += Process_OutputDataReceived_Cryptomining;

                        process.Start();

                        // Output printed during these 20 seconds waits in the redirected pipe and
                        // is delivered once reading starts below.
                        await Task.Delay(20000);

                        process.BeginOutputReadLine();

                        // Blocks the current thread until the child exits, so the awaiting caller
                        // does not resume before then.
                        process.WaitForExit();

                        int result = process.ExitCode;

                        process.Close();
                    }
                    catch (Exception e)
                    {
                        // The exception text is logged, the process is closed and false is
                        // returned.
                        GlobalData.logger.LogError("StartCryptominingDetection: " + e?.ToString());
                        process.Close();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Receives one output line per call on a background thread; Data is null once the stream
        /// closes.
        /// </summary>
        private void Process_OutputDataReceived_Cryptomining(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.Contains("detection:{"))
                {
                    // Each matching line starts its own unawaited send, so several detections
                    // create several tickets.
                    Task.Factory.StartNew(async () =>
                    {
                        return await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            HardwareId = GlobalData.DeviceId,
                            Name = "Intel TDT detected Cryptominig activities!",
                            Description = e.Data ?? string.Empty,
                            WarningType = "intel TDT",
                            Impact = 5,
                            Priority = 5,
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                        },
                        TicketCustomNotificationType.None);
                    });
                }
            } 
        }

        /// <summary>
        /// cpugen selects the model blob: "10" picks tdt_rsw_g3010.blob and "11" picks
        /// tdt_rsw_g3020.blob. Any other value leaves filename empty, so the argument becomes just
        /// a pair of quotes.
        /// </summary>
        public async Task<bool> StartRansomwareDetection(string cpugen)
        {
            GlobalData.logger.LogInformation("StartRansomwareDetection");

            firstRansomwareReport = true;
            // Only the executable is checked here, not the chosen blob.
            if (File.Exists(Path.Combine(GlobalData.PATH_AGENT_TDT, "TDTSampleApplicationCpp_Static.exe")))
            {
                string filename = "";

                if (cpugen == "10")
                {
                    filename = Path.Combine(GlobalData.PATH_AGENT_TDT, "tdt_rsw_g3010.blob");
                }

                if (cpugen == "11")
                {
                    filename = Path.Combine(GlobalData.PATH_AGENT_TDT, "tdt_rsw_g3020.blob");
                }


                // Both paths are wrapped in quotes, and no working directory is set because the
                // blob path is already absolute.
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "\"" + Path.Combine(GlobalData.PATH_AGENT_TDT, "TDTSampleApplicationCpp_Static.exe") + "\"",
                    Arguments = @"""" + filename + @"""",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true

                };

                using (process)
                {
                    try
                    {
                        // Logs the exact command line before starting, which helps match it with
                        // the output lines logged by the handler.
                        GlobalData.logger.LogInformation("TDT Process: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                        process.OutputDataReceived += Process_OutputDataReceived_Ransomware;

                        process.Start();

                        await Task.Delay(20000);

                        process.BeginOutputReadLine();

                        process.WaitForExit();

                        int result = process.ExitCode;

                        process.Close();
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError("StartRansomwareDetection: " + e?.ToString());
                        process.Close();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the cryptomining handler, but lines without a detection and the closing null are
        /// also logged.
        /// </summary>
        private void Process_OutputDataReceived_Ransomware(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.Contains("detection:{"))
                {
                    Task.Factory.StartNew(async () =>
                    {
                        return await GlobalData.Connection.SendDeviceIncident(
                            new CreateDeviceTicketDto()
                            {
                                HardwareId = GlobalData.DeviceId,
                                Name = "Intel TDT detected Ransomware activities!",
                                Description = e.Data ?? string.Empty,
                                WarningType = "intel TDT",
                                Impact = 5,
                                Priority = 5,
                                ResellerId = GlobalData.ResellerId,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                            },
                            TicketCustomNotificationType.None
                        );
                    });
                }
                else
                {
                    GlobalData.logger.LogInformation(e.Data);
                }
            }
            else
            {
                GlobalData.logger.LogInformation(e.Data);
            }
        }






        /// <summary>
        /// Returns false for any OS value not listed, without trying a reboot.
        /// </summary>
        public bool DeviceReboot()
        {
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    return DeviceReboot_Windows();
                case OSType.Linux:
                    return DeviceReboot_Linux();
                case OSType.MacOS:
                    return DeviceReboot_MacOS();
            }
            return false;
        }

        private bool DeviceReboot_Windows()
        {
            // Flags are set before the restart command runs, so power-event handling is already
            // halted and pending state 1 is recorded if the command fails.
            GlobalData.StopPowerEvents = true;
            GlobalData.PendingPowerState = 1;
            GlobalData.PowerStateBeforeShutdownSaved = false;

            // Runs "shutdown /r /t 10", which restarts the machine after a 10-second delay.
            // Success means only that the command started.
            try
            {
                // Kurzer Vorlauf, dann Reboot
                Process.Start(new ProcessStartInfo("shutdown", "/r /t 10")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"Reboot Windows ERROR: {ex}");
                // Only StopPowerEvents is rolled back on failure; PendingPowerState stays at 1 and
                // the saved flag stays false.
                GlobalData.StopPowerEvents = false;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Result comes from _rebootStarted, which the catch resets to false after logging.
        /// </summary>
        private bool DeviceReboot_Linux()
        {
            bool _rebootStarted = false;
            try
            {
                _rebootStarted = true;
            }
            catch (Exception ex)
            {
                _rebootStarted = false;
                GlobalData.logger.LogError("Reboot Linux ERROR: " + ex);
            }
            return _rebootStarted;
        }

        private bool DeviceReboot_MacOS()
        {
            bool _rebootStarted = false;
            try
            {
                _rebootStarted = true;
            }
            catch (Exception ex)
            {
                _rebootStarted = false;
                GlobalData.logger.LogError("Reboot MacOS ERROR: " + ex);
            }
            return _rebootStarted;
        }
    }
}
