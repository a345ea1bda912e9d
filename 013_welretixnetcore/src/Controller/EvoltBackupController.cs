/*
 * Polls a local backup agent installation, tells the server whether it is installed, and uploads
 * one status record per job folder, raising a device incident for any result other than a
 * completed one. ManageEvoltBackupData drives this: it checks the agent directory and sends the
 * install state only when it changes or before the first report. It then deserializes each job's
 * BackupStatus.xml into JobStatus and attaches log text that GetEvoltBackupLog and
 * GetEvoltBackupAgentLog read from the agent's log translator. SwitchOnContentType handles remote
 * commands, starting the agent's command-line tool to restart or mount a job. The static fields
 * _hasBackup, _initBackup and _backupSettings carry the reported state from one polling call to
 * the next.
 */
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using RestSharp;
using System.Diagnostics;
using System.Xml.Serialization;


namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Static holder, so the three state fields below are shared by every caller in the process.
    /// </summary>
    public static class EvoltBackupController
    {
        /// <summary>
        /// Job subfolders, .vpr mount files and .xlog agent logs are all looked up directly under
        /// this folder.
        /// </summary>
        private static string backupAgentDirectoryPath = @"C:\Program Files\TERRA Cloud Backup\Agent\";
        /// <summary>
        /// Command-line tool used by RestartEvoltBackup and MountEvoltBackup; both do nothing when
        /// it is missing.
        /// </summary>
        private static string vvExePath = @"C:\Program Files\TERRA Cloud Backup\Agent\vv.exe";
        /// <summary>
        /// Tool that converts a log file to text on standard output, which both log readers capture
        /// line by line.
        /// </summary>
        private static string logTranslatorPath = @"C:\Program Files\TERRA Cloud Backup\Agent\XLogTranslator.exe";
        /// <summary>
        /// Last install state sent to the server, compared on each poll so the settings are re-sent
        /// only on a change.
        /// </summary>
        private static bool _hasBackup = false;
        /// <summary>
        /// While false, the next poll reports the install state whatever _hasBackup holds; it is
        /// set true only when the agent directory exists.
        /// </summary>
        public static bool _initBackup = false;
        /// <summary>
        /// Server reply from the last InsertDeviceBackupSettings call; its IncidentOnError flag
        /// decides whether failed jobs raise incidents.
        /// </summary>
        private static DeviceBackupSettingsDto _backupSettings;

        /// <summary>
        /// Expects commands like "restartjob#Daily": Split('#')[1] takes the text between the first
        /// and second '#', so "mountjob#Daily" mounts "Daily". Without a '#' the index throws, is
        /// caught and gives false. Restart is tested first, so text containing both keywords only
        /// restarts. True means only that the call returned, since both callees catch their own
        /// errors.
        /// </summary>
        public static bool SwitchOnContentType(string content)
        {
            if (content != null)
            {
                if (content.Contains("restartjob"))
                {
                    try
                    {
                        RestartEvoltBackup(content.Split('#')[1]);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }

                if (content.Contains("mountjob"))
                {
                    try
                    {
                        MountEvoltBackup(content.Split('#')[1]);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
            }

            // Null content or content with neither keyword ends here.
            return false;
        }

        /// <summary>
        /// Starts "vv.exe backup &lt;jobName&gt;" and returns without waiting. ArgumentList quotes
        /// each element separately, so a job name with spaces stays one argument.
        /// </summary>
        public static void RestartEvoltBackup(string jobName)
        {
            if (File.Exists(vvExePath))
            {
                try
                {
                    using (Process process = new Process())
                    {
                        // Configure the process
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = vvExePath,        // The executable file
                            ArgumentList = { "backup", jobName },  // Command-line arguments
                            UseShellExecute = false,      // Redirect output
                            RedirectStandardOutput = true,
                            CreateNoWindow = true         // Hide the terminal window
                        };

                        // Leaving the using block releases the Process handle but does not end the
                        // started child process.
                        process.Start();
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("RestartEVaultBackup " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it. The outer try logs any exception, and records
        /// sent for earlier jobs stay sent.
        /// </summary>
        public static async void ManageEvoltBackupData()
        {
            try
            {
            // ###################################################################################
            //
            // Check if BackupAgent exists

            if (!Directory.Exists(backupAgentDirectoryPath))
            {
                // ###################################################################################
                //
                // backup agent has been deleted

                if (_hasBackup || !_initBackup)
                {
                    // Runs when the agent disappeared after being reported, or before any report.
                    // _initBackup is not set on this path, so while the directory is missing,
                    // every poll sends HasBackup false again.
                    _hasBackup = false;

                    var deviceBackupSettings = new DeviceBackupSettingsDto
                    {
                        DeviceId = GlobalData.DeviceId,
                        HasBackup = _hasBackup
                    };

                    _backupSettings = await GlobalData.Connection.InsertDeviceBackupSettings(deviceBackupSettings);
                }

                // exit method
                return;
            }


            // Agent present: report it if it was absent before or nothing has been reported yet.
            if (!_hasBackup || !_initBackup)
            {
                // ###################################################################################
                //
                // backup agent is installed

                _hasBackup = true;

                var deviceBackupSettings = new DeviceBackupSettingsDto
                {
                    DeviceId = GlobalData.DeviceId,
                    HasBackup = _hasBackup
                };

                // _backupSettings is replaced only here and above, so later polls keep using the
                // last reply.
                _backupSettings = await GlobalData.Connection.InsertDeviceBackupSettings(deviceBackupSettings);
            }

            // ###################################################################################
            //
            // set init status true, to prevent repeatedly api calls
            //
            _initBackup = true;


            // ###################################################################################
            //
            // Read Status of all Jobs from BackupStatus.xml

            var dirInfo = new DirectoryInfo(backupAgentDirectoryPath);

            if (dirInfo != null)
            {
                // Each subdirectory is treated as one job, and its folder name becomes JobName.
                var dirInfos = dirInfo.GetDirectories();

                foreach (var job in dirInfos)
                {
                    // Exact, case-sensitive name match; folders without this file are skipped.
                    var statusInfo = job.GetFiles().FirstOrDefault(s => s.Name == "BackupStatus.xml");

                    if (statusInfo != null)
                    {
                        JobStatus js = null;

                        // Any read or parse error leaves js null, and the job is skipped without
                        // logging.
                        try
                        {
                            // The serializer follows JobStatus's attributes: a root element with
                            // no namespace and child elements in the urn namespace.
                            XmlSerializer serializer = new XmlSerializer(typeof(JobStatus));

                            var reader = new StreamReader(statusInfo.FullName);

                            // Call the Deserialize method to restore the object's state.
                            js = (JobStatus)serializer.Deserialize(reader);

                            reader.Close();
                            reader.Dispose();

                        }
                        catch (Exception ex)
                        {

                        }

                        // ###################################################################################
                        //
                        // Insert Backup Status into DB

                        if (js != null)
                        {
                            // Mapping: COMPLETED→1, CANCELED→2, FAILED→3, NO_FILES→4. Any other
                            // result, including null, keeps state 0 and an empty backupState.
                            int state = 0;
                            string backupState = string.Empty;

                            switch (js.result)
                            {
                                case "COMPLETED":
                                    backupState = "COMPLETED";
                                    state = 1;
                                    break;
                                case "CANCELED":
                                    backupState = "CANCELED";
                                    state = 2;
                                    break;
                                case "FAILED":
                                    backupState = "FAILED";
                                    state = 3;
                                    break;
                                case "NO_FILES":
                                    backupState = "NO_FILES";
                                    state = 4;
                                    break;
                                default:
                                    break;
                            }

                                // JobLog path is the job folder plus logFile, e.g. folder
                                // "...\Agent\Daily" with logFile "run.xlog" gives
                                // "...\Agent\Daily\run.xlog". The agent log is translated again
                                // for every job.
                                EvoltBackupData backupData = new EvoltBackupData
                            {
                                DeviceId = GlobalData.DeviceId,
                                JobName = job.Name,
                                JobResult = js.result,
                                JobTimeStamp = js.dateTime,
                                JobType = js.type,
                                JobErrors = js.errors,
                                JobWarnings = js.warnings,
                                BackupSize = js.originalSize,
                                JobLog = GetEvoltBackupLog(job.FullName + "\\" + js.logFile),
                                BackupAgentLog = GetEvoltBackupAgentLog(),
                                BackupState = state
                            };

                            // ###################################################################################
                            //
                            // Send Deviceincident if Backup has errors

                            if (state != 1 && _backupSettings.IncidentOnError)
                            {
                                // Every state except 1 qualifies, including NO_FILES and unknown
                                // results (0). A failed job gives "Jobname: Daily\nStatus:
                                // FAILED"; an unknown result leaves Status empty.
                                var incidentDescription = $"Jobname: {backupData.JobName}\nStatus: {backupState}";

                                var warnType = backupData.JobName ?? "";

                                // Null customer or group ids are sent as Guid.Empty.
                                await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                {
                                    Name = "EVault Backup Status!",
                                    Description = incidentDescription,
                                    WarningType = warnType,
                                    HardwareId = GlobalData.DeviceId,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                },
                                Data.TicketCustomNotificationType.None);                               
                            }

                            // StartNew with an async lambda returns a Task<Task>, and awaiting it
                            // resumes once the lambda reaches its first await. The insert then
                            // finishes on its own, outside this method's try.
                            await Task.Factory.StartNew(async () => await GlobalData.Connection.InsertEvoltBackupData(backupData));
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("ManageEvoltBackupData " + ex.ToString());
            }
        }

        public static void MountEvoltBackup(string jobName)
        {
            var dirInfo = new DirectoryInfo(backupAgentDirectoryPath);

            if (File.Exists(vvExePath))
            {
                try
                {
                    // Sorting before FirstOrDefault makes the first match the newest one. No match
                    // means no process and no log entry.
                    var fileInfo = dirInfo.GetFiles().OrderByDescending(t => t.LastWriteTime).FirstOrDefault(n => n.Name.StartsWith(jobName) && n.Name.EndsWith(".vpr"));

                    if (fileInfo != null)
                    {
                        using (Process process = new Process())
                        {
                            // Configure the process
                            process.StartInfo = new ProcessStartInfo
                            {
                                FileName = vvExePath,        // The executable file
                                ArgumentList = { "MOUNT", "/operator=remote", jobName, $"/param={fileInfo.Name}" },  // Command-line arguments
                                UseShellExecute = false,      // Redirect output
                                RedirectStandardOutput = true,
                                CreateNoWindow = true         // Hide the terminal window
                            };

                            process.Start();
                            // Blocks the calling thread until the mount command exits.
                            process.WaitForExit();
                            process.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("RestartEVaultBackup " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Translates one job log and returns a header, a blank line, then the output lines in
        /// reverse order: output A, B, C gives "header\n\nC\nB\nA\n". Gives an empty string if the
        /// translator is missing.
        /// </summary>
        public static string GetEvoltBackupLog(string logFilePath)
        {
            string backupLog = string.Empty;

            if (File.Exists(logTranslatorPath))
            {
                using (Process process = new Process())
                {
                    // Configure the process
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = logTranslatorPath,        // The executable file
                        Arguments = "\"" + logFilePath + "\"",  // Command-line arguments (if needed)
                        UseShellExecute = false,       // Redirect output
                        RedirectStandardOutput = true,
                        CreateNoWindow = true       // Hide the terminal window
                    };

                    try
                    {
                        // The header is added only after Start succeeds. If reading fails later,
                        // the result is the header alone, because lines are appended only after
                        // the loop.
                        process.Start();

                        backupLog += $"EvoltBackupLog from LogFile: {logFilePath}\n\n";

                        List<string> lines = new List<string>();

                        // Standard output is read to the end before WaitForExit, so the child
                        // cannot stall on a full output pipe.
                        while (!process.StandardOutput.EndOfStream)
                        {
                            lines.Add(process.StandardOutput.ReadLine());
                        }

                        process.WaitForExit();

                        if (lines.Count() > 0)
                        {
                            // Iterating from the last index down reverses the captured order.
                            for (int i = lines.Count - 1; i >= 0; i--)
                            {
                                backupLog += lines[i] + "\n";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("GetBackupLog: " + ex.ToString());
                    }

                    process.Close();

                    // Returning inside the using block still disposes the Process on the way out.
                    return backupLog;
                }
            }


            return backupLog;
        }

        /// <summary>
        /// Translates the newest file in the agent root whose lowercased extension contains ".xlog"
        /// (so ".XLOG" matches too). It returns the lines reversed, without a header, and an empty
        /// string on missing files or any error.
        /// </summary>
        public static string GetEvoltBackupAgentLog()
        {
            string backupAgentLog = string.Empty;

            if (File.Exists(logTranslatorPath))
            {
                var dirInfo = new DirectoryInfo(backupAgentDirectoryPath);

                // Ordering by LastWriteTime descending makes FirstOrDefault return the newest
                // match, or null when none exists.
                var fileInfo = dirInfo.GetFiles().Where(n => n.Extension.ToLower().Contains(".xlog")).OrderByDescending(t => t.LastWriteTime).FirstOrDefault();

                if (fileInfo != null)
                {
                    using (Process process = new Process())
                    {
                        // Configure the process
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = logTranslatorPath,        // The executable file
                            Arguments = "\"" + fileInfo.FullName + "\"",  // Command-line arguments (if needed)
                            UseShellExecute = false,       // Redirect output
                            RedirectStandardOutput = true,
                            CreateNoWindow = true       // Hide the terminal window
                        };

                        try
                        {
                            process.Start();

                            List<string> lines = new List<string>();

                            while (!process.StandardOutput.EndOfStream)
                            {
                                lines.Add(process.StandardOutput.ReadLine());
                            }

                            process.WaitForExit();

                            if (lines.Count() > 0)
                            {
                                for (int i = lines.Count - 1; i >= 0; i--)
                                {
                                    backupAgentLog += lines[i] + "\n";
                                }
                            }
                        }
                        catch (Exception ex) { }

                        process.Close();

                        return backupAgentLog;
                    }
                }
            }

            return backupAgentLog;
        }

        private static string CreateFileForMounting(string jobName)
        {
            var dirInfo = new DirectoryInfo(backupAgentDirectoryPath);


            if (dirInfo != null)
            {
                var dirInfos = dirInfo.GetDirectories();

                foreach (var job in dirInfos)
                {
                    // ###################################################################################
                    //
                    // find Job Directory

                    if (job.FullName.Contains(jobName))
                    {
                        foreach (var f in job.GetFiles())
                        {
                            if (f.Name.Contains(".xxx"))
                            {
                                var content = File.ReadAllText(f.FullName);
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }
    }





    /// <summary>
    /// Shape of BackupStatus.xml for XmlSerializer. Each property reads a child element in the
    /// "urn:agent-management-data-structures" namespace. Elements that are absent or in another
    /// namespace leave the defaults: null strings, zero numbers and DateTime.MinValue.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(AnonymousType = true)]
    [System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
    public class JobStatus
    {

        /// <summary>
        /// Typed as object, so any element content is accepted; the backup loop never reads it.
        /// </summary>
        private object jobIdField;

        private string typeField;

        /// <summary>
        /// Compared by exact text in ManageEvoltBackupData's switch to derive the numeric state.
        /// </summary>
        private string resultField;

        /// <summary>
        /// Parsed as an XML dateTime and sent as JobTimeStamp.
        /// </summary>
        private System.DateTime dateTimeField;

        /// <summary>
        /// Sent unchanged as BackupSize.
        /// </summary>
        private ulong originalSizeField;

        /// <summary>
        /// Byte range 0–255: a larger count makes deserialization throw, and that job is skipped.
        /// </summary>
        private byte errorsField;

        private byte warningsField;

        /// <summary>
        /// Relative name joined to the job folder path to locate the job log for translation.
        /// </summary>
        private string logFileField;


        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public object jobId
        {
            get
            {
                return this.jobIdField;
            }
            set
            {
                this.jobIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public string result
        {
            get
            {
                return this.resultField;
            }
            set
            {
                this.resultField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public System.DateTime dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public ulong originalSize
        {
            get
            {
                return this.originalSizeField;
            }
            set
            {
                this.originalSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public byte errors
        {
            get
            {
                return this.errorsField;
            }
            set
            {
                this.errorsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public byte warnings
        {
            get
            {
                return this.warningsField;
            }
            set
            {
                this.warningsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:agent-management-data-structures")]
        public string logFile
        {
            get
            {
                return this.logFileField;
            }
            set
            {
                this.logFileField = value;
            }
        }
    }
}
