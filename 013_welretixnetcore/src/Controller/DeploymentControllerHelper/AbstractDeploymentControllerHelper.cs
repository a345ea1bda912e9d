using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.ClientDto;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Properties;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    public abstract class AbstractDeploymentControllerHelper
    {
        public readonly ILogger<object> _logger;
        public AbstractDeploymentControllerHelper(ILogger<object> logger)
        {
            _logger = logger;
        }


        //------------------------------------------------------------------------
        //-- Interfaces
        //------------------------------------------------------------------------

        #region Interfaces

        public abstract bool DeviceReboot();
        public abstract bool DeviceShutDown();
        public abstract Task<bool> DeinstallCustomFile(string filepath, string filename, string parameter);
        public abstract bool WriteAssignemtCodeToRegistry(string assignmentCode);
        public abstract bool CheckAppPackageInstalled(string packageName);
        public abstract void SetProductivInRegistry(bool prod);
        public abstract Task ActivateAssigmentModel();
        public abstract bool WriteIdsToLocalMachine(Reseller resellerFirst);
        public abstract Task<welreTix.netcore.Data.DeploymentProcessResult> RunPowershellScript(byte[] scriptFile, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall, bool hasReporting, Guid? ticketId, List<DeploymentDataSettingParameterDto> additionalparameters = null);

        public abstract Task<welreTix.netcore.Data.DeploymentProcessResult> RunPowershellEncryptedScript(string scriptContent, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall, bool hasReporting, Guid? ticketId, int timeout = 60);

        #endregion

        //------------------------------------------------------------------------
        //-- Deployment Process Data
        //------------------------------------------------------------------------
        #region DeploymentProcessData

        private DeploymentProcessData currentDeployment { get; set; }
        public void SetCurrentDeployment(DeploymentMappingDto mapping)
        {
            if (mapping == null) { currentDeployment = null; return; }
            if (mapping.DeploymentData != null && mapping.DeploymentData.RelevantDeploymentDataSetting != null && !string.IsNullOrEmpty(mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettings))
            {
                mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettings = Utils.DecryptKey(Convert.FromBase64String(mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettings), "AgentDeviceKey");
            }
            if (mapping.DeploymentData != null && mapping.DeploymentData.RelevantDeploymentDataSetting != null && !string.IsNullOrEmpty(mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettingsUninstall))
            {
                mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettingsUninstall = Utils.DecryptKey(Convert.FromBase64String(mapping.DeploymentData.RelevantDeploymentDataSetting.ParamenterSettingsUninstall), "AgentDeviceKey");
            }

            currentDeployment = new DeploymentProcessData { DeploymentMapping = mapping };

            GlobalData.DeploymentControllerWaitForRestart = mapping.RequiresRestart;
        }

        public bool IsCurrentDeploymentNULL()
        {
            return currentDeployment == null;
        }

        public bool IsCurrentDeploymentNotNULL()
        {
            return currentDeployment != null;
        }

        public DeploymentMappingType GetCurrentMappingTyp()
        {
            return currentDeployment.DeploymentMapping.Type;
        }

        public int GetCurrentRetry()
        {
            return currentDeployment.DeploymentMapping.ReTrys;
        }

        public bool GetCurrentCreateNoTicket()
        {
            return currentDeployment.DeploymentMapping.CreateNoTicket;
        }

        public bool GetCurrentNeedsUserSession()
        {
            return currentDeployment.DeploymentMapping.DeploymentData.NeedsUserSession;
        }

        public string GetCurrentConfig()
        {
            return currentDeployment.DeploymentMapping.DeploymentConfig;
        }

        public Guid GetCurrentDeploymentTicketId()
        {
            return currentDeployment.DeploymentMapping.DeploymentTicketId ?? Guid.Empty;
        }

        public bool? GetIsDeployed()
        {
            return currentDeployment?.DeploymentMapping?.IsDeployed;
        }

        public DateTime? GetDeploymentTimeStamp()
        {
            return currentDeployment.DeploymentMapping.DeploymentTimeStamp;
        }

        public bool SetIsDeployed(bool? value)
        {
            currentDeployment.DeploymentMapping.IsDeployed = value;
            return value == true;
        }

        public void SetRolloutIsDeployed(bool value)
        {
            currentDeployment.DeploymentMapping.RollbackIsDeployed = value;
        }

        public DeploymentMappingDto GetDeploymentMapping()
        {
            return currentDeployment?.DeploymentMapping;
        }

        public bool GetIsDeinstall()
        {
            return currentDeployment?.DeploymentMapping?.IsDeinstall ?? false;
        }

        public DeploymentDataSettingDto GetRelevantParameterSettings()
        {
            if (currentDeployment.DeploymentMapping != null && currentDeployment.DeploymentMapping.DeploymentData != null && currentDeployment.DeploymentMapping.DeploymentData.RelevantDeploymentDataSetting != null)
            {
                return currentDeployment.DeploymentMapping.DeploymentData.RelevantDeploymentDataSetting;
            }
            else
            {
                return null;
            }
        }

        public DeploymentDataDto GetDeploymentData()
        {
            return currentDeployment.DeploymentMapping.DeploymentData;
        }

        public string GetDeploymentDataName()
        {
            return currentDeployment.DeploymentMapping.DeploymentData.DataName;
        }

        public string GetAcceptedErrorCodes()
        {
            return currentDeployment?.DeploymentMapping?.DeploymentData?.AcceptedErrorCodes;
        }

        public void SetCurrentRetry(int value)
        {
            currentDeployment.DeploymentMapping.ReTrys = value;
        }

        public void SetCurrentRetryIncrement()
        {
            currentDeployment.DeploymentMapping.ReTrys = currentDeployment.DeploymentMapping.ReTrys + 1;
        }
        #endregion

        //------------------------------------------------------------------------
        //-- Package process of the current deployment (MsiScript, ShellScript, RdpInstall...)
        //------------------------------------------------------------------------
        #region PackageProcess

        /// <summary>
        /// Folder the package files of the current deployment lie in.
        /// </summary>
        public string CurrentActivePackagePath { get; set; }

        /// <summary>
        /// Mappings the backend reports as running for the devices of GetMachineIDList.
        /// </summary>
        public List<DeploymentMappingDto> RunningDeploymentMappingList { get; set; } = new List<DeploymentMappingDto>();

        private string _currentValuesContent = string.Empty;
        private KeyValuePair<string, string>[] _currentValues = new KeyValuePair<string, string>[0];
        private Process _packageProcess;

        public DeploymentMappingDto GetCurrentDeployment()
        {
            return currentDeployment?.DeploymentMapping;
        }

        /// <summary>
        /// Takes the mapping as the current deployment while none runs; a later one waits for the next check.
        /// </summary>
        public void CreateCurrentDeployment(DeploymentMappingDto mapping, DeploymentDataDto deploymentData)
        {
            if (mapping == null || currentDeployment != null)
                return;

            if (deploymentData != null)
                mapping.DeploymentData = deploymentData;

            SetCurrentDeployment(mapping);
        }

        /// <summary>
        /// The devices this agent fetches deployments for.
        /// </summary>
        public List<Guid> GetMachineIDList()
        {
            return new List<Guid> { GlobalData.DeviceId };
        }

        /// <summary>
        /// Kind of package process the current mapping asks for: the part of its config before '@'
        /// ("RdpInstall@…", "MsiScript@…"), else its first status; empty when none. The config
        /// comes first because the status turns to Running once the deployment starts.
        /// </summary>
        public string GetProcessName()
        {
            var mapping = currentDeployment?.DeploymentMapping;
            if (mapping == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(mapping.DeploymentConfig) && mapping.DeploymentConfig.Contains('@'))
            {
                var processName = mapping.DeploymentConfig.Split('@')[0];
                if (processName == "SfpInstall" || processName == "stpInstall" || processName == "MsiScript" || processName == "ShellScript" || processName == "RdpInstall")
                    return processName;
            }

            switch (mapping.Status)
            {
                case DeploymentMappingDto.DeploymentMappingStatusEnum.ExecuteMsiScript:
                    return "MsiScript";
                case DeploymentMappingDto.DeploymentMappingStatusEnum.ExecuteShellScript:
                case DeploymentMappingDto.DeploymentMappingStatusEnum.InstallCustomScript:
                    return "ShellScript";
                case DeploymentMappingDto.DeploymentMappingStatusEnum.RdpInstall:
                case DeploymentMappingDto.DeploymentMappingStatusEnum.RdpAppInstall:
                    return "RdpInstall";
            }

            return string.Empty;
        }

        public void SetCurrentConfig(string config)
        {
            currentDeployment.DeploymentMapping.DeploymentConfig = config;
        }

        public void SetCurrentValuesContent(string content)
        {
            _currentValuesContent = content ?? string.Empty;
        }

        public void SetCurrentValues(KeyValuePair<string, string>[] values)
        {
            _currentValues = values ?? new KeyValuePair<string, string>[0];
        }

        /// <summary>
        /// True while the package process started for the current deployment still runs.
        /// </summary>
        public bool CheckOpenDeployment()
        {
            return _packageProcess != null && !HasExited(_packageProcess);
        }

        public WindowsDeploymentControllerHelper.ProcessStatus CheckProcessStatus()
        {
            if (_packageProcess == null)
                return WindowsDeploymentControllerHelper.ProcessStatus.Down;

            if (!HasExited(_packageProcess))
                return WindowsDeploymentControllerHelper.ProcessStatus.Working;

            return _packageProcess.ExitCode == 0 ? WindowsDeploymentControllerHelper.ProcessStatus.Done : WindowsDeploymentControllerHelper.ProcessStatus.Error;
        }

        private static bool HasExited(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }

        /// <summary>
        /// Name of the package file: the mapping's "FileName" value, else its config.
        /// </summary>
        private string GetPackageFileName()
        {
            var mapping = currentDeployment?.DeploymentMapping;
            var fileName = mapping?.MappingData?.Content?.FirstOrDefault(x => x.Name == "FileName")?.Value
                ?? mapping?.Content?.FirstOrDefault(x => x.Name == "FileName")?.Value;

            return string.IsNullOrEmpty(fileName) ? mapping?.DeploymentConfig : fileName;
        }

        /// <summary>
        /// Starts the package of the current deployment from CurrentActivePackagePath: an .msi through
        /// msiexec, a .ps1 through PowerShell, a .sh through the shell, anything else as it is; the
        /// current values go on as "Key=Value" arguments after the values content.
        /// </summary>
        public bool ExecuteStartCommand()
        {
            try
            {
                var fileName = GetPackageFileName();
                if (string.IsNullOrEmpty(fileName))
                {
                    _logger.LogError("ExecuteStartCommand: no package file");
                    return false;
                }

                var folder = string.IsNullOrEmpty(CurrentActivePackagePath) ? GlobalData.PATH_AGENT_DEPLOYMENTS : CurrentActivePackagePath.Replace('\\', Path.DirectorySeparatorChar);
                var filePath = Path.Combine(folder, fileName);

                var arguments = new List<string>();
                if (!string.IsNullOrWhiteSpace(_currentValuesContent))
                    arguments.Add(_currentValuesContent);
                arguments.AddRange(_currentValues.Select(x => x.Key + "=" + x.Value));

                var startInfo = PackageStartInfo(filePath, string.Join(" ", arguments));

                _logger.LogInformation("ExecuteStartCommand " + startInfo.FileName + " " + startInfo.Arguments);

                _packageProcess = Process.Start(startInfo);
                return _packageProcess != null;
            }
            catch (Exception ex)
            {
                _logger.LogError("ExecuteStartCommand " + ex);
                _packageProcess = null;
                return false;
            }
        }

        /// <summary>
        /// How a package file starts: an .msi through msiexec, a .ps1 through PowerShell, a .sh
        /// through the shell, anything else as it is, with the arguments after it.
        /// </summary>
        private static ProcessStartInfo PackageStartInfo(string filePath, string arguments)
        {
            var startInfo = new ProcessStartInfo { UseShellExecute = false, CreateNoWindow = true };
            var extension = Path.GetExtension(filePath).ToLower();
            if (extension == ".msi")
            {
                startInfo.FileName = "msiexec";
                startInfo.Arguments = "/quiet /i \"" + filePath + "\" " + arguments;
            }
            else if (extension == ".ps1")
            {
                startInfo.FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "powershell" : "pwsh";
                startInfo.Arguments = "-NoProfile -ExecutionPolicy Bypass -File \"" + filePath + "\" " + arguments;
            }
            else if (extension == ".sh")
            {
                startInfo.FileName = "/bin/sh";
                startInfo.Arguments = "\"" + filePath + "\" " + arguments;
            }
            else
            {
                startInfo.FileName = filePath;
                startInfo.Arguments = arguments;
            }

            return startInfo;
        }

        /// <summary>
        /// Fetches the package file of the current deployment again (from the mapping's Additional
        /// location) into the deployments folder; true when it is there.
        /// </summary>
        public async Task<bool> GetErrorMsiPackage()
        {
            var mapping = currentDeployment?.DeploymentMapping;
            var fileName = GetPackageFileName();
            var source = mapping?.MappingData?.Additional ?? mapping?.Additional;

            if (string.IsNullOrEmpty(fileName))
                return false;

            var localFile = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, fileName);
            if (string.IsNullOrEmpty(source))
                return File.Exists(localFile);

            var sourceFile = source.EndsWith("/") || source.EndsWith("\\") ? source + fileName : source + "/" + fileName;
            return await DownloadOrCopyCustomFile(sourceFile, fileName, GlobalData.PATH_AGENT_DEPLOYMENTS + Path.DirectorySeparatorChar) && File.Exists(localFile);
        }

        /// <summary>
        /// First run of a package deployment: fetch the package, mark the mapping deployed (or not)
        /// and start it.
        /// </summary>
        public async Task InitializeDeployment()
        {
            var fetched = await GetErrorMsiPackage();
            SetIsDeployed(fetched ? true : false);

            if (fetched)
            {
                CurrentActivePackagePath = GlobalData.PATH_AGENT_DEPLOYMENTS;
                if (!ExecuteStartCommand())
                    SetIsDeployed(false);
            }

            await GlobalData.Connection.UpdateDeploymentMapping(GetDeploymentMapping());
        }

        /// <summary>
        /// The gateway side of this agent, asked whether a running deployment must wait for it.
        /// </summary>
        public DeploymentGatewayAgent GetAgent()
        {
            return new DeploymentGatewayAgent();
        }
        #endregion

        //------------------------------------------------------------------------
        //-- Deployment
        //------------------------------------------------------------------------
        #region Deployment

        public Task<bool> JustDownloadFile(string filepath, string localfilepath)
        {
            try
            {
                Uri downloadpath = new Uri(filepath);

                WebClient webClient = new WebClient();

                webClient.DownloadFileAsync(downloadpath, localfilepath);

                _logger.LogInformation("JustDownloadFile: STARTED " + localfilepath);

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("JustDownloadFile " + ex?.ToString());
                return Task.FromResult(false);
            }
        }

        public async Task<bool> DownloadCustomFile(string filepath, string filename, string param_String, string userName, string password)
        {
            try
            {
                Uri downloadpath = new Uri(filepath);

                if (downloadpath.Scheme == "file")
                {
                    if (filepath.Contains(filename))
                    {
                        filepath = filepath.Replace(filename, "");
                    }

                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        NetworkShareController.DisconnectFromShare(filepath, true);
                        string connectResult = NetworkShareController.ConnectToShare(filepath, userName, password);
                        _logger.LogInformation("NetworkShareController.ConnectToShare result: " + connectResult);

                        File.Copy(filepath + filename, Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), true);
                        NetworkShareController.DisconnectFromShare(filepath, false);

                        bool isMsi = false;

                        if (filename.ToLower().EndsWith(".msi") || isMsi)
                        {
                            //Check copy
                            if (!File.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename)))
                            {
                                currentDeployment.DeploymentMapping.IsDeployed = null;
                                await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                                try
                                {
                                    ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                                    {
                                        TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                        ChangedTaskState = ChangedTicketState.Error,
                                        Comment = "Copy ERROR"
                                    };
                                    await GlobalData.Connection.ChangeTicketState(stateModel);
                                }
                                catch (Exception)
                                {

                                }
                                currentDeployment = null;

                            }
                            else
                            {
                                //Install
                                _logger.LogInformation("CopyMsiPackage: SUCCESS " + filename);
                                CommandForDeployment("msiexec", "/quiet /i \"" + Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename) + "\" " + param_String);


                            }
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(param_String))
                            {
                                param_String = "/S";
                            }
                            Process deployprocess = new Process();
                            try
                            {


                                ProcessStartInfo proInfo = new ProcessStartInfo();

                                proInfo.UseShellExecute = false;
                                proInfo.Arguments = param_String;
                                proInfo.FileName = "\"" +  Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename)+ "\"";
                                proInfo.Verb = "runas";
                                proInfo.CreateNoWindow = true;

                                _logger.LogInformation("ProcessStartInfo " + proInfo.FileName + " " + param_String);

                                deployprocess.StartInfo = proInfo;
                                deployprocess.EnableRaisingEvents = true;
                                deployprocess.Exited += Process_Exited;
                                deployprocess.Start();

                                _logger.LogInformation("CopyCustomFileCompleted  " + filename);
                            }
                            catch (Exception ex)
                            {

                                _logger.LogError("CopyCustomFileCompleted " + ex?.ToString());
                                currentDeployment.DeploymentMapping.IsDeployed = null;
                                await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                                try
                                {
                                    ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                                    {
                                        TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                        ChangedTaskState = ChangedTicketState.Error,
                                        Comment = "Install ERROR: " + ex.Message
                                    };
                                    await GlobalData.Connection.ChangeTicketState(stateModel);
                                }
                                catch (Exception)
                                {

                                }
                                currentDeployment = null;
                                deployprocess.Close();
                            }
                        }
                    }
                    else
                    {
                        _logger.LogInformation("Failed to Copy!");
                        currentDeployment.DeploymentMapping.IsDeployed = null;
                        GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                        try
                        {
                            ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                ChangedTaskState = ChangedTicketState.Error,
                                Comment = "Copy ERROR: "
                            };
                            GlobalData.Connection.ChangeTicketState(stateModel);
                        }
                        catch (Exception)
                        {

                        }
                        currentDeployment = null;

                    }



                    return true;


                }

                //-----------------------------------------------------------------------------
                // FILE DOWNLOAD
                //-----------------------------------------------------------------------------
                WebClient webClient = new WebClient();


                bool isMsiFile = false;

                if (filename.ToLower().EndsWith(".msi") || isMsiFile)
                {
                    webClient.DownloadFileCompleted += DownloadFileCompleted(filename, param_String);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(param_String))
                    {
                        param_String = "/S";
                    }
                    webClient.DownloadFileCompleted += DownloadCustomFileCompleted(filename, param_String);
                }

                if (userName != string.Empty && password != string.Empty)
                {
                    webClient.Credentials = new NetworkCredential
                    {
                        UserName = userName,
                        Password = password
                    };
                }

                webClient.DownloadFileAsync(downloadpath, Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename));

                _logger.LogDebug("DownloadPackage: STARTED " + filename);


                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("DownloadMsiPackage: Exception =  " + ex?.ToString());
                return false;
            }
        }





        public async Task<bool> DownloadOrCopyCustomFile(string filepath, string filename, string destinationfilepath, string userName = null, string password = null)
        {
            try
            {
                string useurl = filepath;
                _logger.LogInformation("comdownloadpath: " + filepath);

                Uri downloadpath = new Uri(useurl);

                if (downloadpath.Scheme == "file")
                {
                    if (filepath.Contains(filename))
                    {
                        filepath = filepath.Replace(filename, "");
                    }

                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        NetworkShareController.DisconnectFromShare(filepath, true);
                        string connectResult = NetworkShareController.ConnectToShare(filepath, userName, password);
                        _logger.LogInformation("NetworkShareController.ConnectToShare result: " + connectResult);

                        File.Copy(filepath + filename, destinationfilepath + filename, true);
                        NetworkShareController.DisconnectFromShare(filepath, false);
                    }
                    else
                    {
                        File.Copy(filepath + filename, destinationfilepath + filename, true);
                    }

                    return true;
                }
                else
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        Console.WriteLine("Lade Datei herunter...");

                        using (HttpResponseMessage response = await httpClient.GetAsync(downloadpath, HttpCompletionOption.ResponseHeadersRead))
                        {
                            response.EnsureSuccessStatusCode();

                            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                            using (Stream fileStream = new FileStream(destinationfilepath + filename, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await contentStream.CopyToAsync(fileStream);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("DownloadOrCopyCustomFile: Exception =  " + ex?.ToString());
                return false;
            }
        }


        public AsyncCompletedEventHandler DownloadCustomFileCompleted(string filename, string param_string)
        {
            return async (sender, e) =>
            {
                if (e.Error == null)
                {
                    //File Download and Finish (Copy files is donn!)

                    Process deployprocess = new Process();
                    try
                    {
                        ProcessStartInfo proInfo = new ProcessStartInfo();

                        proInfo.UseShellExecute = false;
                        proInfo.Arguments = param_string;
                        proInfo.FileName = "\"" + Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename) + "\"";
                        proInfo.Verb = "runas";
                        proInfo.CreateNoWindow = true;

                        _logger.LogInformation("ProcessStartInfo " + proInfo.FileName + " " + param_string);

                        deployprocess.StartInfo = proInfo;
                        deployprocess.EnableRaisingEvents = true;
                        deployprocess.Exited += Process_Exited;
                        deployprocess.Start();

                        _logger.LogInformation("DownloadCustomFileCompleted  " + filename);
                    }
                    catch (Exception ex)
                    {

                        _logger.LogError("DownloadCustomFileCompleted " + ex?.ToString());
                        currentDeployment.DeploymentMapping.IsDeployed = null;
                        await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                        try
                        {
                            ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                ChangedTaskState = ChangedTicketState.Error,
                                Comment = "Install ERROR: " + ex.Message
                            };
                            await GlobalData.Connection.ChangeTicketState(stateModel);
                        }
                        catch (Exception)
                        {

                        }
                        currentDeployment = null;
                        deployprocess.Close();
                    }
                }
                else
                {
                    _logger.LogInformation("Failed to Download DownloadCustomFileCompleted!");
                    currentDeployment.DeploymentMapping.IsDeployed = null;
                    await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                    try
                    {
                        ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                        {
                            TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                            ChangedTaskState = ChangedTicketState.Error,
                            Comment = "Download ERROR: " + e.Error?.ToString()
                        };
                        await GlobalData.Connection.ChangeTicketState(stateModel);
                    }
                    catch (Exception)
                    {

                    }
                    currentDeployment = null;

                }
            };
        }


        public AsyncCompletedEventHandler DownloadFileCompleted(string filename, string param_string)
        {
            return async (sender, e) =>
            {
                if (e.Error != null)
                {
                    //ERROR
                    _logger.LogError("Download ERROR: " + e.Error?.ToString());
                    currentDeployment.DeploymentMapping.IsDeployed = null;
                    await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                    try
                    {
                        ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                        {
                            TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                            ChangedTaskState = ChangedTicketState.Error,
                            Comment = "Download ERROR: "+ e.Error?.ToString()
                        };
                        await GlobalData.Connection.ChangeTicketState(stateModel);
                    }
                    catch (Exception)
                    {

                    }
                    currentDeployment = null;


                }
                else
                {
                    //Install
                    _logger.LogInformation("DownloadMsiPackage: SUCCESS " + filename);
                    var startInfo = PackageStartInfo(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), param_string);
                    CommandForDeployment(startInfo.FileName, startInfo.Arguments);
                }

            };
        }

        public AsyncCompletedEventHandler JustDownloadFileCompleted()
        {
            return async (sender, e) =>
            {
                if (e.Error != null)
                {
                    //ERROR
                    _logger.LogError("Download ERROR: " + e.Error?.ToString());
                    currentDeployment.DeploymentMapping.IsDeployed = null;
                    await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                    try
                    {
                        ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                        {
                            TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                            ChangedTaskState = ChangedTicketState.Error,
                            Comment = "Download ERROR: " + e.Error?.ToString()
                        };
                        await GlobalData.Connection.ChangeTicketState(stateModel);
                    }
                    catch (Exception)
                    {

                    }
                    currentDeployment = null;
                }
            };
        }



        public bool CommandForDeployment(string command, string arguments)
        {
            _logger.LogInformation("CommandForDeployment command:" + command + " args: " + arguments);

            bool commandSuccessfull = true;
            int index = 0;
            Process p = new Process();

            try
            {
                ProcessStartInfo proInfo = new ProcessStartInfo();

                proInfo.UseShellExecute = true;
                proInfo.Arguments = arguments;
                proInfo.FileName = command;
                // Elevation exists on Windows only; elsewhere the shell refuses the verb.
                proInfo.Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty;
                proInfo.CreateNoWindow = true;

                p.StartInfo = proInfo;
                p.EnableRaisingEvents = true;
                p.Exited += Process_Exited;

                p.Start();
                _packageProcess = p;

                currentDeployment.DeploymentTicketProcess = index;

            }
            catch (Exception ex)
            {
                _logger.LogError($"CommandForDeployment {ex}");
                commandSuccessfull = false;
                p.Close();
            }

            return commandSuccessfull;
        }

        public bool DeinstallCommandForDeployment(string command, string arguments)
        {

            bool commandSuccessfull = true;
            int index = 0;
            using (var p = new Process())
            {
                try
                {
                    ProcessStartInfo proInfo = new ProcessStartInfo();

                    proInfo.UseShellExecute = true;
                    proInfo.Arguments = arguments;
                    proInfo.FileName = command;
                    proInfo.Verb = "runas";
                    proInfo.CreateNoWindow = true;

                    p.StartInfo = proInfo;
                    p.EnableRaisingEvents = true;
                    p.Exited += Process_Exited;

                    p.Start();

                    currentDeployment.DeploymentTicketProcess = index;

                }
                catch (Exception)
                {
                    commandSuccessfull = false;
                    p.Close();
                }
                return commandSuccessfull;
            }
        }

        public async Task<bool> RunInteractiveInstallerPackage(string filepath, string filename, string param_String, string userName, string password, string interactiveInstallerJson, bool inUserSession)
        {
            FullUserNameDto currentdefaultFullUser = new FullUserNameDto();

            try
            {
                Uri downloadpath = new Uri(filepath);

                if (downloadpath.Scheme == "file")
                {
                    if (filepath.Contains(filename))
                    {
                        filepath = filepath.Replace(filename, "");
                    }

                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        NetworkShareController.DisconnectFromShare(filepath, true);
                        string connectResult = NetworkShareController.ConnectToShare(filepath, userName, password);
                        _logger.LogInformation("NetworkShareController.ConnectToShare result: " + connectResult);

                        File.Copy(filepath + filename, Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), true);
                        NetworkShareController.DisconnectFromShare(filepath, false);

                        //Check copy
                        bool isMsi = false;

                        if (filename.ToLower().EndsWith(".msi") || isMsi)
                        {
                            if (string.IsNullOrWhiteSpace(param_String))
                            {
                                param_String = " /quiet";
                            }

                            if (!File.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename)))
                            {
                                return false;
                            }

                            //Start PowerShell UserChecker

                            return await LaunchInteractiveInstaller(filename, interactiveInstallerJson, currentdefaultFullUser);

                        }
                        else
                        {
                            if (!File.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename)))
                            {
                                return false;
                            }

                            //File Download and Finish (Copy files is donn!)

                            return await LaunchInteractiveInstaller(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), interactiveInstallerJson, currentdefaultFullUser);
                        }
                    }
                    else
                    {
                        _logger.LogInformation("Failed to Copy!");
                        return false;
                    }
                }

                //-----------------------------------------------------------------------------
                // FILE DOWNLOAD
                //-----------------------------------------------------------------------------


                using (HttpClient httpClient = new HttpClient())
                {
                    Console.WriteLine("Lade Datei herunter...");

                    using (HttpResponseMessage response = await httpClient.GetAsync(downloadpath, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();

                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (Stream fileStream = new FileStream(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await contentStream.CopyToAsync(fileStream);
                        }
                    }
                }

                //Wait for Copy filepath
                if (!File.Exists(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename)))
                {
                    return false;
                }

                _logger.LogInformation("DownloadFileCompletedInteractiveInstaller: SUCCESS " + Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename));

                return await LaunchInteractiveInstaller(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename), interactiveInstallerJson, currentdefaultFullUser);
            }
            catch (Exception ex)
            {
                _logger.LogError("RunInteractiveInstallerPackage: Exception =  " + ex?.ToString());
                return false;
            }
        }

        private async Task<bool> LaunchInteractiveInstaller(string filename, string interactiveInstallerJson, FullUserNameDto currentdefaultFullUser)
        {
            File.WriteAllText(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "transferInteractiveInstallerJson.txt"), interactiveInstallerJson);

            bool psExecuted = false;

            psExecuted = GlobalData.UserSessionController.StartUserSessionProccessWithUser("", currentdefaultFullUser);

            if (psExecuted)
            {
                int waitForResultCounter = 0;
                do
                {
                    await Task.Delay(5000);
                    waitForResultCounter++;
                    _logger.LogInformation("WAITCOUNTER: " + waitForResultCounter.ToString());
                } while (GlobalData.PowerShellUserSessionResult == null && waitForResultCounter <= 100);
            }

            if (psExecuted == true)
            {
                if (GlobalData.PowerShellUserSessionResult != null)
                {
                    _logger.LogInformation("PowerShellUserSessionResult: " + GlobalData.PowerShellUserSessionResult.ReturnCode.ToString() + " " + GlobalData.PowerShellUserSessionResult.ReturnText);
                    CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                    {
                        AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                        ResellerId = GlobalData.ResellerId,
                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                        Name = $"{filename} ReturnCode: {GlobalData.PowerShellUserSessionResult.ReturnCode}",
                        HardwareId = GlobalData.DeviceId,
                        Description = GlobalData.PowerShellUserSessionResult.ReturnText,
                    };

                    if (GlobalData.PowerShellUserSessionResult.ReturnCode != 0)
                    {
                        TicketData.CurrentState = CurrentTaskState.Blocked;
                    }

                    await GlobalData.Connection.SendDeviceTicket(TicketData);
                    GlobalData.PowerShellUserSessionResult = null;

                    return true;
                }
                else
                {
                    _logger.LogInformation("PowerShellUserSessionResult == NULL");

                    CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                    {
                        AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                        ResellerId = GlobalData.ResellerId,
                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                        Name = filename + " wurde ausgeführt ohne Result.",
                        HardwareId = GlobalData.DeviceId,
                        Description = "",
                        CurrentState = CurrentTaskState.Blocked
                    };

                    await GlobalData.Connection.SendDeviceTicket(TicketData);

                    return true;
                }
            }
            else
            {
                _logger.LogInformation("psExecuted == false");

                CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                {
                    AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = filename + " konnte nicht ausgeführt werden.",
                    HardwareId = GlobalData.DeviceId,
                    Description = "",
                    CurrentState = CurrentTaskState.Blocked
                };

                await GlobalData.Connection.SendDeviceTicket(TicketData);
                return false;
            }
        }

        public bool InstallNewMode(string mode)
        {
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ServiceSecurity\\";

                string BaseURL = @"https://update.example/Preview/agent_Package_x64.msi";
                string localpath = appDataPath + "welreTix.agent_Package_x64.msi";
                switch (mode)
                {
                    case "GodMode":
                        BaseURL = @"https://update.example/Preview/agent_Package_x64_GodMode.msi";
                        localpath = appDataPath + "welreTix.agent_Package_x64_GodMode.msi";

                        break;
                    case "Sleeper":
                        return false;
                }

                _logger.LogInformation("Start Download " + BaseURL);

                Uri downloadpath = new Uri(BaseURL);
                WebClient webClient = new WebClient();
                webClient.DownloadFile(downloadpath, localpath);

                System.Threading.Thread.Sleep(1000);
                webClient.Dispose();

                bool killclient = true;
                do
                {
                    Process[] processe = Process.GetProcessesByName("welreTix.client");

                    if (processe.Length > 0 && processe != null)
                    {
                        foreach (Process proc in processe)
                        {
                            try
                            {
                                proc.Kill();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("Kill Client: " + ex?.ToString());
                            }
                        }
                    }

                    System.Threading.Thread.Sleep(5000);
                    Process[] Client = Process.GetProcessesByName("welreTix.client.exe");
                    if (Client.Length == 0)
                    {
                        killclient = false;
                    }

                } while (killclient == true);

                _logger.LogDebug("MSIexec localpath: " + localpath);

                if (File.Exists(localpath))
                {
                    bool commandSuccessfull = CommandForDeployment("msiexec", "/i \"" + localpath + "\" /quiet /norestart /l*v msilogfile.txt");

                    _logger.LogDebug("MSIexec result: " + commandSuccessfull.ToString());
                }
                else
                {
                    _logger.LogDebug("MSI not found: " + localpath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("DownloadMsiPackage: ERROR " + ex?.ToString());
                return false;
            }

            return true;
        }

        public async Task CancelCurrentDeployment()
        {
            if (currentDeployment != null)
            {
                if (currentDeployment.DeploymentMapping.DeploymentTicketId != null)
                {
                    if (currentDeployment.DeploymentMapping.DeploymentTicketId.Value != Guid.Empty)
                    {
                        ChanceDeviceTicketStateModel stateModel = new ChanceDeviceTicketStateModel()
                        {
                            TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                            ChangedTaskState = ChangedTicketState.Error,
                            Comment = "Deployment canceled"
                        };
                        await GlobalData.Connection.ChangeTicketState(stateModel);
                    }
                }

                if (currentDeployment.DeploymentMapping !=null)
                {                   
                        currentDeployment.DeploymentMapping.IsDeployed = null;
                        await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);                    
                }
               
                currentDeployment = null;
            }
        }

        //------------------------------------------------------------------------
        //-- Ticket Creation
        //------------------------------------------------------------------------



        public async Task CreateDeploymentTicket()
        {
            try
            {
                string name = string.Empty;

                if (currentDeployment.DeploymentMapping != null)
                {
                    if (currentDeployment.DeploymentMapping.DeploymentData != null)
                    {
                        if (currentDeployment.DeploymentMapping.DeploymentConfig != null)
                        {
                            name = currentDeployment.DeploymentMapping.DeploymentConfig;
                        }
                        else
                        {
                            name = currentDeployment.DeploymentMapping.DeploymentData.DataName;
                        }
                    }
                    else if (currentDeployment.DeploymentMapping.DeploymentConfig != null)
                    {
                        name = currentDeployment.DeploymentMapping.DeploymentConfig;
                    }
                }

                string ticket = GetTicketText(name);

                CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                {
                    AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = ticket,
                    HardwareId = GlobalData.DeviceId,
                    Description = ticket,
                    Annotation = currentDeployment.DeploymentMapping.MappingID.ToString()
                };

                galrinorTicketDto ticketId = await GlobalData.Connection.SendDeviceTicket(TicketData);

                if (ticketId != null)
                {
                    currentDeployment.DeploymentMapping.DeploymentTicketId = ticketId.TaskId;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CreateDeploymentTicket" + ex?.ToString());

            }
        }


        public async Task CreateSecurityScanTicket(string ticketName, string scanResult)
        {
            CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
            {
                AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                ResellerId = GlobalData.ResellerId,
                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                Name = ticketName,
                HardwareId = GlobalData.DeviceId,
                Description = "Scanresult: \n\n " + scanResult + "\n\n Es sind keine weiteren Benutzeraktionen notwendig."
            };

            galrinorTicketDto ticketId = await GlobalData.Connection.SendDeviceTicket(TicketData);

            if (ticketId != null)
            {
                if (currentDeployment != null)
                {
                    currentDeployment.DeploymentMapping.DeploymentTicketId = ticketId.TaskId;
                }
            }
        }

        public string GetTicketText(string mapping)
        {
            string result = mapping;

            if (result.Contains('#'))
            {
                try
                {
                    result = result.Split('#')[0];
                }
                catch (Exception)
                {
                }
            }
            string productname = string.Empty;
            if (result.Contains('@'))
            {
                try
                {
                    productname = result.Split('@')[0] + " | ";
                }
                catch (Exception)
                {
                }
            }

            string resultvalue = welreTix.netcore.Properties.Resources.ResourceManager.GetString(result);

            if (resultvalue != null)
            {
                if (productname != string.Empty)
                {
                    resultvalue = productname + resultvalue;
                }

                return resultvalue;
            }
            else
            {
                return result;
            }
        }

        public async Task CreateTicketBash((string OutputMessage, string ErrorMessage, int returnvalue) answer, List<DeploymentDataSettingParameterDto> parameters, DeploymentScriptReturnValueType returnValueType, string scriptName)
        {
            if (!string.IsNullOrEmpty(answer.ErrorMessage))
            {
                _logger.LogError("Create ticket bash error text " + answer.ErrorMessage);
            }

            switch (returnValueType)
            {
                case DeploymentScriptReturnValueType.None:
                    {
                        await CreateNoneTicketBash(answer, parameters, scriptName);
                        break;
                    }
                case DeploymentScriptReturnValueType.BSIList:
                    {
                        await CreateBSIListTicketBash(answer);
                        break;
                    }
                case DeploymentScriptReturnValueType.BSIElement:
                    {
                        await CreateBSIElement(answer);
                        break;
                    }
            }
        }

        private async Task CreateBSIElement((string OutputMessage, string ErrorMessage, int returnvalue) answer)
        {
            if (!string.IsNullOrEmpty(answer.OutputMessage))
            {
                BSIReturnElement BSIElement = GetElement(answer.OutputMessage);
                if (BSIElement != null)
                {
                    try
                    {
                        CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                        {
                            AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            ResellerId = GlobalData.ResellerId,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            Name = $"{BSIElement.ReturnString.Module} | {BSIElement.ReturnString.Id}  ReturnCode: {BSIElement.ReturnCode}",
                            HardwareId = GlobalData.DeviceId,
                            Description = string.Join("\n", BSIElement.ReturnTrace)
                        };

                        await GlobalData.Connection.SendDeviceTicket(TicketData);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("CreateBSITicket ex :" + e.Message);
                    }
                }
            }
        }

        private async Task CreateBSIListTicketBash((string OutputMessage, string ErrorMessage, int returnvalue) answer)
        {
            if (!string.IsNullOrEmpty(answer.OutputMessage))
            {
                List<BSIReturnElement> BSIElements = GetElements(answer.OutputMessage);
                if (BSIElements != null && BSIElements.Count > 0)
                {
                    foreach (BSIReturnElement BSIElement in BSIElements)
                    {
                        if (BSIElement.ReturnString != null)
                        {
                            try
                            {
                                CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto
                                {
                                    AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                    Name = $"{BSIElement.ReturnString.Module} | {BSIElement.ReturnString.Id}  ReturnCode: {BSIElement.ReturnCode}",
                                    HardwareId = GlobalData.DeviceId,
                                    Description = string.Join("\n", BSIElement.ReturnTrace)
                                };

                                await GlobalData.Connection.SendDeviceTicket(TicketData);
                            }
                            catch (Exception e)
                            {
                                _logger.LogError("CreateBSITicket ex :" + e.Message);
                            }
                        }
                    }
                }
            }
        }

        private async Task CreateNoneTicketBash((string OutputMessage, string ErrorMessage, int returnvalue) answer, List<DeploymentDataSettingParameterDto> parameters, string scriptName)
        {
            CreateDeviceTicketDto TicketData = new CreateDeviceTicketDto();

            if (answer.OutputMessage != null && answer.returnvalue != 0)
            {
                TicketData = new CreateDeviceTicketDto
                {
                    AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = $"{scriptName} ReturnCode: {answer.returnvalue}",
                    HardwareId = GlobalData.DeviceId,
                    Description = answer.OutputMessage
                };
            }
            else if (string.IsNullOrEmpty(answer.ErrorMessage))
            {
                TicketData = new CreateDeviceTicketDto
                {
                    AccessState = welreTix.netcore.WebAPI.AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = scriptName + " ReturnCode: " + answer.returnvalue.ToString(),
                    HardwareId = GlobalData.DeviceId,
                    Description = ""
                };
            }

            await GlobalData.Connection.SendDeviceTicket(TicketData);
        }

        private List<BSIReturnElement> GetElements(string data)
        {
            string[] ss = data.Split($"{Environment.NewLine}{Environment.NewLine}");

            foreach (string s in ss)
            {
                if (s.StartsWith("{") && s.EndsWith("}"))
                {
                    try
                    {
                        List<BSIReturnElement> result = JsonConvert.DeserializeObject<List<BSIReturnElement>>(s);
                        if (result != null && result.Count > 0)
                        {
                            return result;
                        }
                    }
                    catch
                    {
                    }
                }

            }

            return null;
        }

        private BSIReturnElement GetElement(string data)
        {
            string[] ss = data.Split($"{Environment.NewLine}{Environment.NewLine}");

            foreach (string s in ss)
            {
                if (s.StartsWith("{") && s.EndsWith("}"))
                {
                    try
                    {
                        BSIReturnElement result = JsonConvert.DeserializeObject<BSIReturnElement>(s);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        #endregion


        //------------------------------------------------------------------------
        //-- Process Event
        //------------------------------------------------------------------------
        #region ProcessExited
        internal async void Process_Exited(object sender, EventArgs e)
        {
            string targetName = string.Empty;

            if (currentDeployment != null && currentDeployment.DeploymentMapping != null && currentDeployment.DeploymentMapping.DeploymentData != null)
            {
                targetName = currentDeployment.DeploymentMapping.DeploymentData.DataName ?? currentDeployment.DeploymentMapping.Type.ToString();
            }

            await Task.Delay(1000);
            Process _process = sender as Process;
            try
            {

                try
                {
                    if (currentDeployment != null)
                    {
                        //Default
                        List<int> acceptedErrorCodes = new List<int> { 0 };

                        //ErrorCodes
                        string errorCodes = GetAcceptedErrorCodes();

                        if (!string.IsNullOrWhiteSpace(errorCodes))
                        {
                            //Adding
                            try
                            {
                                foreach (string strNumber in errorCodes.Split(','))
                                {
                                    if (int.TryParse(strNumber.Trim(), out int parsedNumber))
                                    {
                                        acceptedErrorCodes.Add(parsedNumber);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("ProccessExited GetAcceptedErrorCodes:" + ex.Message);
                            }
                        }

                        //CHECK EXIT_CODE
                        if (acceptedErrorCodes.Contains(_process.ExitCode))
                        {
                            //FINISH

                            currentDeployment.DeploymentMapping.IsDeployed = true;

                            ChanceDeviceTicketStateModel changeTicketState = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                ChangedTaskState = ChangedTicketState.Stopped,
                                Comment = string.Empty
                            };

                            if (currentDeployment.DeploymentMapping.IsDeinstall)
                            {
                                changeTicketState.Comment = targetName + " successful unistalled!";
                            }
                            else
                            {
                                changeTicketState.Comment = "Your " + targetName + " is ready to use!";
                            }
                            Task.Factory.StartNew(async () =>
                            {
                                return await GlobalData.Connection.ChangeTicketState(changeTicketState);
                            });
                        }
                        else
                        {
                            //ERROR 

                            ChanceDeviceTicketStateModel changeTicketState = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = currentDeployment.DeploymentMapping.DeploymentTicketId.Value,
                                ChangedTaskState = ChangedTicketState.Error,
                                Comment = string.Empty
                            };
                            currentDeployment.DeploymentMapping.IsDeployed = null;
                            if (currentDeployment.DeploymentMapping.IsDeinstall)
                            {
                                changeTicketState.Comment = "Unistall of " + targetName + " failed with error code: " + _process.ExitCode.ToString();
                            }
                            else
                            {
                                changeTicketState.Comment = "Installation of " + targetName + " failed with error code: " + _process.ExitCode.ToString();
                            }
                            Task.Factory.StartNew(async () =>
                            {
                                return await GlobalData.Connection.ChangeTicketState(changeTicketState);
                            });
                        }

                        _logger.LogInformation("ProccessExited UpdateDeploymentMapping: " +
                            await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping));
                    }
                }
                catch (Exception ex)
                {
                    currentDeployment.DeploymentMapping.IsDeployed = null;
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            await GlobalData.Connection.UpdateDeploymentMapping(currentDeployment.DeploymentMapping);
                        }
                        catch (Exception)
                        {

                        }
                        _logger.LogError("Proccess Exited ERROR: " + ex?.ToString());
                    });
                }

                currentDeployment = null;

                _process.Close();

                _logger.LogInformation("currentDeployment = null");
            }
            finally
            {
                _process?.Dispose();
            }
        }
        #endregion
    }



}
