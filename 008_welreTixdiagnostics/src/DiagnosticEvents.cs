/*
 * Static hub that links the check controls to the main window: each Call method raises a static
 * event, passing any payload (a log string or a token-check result) as the sender with empty
 * EventArgs, and subscribers cast sender back. The window subscribes only once it has loaded, so
 * events raised before then reach no handler. CurrentReport and CurrentCheckTokenResult carry the
 * accumulated report text and the last token result between checks. SendReportMail packs that
 * report plus two local log files into a report DTO and picks the upload route from the token
 * result.
 */
using welreTix.diagnostics.WebAPIs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;


namespace welreTix.diagnostics
{
    public static class DiagnosticEvents
    {
        public static Guid DeviceId { get; set; }

        /// <summary>
        /// Full text of the on-screen report, rewritten by MainWindow after every appended entry;
        /// SendReportMail receives it as the report body.
        /// </summary>
        public static string CurrentReport { get; set; }

        public static event EventHandler WriteLogText;
        /// <summary>
        /// Last token result, stored by MainWindow when the services check finishes and used to
        /// pick the upload route.
        /// </summary>
        public static Data.CheckTokenResult CurrentCheckTokenResult { get; set; }

        public static void CallWriteLogText(string logText)
        {
            // The log text travels as the sender argument, so handlers must read sender, not e.
            WriteLogText?.Invoke(logText, new EventArgs());
        }


        public static event EventHandler ResetReport;

        public static void CallResetReport()
        {
            // No payload, so sender is null.
            ResetReport?.Invoke(null, new EventArgs());
        }





        public static event EventHandler FinishedAssignmentCheck;
        public static void CallFinishedAssignmentCheck(string logText)
        {
            FinishedAssignmentCheck?.Invoke(logText, new EventArgs());
        }

        public static event EventHandler FinishedServicesCheck;
        public static void CallFinishedServicesCheck(Data.CheckTokenResult checkTokenResult)
        {
            // The result object is the sender; MainWindow ignores the event when sender is not a
            // CheckTokenResult.
            FinishedServicesCheck?.Invoke(checkTokenResult, new EventArgs());
        }

        public static event EventHandler FinishedEventlogCheck;
        public static void CallFinishedEventlogCheck(string logText)
        {
            FinishedEventlogCheck?.Invoke(logText, new EventArgs());
        }

        public static event EventHandler FinishedApplogCheck;
        public static void CallFinishedApplogCheck(string logText)
        {
            FinishedApplogCheck?.Invoke(logText, new EventArgs());
        }

        /// <summary>
        /// Returns true whenever it finishes, whatever the upload outcome; silent false makes the
        /// clients show the HTTP status in a message box.
        /// </summary>
        public static bool SendReportMail(string responseMail, string userText, string reportText, Data.CheckTokenResult checkTokenResult = null, bool silent = true)
        {
            var systemUser = (Environment.UserDomainName != null ? Environment.UserDomainName + @"\" : string.Empty) + Environment.UserName;
            var pcName = Environment.MachineName;

            // Both logs sit under Program Files\WELRETIX; a missing file is left out of the
            // attachments.
            string agentUpdateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WELRETIX", "worker", "agent_log.txt");
            string updaterUpdateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WELRETIX", "updater", "updater_log.txt");



            // A missing token result or any recorded token error sends through
            // DiagnosticsRestClient, which signs with a content hash; only an error-free result
            // goes to HardwareRestClient with its bearer token. For a result built by
            // HardwareRestClient.GetAuthToken, empty errors mean both serials were found and a 200
            // reply was parsed without an exception.
            if (checkTokenResult == null || !string.IsNullOrWhiteSpace(checkTokenResult.HardwareTokenErrors))
            {
                var mailData = new Data.SendDiagnosticsReportDto
                {
                    MailSubject = "Diagnostics Report | User: " + systemUser + " Device: " + pcName,
                    MailContent = "EMail: " + responseMail + "\n\nInformation:\n\n " + userText + "\n\n\nReport:\n\n" + reportText,
                    Attachments = new List<Data.DiagnosticsReportAttachmentDto>()
                };

                if (File.Exists(agentUpdateFile))
                {
                    Data.DiagnosticsReportAttachmentDto attachment = new Data.DiagnosticsReportAttachmentDto();
                    attachment.FileName = pcName + " agent_log.txt";
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing; the whole file is read in one ReadBytes call sized from
                    // FileInfo.Length.
                    using (FileStream inFile = new FileStream(agentUpdateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader reader = new BinaryReader(inFile))
                        {
                            long fileLength = new FileInfo(agentUpdateFile).Length;
                            attachment.Bytes = reader.ReadBytes((int)fileLength);
                        }
                    }
                    mailData.Attachments.Add(attachment);
                }
                if (File.Exists(updaterUpdateFile))
                {
                    Data.DiagnosticsReportAttachmentDto attachment = new Data.DiagnosticsReportAttachmentDto();
                    // The machine-name prefix gives names such as "PC01 updater_log.txt".
                    attachment.FileName = pcName + " updater_log.txt";
                    using (FileStream inFile = new FileStream(updaterUpdateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader reader = new BinaryReader(inFile))
                        {
                            long fileLength = new FileInfo(updaterUpdateFile).Length;
                            attachment.Bytes = reader.ReadBytes((int)fileLength);
                        }
                    }
                    mailData.Attachments.Add(attachment);
                }

                if (!DiagnosticsRestClient.Instance.SendDeviceDiagnosticsReport(mailData, silent))
                {
                }
            }
            else
            {
                // Same mail body and attachments as the other branch; only the sending client
                // differs.
                var mailData = new Data.SendDiagnosticsReportDto
                {
                    MailSubject = "Diagnostics Report | User: " + systemUser + " Device: " + pcName,
                    MailContent = "EMail: " + responseMail + "\n\nInformation:\n\n " + userText + "\n\n\nReport:\n\n" + reportText,
                    Attachments = new List<Data.DiagnosticsReportAttachmentDto>()
                };

                if (File.Exists(agentUpdateFile))
                {
                    Data.DiagnosticsReportAttachmentDto attachment = new Data.DiagnosticsReportAttachmentDto();
                    attachment.FileName = pcName + " agent_log.txt";
                    using (FileStream inFile = new FileStream(agentUpdateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader reader = new BinaryReader(inFile))
                        {
                            long fileLength = new FileInfo(agentUpdateFile).Length;
                            attachment.Bytes = reader.ReadBytes((int)fileLength);
                        }
                    }
                    mailData.Attachments.Add(attachment);
                }
                if (File.Exists(updaterUpdateFile))
                {
                    Data.DiagnosticsReportAttachmentDto attachment = new Data.DiagnosticsReportAttachmentDto();
                    attachment.FileName = pcName + " updater_log.txt";
                    using (FileStream inFile = new FileStream(updaterUpdateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader reader = new BinaryReader(inFile))
                        {
                            long fileLength = new FileInfo(updaterUpdateFile).Length;
                            attachment.Bytes = reader.ReadBytes((int)fileLength);
                        }
                    }
                    mailData.Attachments.Add(attachment);
                }

                // HardwareTokenResponse supplies the bearer token for the authenticated endpoint.
                HardwareRestClient.Instance.SendDeviceDiagnosticsReport(checkTokenResult.HardwareTokenResponse, mailData, silent);
            }
            return true;
        }
    }
}
