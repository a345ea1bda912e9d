/*
 * Runs DuCmd.exe from a fixed install path to install an update package by ID or to list the
 * available updates. DeskUpdateInstallPackage turns the tool's exit code into a bool.
 * HandleDeskUpdateStatus parses the "/WEB /LIST" output into DeskUpdateData entries and posts them
 * as JSON in a DeskUpdateStatusDto through GlobalData.hardwareRestClient. If the tool is absent,
 * the status is posted as unavailable.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using welreTix.netcore.Data;
using welreTix.netcore;

namespace welreTix.netcore.Controller
{
    public class DeskUpdateController
    {

        private readonly ILogger<object> _logger;

        public DeskUpdateController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns false only on a nonzero exit code; a missing tool also returns true.
        /// </summary>
        public async Task<bool> DeskUpdateInstallPackage(string updateID)
        {
            string filePath = "C:\\Program Files (x86)\\Fujitsu\\DeskUpdate\\DuCmd.exe";
            if (File.Exists(filePath))
            {

                Process p = new Process();
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = filePath,
                    Arguments = "/INSTALL /WEB /PACK:" + updateID,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };

                using (Process process = p)
                {
                    process.Start();
                    // The redirected output is drained before WaitForExit, so a full pipe cannot
                    // block the child while this side waits.
                    await process.StandardOutput.ReadToEndAsync();
                    process.WaitForExit();
                    await Task.Delay(1000);
                    if (process.ExitCode != 0)
                    {
                        process.Close();
                        return false;
                    }
                    process.Close();
                }
            }
            return true;
        }

        //Fujitsu DeskUpdate
        public async void HandleDeskUpdateStatus()
        {
            // Declared async void, so callers cannot await completion or catch its exceptions.
            DeskUpdateStatusDto deskUpdateStatus = new DeskUpdateStatusDto();
            List<DeskUpdateData> updateStateArray = new List<DeskUpdateData>();
            string filePath = "C:\\Program Files (x86)\\Fujitsu\\DeskUpdate\\DuCmd.exe";
            if (File.Exists(filePath))
            {
                deskUpdateStatus.DeskUpdateAvailable = true;

                Process p = new Process();
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = filePath,
                    Arguments = "/WEB /LIST",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };

                using (Process process = p)
                {
                    process.Start();

                    string processOutput = string.Empty;
                    while (!process.StandardOutput.EndOfStream)
                    {
                        string line = process.StandardOutput.ReadLine();
                        // ID is the second word before " - ", version is the fourth word after the
                        // first comma, and name is the text after " - " with the version removed.
                        // For "[ID] P1 - Driver X 2.0, a b c 2.0" this gives ID "P1", version
                        // "2.0" and name "Driver X " with a trailing space.
                        if (line.Contains("[ID]"))
                        {
                            DeskUpdateData du = new DeskUpdateData();
                            try
                            {
                                var line1 = line.Split(",");
                                var updateVer = line1[1].TrimStart().Split(" ")[3];
                                du.UpdateVersion = updateVer;
                                var line2 = line1[0].Split(" - ");
                                var updateID = line2[0].TrimStart().Split(" ")[1];
                                du.UpdateID = updateID;
                                var updateName = line2[1].Replace(updateVer, "");
                                du.UpdateName = updateName;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("Parse DeskUpdater Output! " + ex.ToString());
                            }
                            // Added even when parsing threw, keeping whichever fields were set
                            // before the failure.
                            updateStateArray.Add(du);
                        }
                        processOutput += line;
                    }

                    process.WaitForExit();

                    process.Close();
                    // An empty list is sent as a null UpdateJson rather than "[]".
                    if (updateStateArray.Count == 0)
                    {
                        deskUpdateStatus.UpdateJson = null;
                    }
                    else
                    {
                        deskUpdateStatus.UpdateJson = JsonConvert.SerializeObject(updateStateArray);
                    }
                    await GlobalData.hardwareRestClient.InsertDeskUpdateStatus(deskUpdateStatus);

                }
            }
            else
            {
                deskUpdateStatus.DeskUpdateAvailable = false;
                deskUpdateStatus.UpdateJson = null;
                await GlobalData.hardwareRestClient.InsertDeskUpdateStatus(deskUpdateStatus);
            }

        }
    }
}
