/*
 * Carries out deployment and power actions on a Windows machine. It reboots or shuts down through
 * the shutdown command and uninstalls packages through msiexec or the package's own executable. It
 * writes identifiers and an environment marker under HKLM\Software\ServiceClient, checks installed
 * app packages through PowerShell, and runs deployment PowerShell scripts. The power methods set
 * shared GlobalData flags before launching the command, then report the new state to the server in
 * the background. The script runners either hand the script to a user-session process through
 * transferScript.txt and poll GlobalData.PowerShellUserSessionResult, or run it in-process and
 * read its output according to the return value type.
 */
using welreTix.netcore.Controller;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;


namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    public class WindowsDeploymentControllerHelper : AbstractDeploymentControllerHelper
    {
        /// <summary>
        /// State of the package process of a deployment: not started, running, ended with an error
        /// code, ended well.
        /// </summary>
        public enum ProcessStatus
        {
            Down,
            Working,
            Error,
            Done
        }

        /// <summary>
        /// The logger goes to the base class; every method here writes through the inherited
        /// _logger.
        /// </summary>
        public WindowsDeploymentControllerHelper(ILogger<object> logger) : base(logger)
        {

        }
        /// <summary>
        /// Returns true once the restart command has been launched, which is not proof that the
        /// restart will happen. If the launch throws, it returns false and power events are turned
        /// back on.
        /// </summary>
        public override bool DeviceReboot()
        {
            // The three shared power flags are set before the command starts, so they already hold
            // when the restart begins. Only StopPowerEvents is reverted if the launch fails.
            GlobalData.StopPowerEvents = true;
            GlobalData.PendingPowerState = 1;
            GlobalData.PowerStateBeforeShutdownSaved = false;


            // Runs shutdown with /r, which restarts after a 10-second delay; no shell and no
            // window, so it starts without a visible console.
            ProcessStartInfo psi = new ProcessStartInfo("shutdown", "/r /t 10");
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            try
            {
                Process.Start(psi);
            }
            catch (Exception exp)
            {
                _logger.LogError("Reboot Windows ERROR: " + exp?.ToString());
                GlobalData.StopPowerEvents = false;
                return false;
            }
            // The report is fire-and-forget. StartNew with an async lambda yields a Task<Task>,
            // which is discarded, so the method returns at once and no exception from
            // SavePowerState reaches this method. Unlike the shutdown report, this one sets no
            // TimeStamp.
            _ = Task.Factory.StartNew(
               async () => await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState
               {
                   DeviceDto = GlobalData.DeviceId,
                   State = (int)PowerstateTypes.Reboot,
                   CurrentUser = "Reboot @welreTix"
               }, false));


            return true;
        }

        /// <summary>
        /// Same pattern as DeviceReboot: set the shared flags, launch shutdown, revert
        /// StopPowerEvents and return false if the launch throws, otherwise report the state in the
        /// background and return true.
        /// </summary>
        public override bool DeviceShutDown()
        {
            GlobalData.StopPowerEvents = true;
            GlobalData.PendingPowerState = 1;
            GlobalData.PowerStateBeforeShutdownSaved = false;


            // /s shuts down, /f force-closes running applications, and /t 30 delays by 30 seconds.
            ProcessStartInfo psi = new ProcessStartInfo("shutdown", "/s /f /t 30");
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            try
            {
                Process.Start(psi);
            }
            catch (Exception exp)
            {
                _logger.LogError("ShutDown Windows ERROR: " + exp?.ToString());
                GlobalData.StopPowerEvents = false;
                return false;
            }

            // TimeStamp is the current time plus 10 seconds in Unix seconds, for example a current
            // value of 1,700,000,000 becomes 1,700,000,010.
            _ = Task.Factory.StartNew(
                async () => await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState
                {
                    DeviceDto = GlobalData.DeviceId,
                    State = (int)PowerstateTypes.Shutdown,
                    TimeStamp = DateTimeOffset.Now.AddSeconds(10).ToUnixTimeSeconds(),
                    CurrentUser = "Shutdown @welreTix"
                }, false));


            return true;
        }

        /// <summary>
        /// Chooses the uninstall route by file extension. The ToLower call makes ".MSI" and ".msi"
        /// both go to msiexec. A null filename throws inside the try, which logs the exception and
        /// returns false.
        /// </summary>
        public override async Task<bool> DeinstallCustomFile(string filepath, string filename, string parameter)
        {

            try
            {
                _logger.LogInformation("DeinstallCustomFile: STARTED " + filename);
                // Short pause before the dispatch; everything after it runs synchronously on the
                // continuation.
                await Task.Delay(80);

                //msi check
                if (filename.ToLower().EndsWith(".msi"))
                    return DeinstallCustomMSIFile(filename);

                // Any other extension, including none, is treated as an uninstaller executable
                // launched from filepath.
                return DeinstallCustomEXEFile(filepath, filename, parameter);
            }
            catch (Exception exp)
            {
                _logger.LogError("DeinstallCustomFile: Exception =  " + exp?.ToString());
                return false;
            }
        }



        /// <summary>
        /// Uninstalls quietly with msiexec /x, using a package path built from the agent
        /// deployments folder and the file name. The path is quoted so that spaces survive argument
        /// parsing. The outcome is whatever CommandForDeployment reports.
        /// </summary>
        public bool DeinstallCustomMSIFile(string filename)
        {

            return CommandForDeployment("msiexec", "/quiet /x \"" + Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, filename) + "\"");

        }

        /// <summary>
        /// Starts the uninstaller and returns without waiting for it. True means only that the
        /// process started; the outcome is left to the Process_Exited handler. On a launch
        /// exception, the process object is closed and false is returned.
        /// </summary>
        public bool DeinstallCustomEXEFile(string filepath, string filename, string parameter)
        {

            Process process = new Process();
            try
            {
                string temparam = string.Empty;

                // With no parameter the uninstaller gets "/S". For example, a null or empty
                // parameter runs "/S", while "/quiet" is passed through unchanged.
                if (string.IsNullOrEmpty(parameter))
                    temparam = "/S";
                else
                    temparam = parameter;


                ProcessStartInfo pinfo = new ProcessStartInfo();
                pinfo.UseShellExecute = false;

                pinfo.Arguments = temparam;

                // Quoting the path keeps an executable path that contains spaces as one file name.
                pinfo.FileName = "\"" + filepath + "\"";
                pinfo.Verb = "runas";
                pinfo.CreateNoWindow = true;


                _logger.LogInformation("ProcessStartInfo " + pinfo.FileName);

                process.StartInfo = pinfo;

                // Exited is only raised when EnableRaisingEvents is true, and both are set before
                // Start so an early exit is not missed. On success the process object is
                // deliberately left open for that event.
                process.EnableRaisingEvents = true;
                process.Exited += Process_Exited;

                _logger.LogInformation("DeinstallCustomEXEFile  " + filename);
                return process.Start();

            }
            catch (Exception exp)
            {
                _logger.LogError("DeinstallCustomEXEFile " + exp?.ToString());
                // Frees the process resources on the failure path before returning false.
                process.Close();
            }

            return false;
        }


        /// <summary>
        /// Stores the assignment code as a string value named AssignmentCode. Returns false if the
        /// key cannot be opened, is null, or the write throws, and true after a successful write.
        /// </summary>
        public override bool WriteAssignemtCodeToRegistry(string assignmentCode)
        {

            RegistryKey regkey;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise. Writing under
                // HKLM needs elevated rights, so a lack of rights ends up in the catch.
                regkey = Registry.LocalMachine.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception exc)
            {
                _logger.LogError("WriteAssignemtCodeToRegistry: " + exc?.ToString());
                return false;
            }

            // CreateSubKey can return null instead of throwing when the key cannot be created;
            // that case is logged and reported as false.
            if (regkey != null)
            {
                try
                {
                    // A null assignment code makes SetValue throw ArgumentNullException, which is
                    // caught and reported as false.
                    regkey.SetValue("AssignmentCode", assignmentCode);
                }
                catch (Exception exc)
                {
                    _logger.LogError("WriteAssignemtCodeToRegistry SetValue: " + exc?.ToString());
                    return false;
                }
                regkey.Close();
                return true;
            }

            _logger.LogInformation("WriteAssignemtCodeToRegistry key NULL");
            return false;
        }




        /// <summary>
        /// Lists the Name of every AppX package for all users through PowerShell and reports
        /// whether any output line matches packageName. Any exception is logged and leaves result
        /// at the value reached so far, so a match found before the failure still returns true.
        /// </summary>
        public override bool CheckAppPackageInstalled(string packageName)
        {
            bool result = false;


            Process pProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = "Get-AppxPackage -AllUsers | Select Name",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            // The using block disposes the process even when the read loop throws.
            using (Process process = pProcess)
            {
                try
                {
                    process.Start();

                    // Standard output is read to the end before WaitForExit. This avoids the
                    // deadlock in which the child blocks on a full pipe while the parent waits for
                    // it to exit.
                    while (!process.StandardOutput.EndOfStream)
                    {
                        string outputLine = process.StandardOutput.ReadLine().ToLower();


                        _logger.LogInformation(outputLine + " >>> " + packageName.ToLower().Replace(" ", string.Empty));

                        // The match is a case-insensitive substring test, once with the name as
                        // given and once with its spaces removed. For example "Foo Bar" also
                        // matches a line containing "vendor.foobar". The loop keeps reading after
                        // a hit, so the whole output is consumed.
                        if (outputLine.Contains(packageName.ToLower()) || outputLine.Contains(packageName.ToLower().Replace(" ", string.Empty)))
                        {
                            _logger.LogInformation("CheckAppPackageInstalled: " + outputLine);
                            result = true;
                        }
                    }
                    process.WaitForExit();
                }
                catch (Exception exp)
                {
                    _logger.LogError("CheckAppPackageInstalled: " + exp?.ToString());

                }
                process.Close();
                return result;
            }
        }

        /// <summary>
        /// GlobalData.OrderId must hold a value, because .Value throws outside any try. Only when
        /// the server confirms activation are the in-memory OrderId and the OrderGuid registry
        /// value cleared; otherwise nothing changes.
        /// </summary>
        public override async Task ActivateAssigmentModel()
        {
            _logger.LogInformation("ActivateAssigmentModel!");
            if (await GlobalData.Connection.ActivateAssigmentModelByPosition(GlobalData.OrderId.Value))
            {
                // OrderId is cleared before the registry cleanup, so it stays null even if
                // deleting the registry value fails.
                GlobalData.OrderId = null;
                try
                {
                    // DeleteValue throws ArgumentException when OrderGuid is absent. That is
                    // caught and only logged, with the in-memory state already cleared.
                    RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    regkey.DeleteValue("OrderGuid");
                    regkey.Close();

                    _logger.LogInformation("ActivateAssigmentModel OrderId Deleted!");
                }
                catch (Exception exc)
                {
                    _logger.LogError("ActivateAssigmentModel Remove OrderGuid from Reg!: " + exc?.ToString());
                }
            }
        }

        /// <summary>
        /// Writes each identifier from the reseller record that is set: a Guid that is not
        /// Guid.Empty, or a nullable that has a value. Unset ones leave any existing registry value
        /// untouched. Returns true only when every write succeeded. A failure returns false but
        /// keeps the values written before it.
        /// </summary>
        public override bool WriteIdsToLocalMachine(welreTix.netcore.Data.Reseller resellerFirst)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = Registry.LocalMachine.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception exc)
            {
                _logger.LogError("WriteIdsToLocalMachine: " + exc?.ToString());
                return false;
            }


            // A null reseller writes nothing and returns false.
            if (resellerFirst != null)
            {
                if (regkey != null)
                {
                    // Holds the name of the value being written, so the error log shows which
                    // write failed.
                    string stepvar = "";
                    try
                    {
                        regkey.GetValueNames();

                        if (resellerFirst.DeviceId != Guid.Empty)
                        {
                            stepvar = "HardwareGuid";
                            // SetValue stores a Guid as a string using its default text form, so
                            // the registry holds the usual hyphenated GUID text.
                            regkey.SetValue("HardwareGuid", resellerFirst.DeviceId);
                        }

                        if (resellerFirst.ResellerId != Guid.Empty)
                        {
                            stepvar = "ResellerGuid";
                            regkey.SetValue("ResellerGuid", resellerFirst.ResellerId);
                        }

                        // For the nullable ids, a null value skips the write. MandantId is passed
                        // without .Value, but boxing a nullable that has a value yields the plain
                        // Guid, so the stored result is the same.
                        if (resellerFirst.CustomerId != null)
                        {
                            stepvar = "CustomerGuid";
                            regkey.SetValue("CustomerGuid", resellerFirst.CustomerId.Value);
                        }

                        if (resellerFirst.GroupId != null)
                        {
                            stepvar = "GroupGuid";
                            regkey.SetValue("GroupGuid", resellerFirst.GroupId.Value);
                        }

                        if (resellerFirst.MandantId != null)
                        {
                            stepvar = "MandantGuid";
                            regkey.SetValue("MandantGuid", resellerFirst.MandantId);
                        }

                        if (resellerFirst.LicenseGuid != Guid.Empty)
                        {
                            stepvar = "LicenseId";
                            regkey.SetValue("DeviceLicenseId", resellerFirst.LicenseGuid);
                        }

                        // For example, an OrderId of Guid.Empty leaves OrderGuid unwritten, while
                        // any other Guid is stored. ActivateAssigmentModel later deletes that
                        // OrderGuid value.
                        if (resellerFirst.OrderId != Guid.Empty)
                        {
                            stepvar = "OrderGuid";
                            regkey.SetValue("OrderGuid", resellerFirst.OrderId);
                        }
                    }

                    catch (Exception exp)
                    {
                        // Only the exception message is logged, prefixed with the last value name
                        // attempted.
                        _logger.LogError("WriteIdsToLocalMachine variable" + stepvar + ":" + exp.Message);
                        return false;
                    }

                    regkey.Close();
                    return true;
                }

                _logger.LogInformation("Write Guids in LM key NULL");
            }
            return false;
        }

        /// <summary>
        /// Writes EnvironmentGuid as one of two fixed GUID strings chosen by the prod flag,
        /// overwriting any earlier value. Failures are only logged, and the caller gets no result.
        /// </summary>
        public override void SetProductivInRegistry(bool prod)
        {
            try
            {
                var regkey = Registry.LocalMachine.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (regkey != null)
                {
                    if (prod)
                    {
                        //produktiv
                        regkey.SetValue("EnvironmentGuid", "0A361C91-4C65-4A3C-8B46-BDB783C9AFD1");
                    }
                    else
                    {
                        //preview
                        regkey.SetValue("EnvironmentGuid", "DE7D5ACD-7D64-43DB-9431-A8CACEBDD8B2");
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.LogError("SetProductivInRegistry: " + exp?.ToString());
            }

        }

        /// <summary>
        /// Runs a Powershell Script in the Agent SYSTEM Account
        /// </summary>
        /// <param name="ReturnValueType">Define if the Script returns a Default Answer {"ReturnCode" , "ReturnString"}, a BSI Element or BSI list</param>
        public override async Task<welreTix.netcore.Data.DeploymentProcessResult> RunPowershellScript(byte[] scriptFile, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall, bool hasReporting, Guid? ticketId,  System.Collections.Generic.List<DeploymentDataSettingParameterDto> additionalparameters = null)
        {
            // Parameters come from the uninstall JSON when isDeinstall is set and from the install
            // JSON otherwise. A null settingDto or an empty string leaves an empty list. This
            // deserialization runs before any try, so malformed JSON throws out of the method.
            System.Collections.Generic.List<DeploymentDataSettingParameterDto> paramenterSettings = null;
            welreTix.netcore.Data.DeploymentProcessResult _result = new welreTix.netcore.Data.DeploymentProcessResult();
            //Parameter per json to string
            if (settingDto != null )
            {
                if (isDeinstall)
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettingsUninstall))
                        paramenterSettings = JsonConvert.DeserializeObject<System.Collections.Generic.List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettingsUninstall);
                }
                else
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettings))
                    {
                       paramenterSettings= JsonConvert.DeserializeObject<System.Collections.Generic.List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettings);
                       _logger.LogDebug("POWERSHELL PARAMETER: " + settingDto?.ParamenterSettings);
                    }
                }
            }


            // Zusätzliche Parameter zuweisen
            if (paramenterSettings == null)
                paramenterSettings = new System.Collections.Generic.List<DeploymentDataSettingParameterDto>();

            // Additional parameters are appended after the setting's own parameters, keeping their
            // order.
            if(additionalparameters != null)
            {
                paramenterSettings.AddRange(additionalparameters);

                _logger.LogInformation("additionalParameters added");
            }


            string scriptContent = "";

            try
            {
                // The script bytes are decrypted by Utils.DecryptKey with a fixed key name. A
                // decryption exception becomes a failed result whose comment carries the exception
                // text.
                scriptContent = Utils.DecryptKey(scriptFile, "AgentDeviceKey");
                _logger.LogDebug("POWERSHELL scriptContent length: " + (scriptContent?.Length ?? 0));
            }
            catch (Exception exp)
            {
                _logger.LogError("RunPowershellScript Decrypt:" + exp?.ToString());
                _result.DeploymentResult = false;
                _result.DeploymentComment = "RunPowershellScript Decrypt:" + exp?.ToString();
                return _result;
            }

            // A script that decrypts to null, empty or whitespace is reported as a failure without
            // running anything.
            if (string.IsNullOrWhiteSpace(scriptContent))
            {
                _result.DeploymentResult = false;
                _result.DeploymentComment = "scriptContent is empty";
                return _result;
            }

            try
            {

                // In user-session mode the decrypted script is written to transferScript.txt in
                // the deployments folder before the user-session process is started. The result
                // then arrives through the shared GlobalData.PowerShellUserSessionResult instead
                // of this process's output.
                if (inUserSession)
                {
                    File.WriteAllText(System.IO.Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "transferScript.txt"), scriptContent);
                    _logger.LogInformation("POWERSHELL IN USER SESSION: 2");
                    bool psExecuted = false;

                    if (settingDto!=null)
                    {
                        _logger.LogInformation("USERSESSION isDeinstall: " + isDeinstall.ToString());
                        _logger.LogInformation("USERSESSION paramaterString: " + JsonConvert.SerializeObject(paramenterSettings));

                        // The merged parameter list, including additional parameters, is
                        // serialized to JSON and Base64-encoded after -RunPowerShell. With no
                        // settingDto, "noparams" is sent even if additional parameters were given.
                        psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell \"" + DeploymentControllerStaticHelper.Base64Encode(JsonConvert.SerializeObject(paramenterSettings)) + "\"");
                    }

                    else
                    {
                        _logger.LogInformation("POWERSHELL IN USER SESSION: 6");
                        psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell noparams");
                        _logger.LogInformation("POWERSHELL IN USER SESSION: 7");
                    }


                    // Polls every 5 seconds while no result has arrived. The counter increases
                    // after each wait and the loop stops once it exceeds 100, so it waits at most
                    // 101 times, about 505 seconds. It always waits at least once, even if a
                    // result is already present.
                    if (psExecuted)
                    {
                        int waitForResultCounter = 0;
                        do
                        {
                            await Task.Delay(5000);
                            waitForResultCounter += 1;
                            _logger.LogInformation("WAITCOUNTER: " + waitForResultCounter.ToString());
                        } while (GlobalData.PowerShellUserSessionResult == null && waitForResultCounter <= 100);
                    }

                    if (psExecuted)
                    {
                        // One specific internal script name is replaced with a German display name
                        // for the result comment.
                        if (scriptName == "BM_Unattend")
                            scriptName = "Setup-Paket Erstellung";

                        // Any arrived result counts as success, whatever its ReturnCode. The code
                        // and text go into the comment, and the shared result is reset to null so
                        // the next run polls for a fresh one.
                        if (GlobalData.PowerShellUserSessionResult != null)
                        {
                            _logger.LogInformation("PowerShellUserSessionResult: " + GlobalData.PowerShellUserSessionResult.ReturnCode.ToString() + " " + GlobalData.PowerShellUserSessionResult.ReturnText);


                            _result.DeploymentResult = true;

                            _result.DeploymentComment = scriptName + " ReturnCode: " + GlobalData.PowerShellUserSessionResult.ReturnCode + "\n\n" + GlobalData.PowerShellUserSessionResult.ReturnText;
                            GlobalData.PowerShellUserSessionResult = null;

                            return _result;
                        }
                        else
                        {
                            _logger.LogInformation("PowerShellUserSessionResult == NULL");

                            // A timed-out wait is still reported as success, with a German message
                            // saying the script ran without a result.
                            _result.DeploymentResult = true;
                            _result.DeploymentComment = scriptName + " wurde ausgeführt ohne Result.";
                            return _result;
                        }

                    }
                    else
                    {
                        // A failed start of the user-session process yields a failed result with a
                        // German "could not be executed" message.
                        _logger.LogInformation("psExecuted == false");
                        _result.DeploymentResult = false;
                        _result.DeploymentComment = scriptName + " konnte nicht ausgeführt werden.";
                        return _result;
                    }
                }


                // The in-process run has a 60-minute limit and no cancellation. Each progress
                // message is forwarded to TicketProgressAsync, which changes the ticket state only
                // when ticketId has a value.
                var outPut = await PowerShellExeCompatJson.RunCommandCompatJsonWithProgressAsync(
                            scriptContent,
                            paramenterSettings,
                            ReturnValueType,
                            async (msg) => await TicketProgressAsync(ticketId, msg),
                            TimeSpan.FromMinutes(60),
                            true,
                            CancellationToken.None);

                switch (ReturnValueType)
                {
                    case DeploymentScriptReturnValueType.None:
                        {
                            //Default return {"ReturnCode" , "ReturnString"}
                            ReturnInfo _returnObject = new ReturnInfo();

                            // Every output object that is a Hashtable is read, and later ones
                            // overwrite earlier values. The casts unbox directly, so a ReturnCode
                            // that is not a boxed int throws InvalidCastException and ends in the
                            // catch as a failure.
                            foreach (var outVal in outPut)
                            {
                                if (outVal.ImmediateBaseObject is System.Collections.Hashtable hash)
                                {
                                    if (hash.ContainsKey("ReturnCode"))
                                        _returnObject.ReturnCode = (int)hash["ReturnCode"];

                                    if (hash.ContainsKey("ReturnString"))
                                        _returnObject.ReturnText = (string)hash["ReturnString"];
                                }
                            }

                            _logger.LogInformation("RunPowershellScript ReturnCode: " + _returnObject.ReturnCode + " ReturnText: " + _returnObject.ReturnText);

                            // Success means ReturnCode equals 0. For example, @{ReturnCode=0;
                            // ReturnString='ok'} gives true with comment "ok", while ReturnCode=3
                            // gives false.
                            _result.DeploymentResult = _returnObject.ReturnCode == 0;
                            _result.DeploymentComment = _returnObject.ReturnText ?? string.Empty;
                            return _result;

                        }

                    case DeploymentScriptReturnValueType.BSIElement:
                        {
                            foreach (var outVal in outPut)
                            {
                                // Only string outputs that start with "{" and end with "}" are
                                // parsed. The first one that deserializes to a non-null element
                                // decides the result, and its trace lines, joined by newlines,
                                // become the comment.
                                if (outVal.ImmediateBaseObject is string serialized
                                 && !string.IsNullOrWhiteSpace(serialized)
                                 && serialized.StartsWith("{") && serialized.EndsWith("}"))
                                {
                                    BSIReturnElement _BSIelem = JsonConvert.DeserializeObject<BSIReturnElement>(serialized);
                                    if (_BSIelem != null)
                                    {
                                        _result.DeploymentResult = true;
                                        _result.DeploymentComment = string.Join("\n", _BSIelem.ReturnTrace ?? Enumerable.Empty<string>());
                                        return _result;
                                    }
                                }
                            }
                            // If no output matched, control leaves the switch and the result is
                            // returned as constructed.
                            break;
                        }
                    case DeploymentScriptReturnValueType.BSIList:
                        {
                            foreach (var outVal in outPut)
                            {
                                // The first string output wrapped in "[" and "]" that parses to a
                                // non-empty list is used. An empty list keeps the search going
                                // through later outputs.
                                if (outVal.ImmediateBaseObject is string serialized
                                 && !string.IsNullOrWhiteSpace(serialized)
                                 && serialized.StartsWith("[") && serialized.EndsWith("]"))
                                {
                                    List<BSIReturnElement> _BSIelem = JsonConvert.DeserializeObject<List<BSIReturnElement>>(serialized);
                                    if (_BSIelem != null && _BSIelem.Any())
                                    {
                                        foreach (BSIReturnElement element in _BSIelem)
                                        {
                                            // One device ticket is sent per element, with unset
                                            // customer or group ids sent as Guid.Empty. For
                                            // example, Module "M1", Id "7" and ReturnCode 2 give
                                            // the name "M1 | 7  ReturnCode: 2". The sends are
                                            // awaited one at a time, so a throwing send ends in
                                            // the catch with earlier tickets already sent.
                                            CreateDeviceTicketDto _ticket = new CreateDeviceTicketDto { AccessState = welreTix.netcore.WebAPI.AccessType.Nothing, CustomerId = GlobalData.CustomerId ?? Guid.Empty, ResellerId = GlobalData.ResellerId, CustomerGroupId = GlobalData.GroupId ?? Guid.Empty, Name = element.ReturnString.Module + " | " + element.ReturnString.Id + "  ReturnCode: " + element.ReturnCode, HardwareId = GlobalData.DeviceId, Description = string.Join("\n", element.ReturnTrace ?? Enumerable.Empty<string>()), };
                                            await GlobalData.Connection.SendDeviceTicket(_ticket);

                                            _result.DeploymentComment += element.ReturnString.Module + " | " + element.ReturnString.Id + "  ReturnCode: " + element.ReturnCode + " \n" + string.Join("\n", element.ReturnTrace ?? Enumerable.Empty<string>());
                                        }
                                        _result.DeploymentResult = true;
                                        return _result;
                                    }
                                }
                            }
                            break;
                        }
                }

            }
            catch (Exception exp)
            {
                // Any exception during the run becomes a failed result whose comment holds only
                // the exception message.
                _logger.LogError("RunPowershellScript " + exp?.ToString());
                _result.DeploymentResult = false;
                _result.DeploymentComment = exp.Message;
                return _result;

            }

            // Reached when a structured return type found no matching output, or when
            // ReturnValueType is a value the switch does not handle.
            return _result;
        }

        public override async Task<welreTix.netcore.Data.DeploymentProcessResult> RunPowershellEncryptedScript(string scriptContent, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall, bool hasReporting, Guid? ticketId, int timeout = 60)
        {
            // Takes the script as text and does no decryption. The timeout sets the in-process
            // limit in minutes. Parameters are parsed from settingDto as in RunPowershellScript,
            // with no additional parameters to merge.
            System.Collections.Generic.List<DeploymentDataSettingParameterDto> paramenterSettings = null;
            welreTix.netcore.Data.DeploymentProcessResult _result = new welreTix.netcore.Data.DeploymentProcessResult();
            //Parameter per json to string
            if (settingDto != null)
            {
                if (isDeinstall)
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettingsUninstall))
                        paramenterSettings = JsonConvert.DeserializeObject<System.Collections.Generic.List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettingsUninstall);
                }
                else
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettings))
                    {
                      paramenterSettings  = JsonConvert.DeserializeObject<System.Collections.Generic.List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettings);
                      _logger.LogInformation("POWERSHELL PARAMETER: " + settingDto?.ParamenterSettings);
                    }
                }
            }

            if (paramenterSettings == null)
                paramenterSettings = new System.Collections.Generic.List<DeploymentDataSettingParameterDto>();

            


                // Whitespace or empty script text is reported as a failure before anything is
                // written or started.
                if (string.IsNullOrWhiteSpace(scriptContent))
            {
                _result.DeploymentResult = false;
                _result.DeploymentComment = "scriptContent is empty";
                return _result;
            }

            try
            {

                // Same file hand-off, polling and result handling as RunPowershellScript. The
                // difference is that the user-session process receives the raw parameter JSON
                // string from the setting rather than the re-serialized list.
                if (inUserSession)
                {
                    File.WriteAllText(System.IO.Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "transferScript.txt"), scriptContent);
                    _logger.LogInformation("POWERSHELL IN USER SESSION: 2");
                    bool psExecuted = false;

                    if (settingDto != null)
                    {
                        _logger.LogInformation("POWERSHELL IN USER SESSION: 3");

                        if (isDeinstall)
                        {
                            _logger.LogInformation("USERSESSION UninstallparamaterString: " + settingDto.ParamenterSettingsUninstall);
                            // For an uninstall, the stored uninstall JSON text is Base64-encoded
                            // exactly as stored.
                            psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell \"" + DeploymentControllerStaticHelper.Base64Encode(settingDto.ParamenterSettingsUninstall) + "\"");
                        }
                        else
                        {
                            _logger.LogInformation("POWERSHELL IN USER SESSION: 5");
                            _logger.LogInformation("USERSESSION paramaterString: " + settingDto.ParamenterSettings);

                            psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell \"" + DeploymentControllerStaticHelper.Base64Encode(settingDto.ParamenterSettings) + "\"");
                        }
                    }

                    else
                    {
                        _logger.LogInformation("POWERSHELL IN USER SESSION: 6");
                        psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell noparams");
                        _logger.LogInformation("POWERSHELL IN USER SESSION: 7");
                    }


                    // Up to 101 waits of 5 seconds each, about 505 seconds, while no result has
                    // arrived, with at least one wait always taken.
                    if (psExecuted)
                    {
                        int waitForResultCounter = 0;
                        do
                        {
                            await Task.Delay(5000);
                            waitForResultCounter += 1;
                            _logger.LogInformation("WAITCOUNTER: " + waitForResultCounter.ToString());
                        } while (GlobalData.PowerShellUserSessionResult == null && waitForResultCounter <= 100);
                    }

                    if (psExecuted)
                    {
                        if (scriptName == "BM_Unattend")
                            scriptName = "Setup-Paket Erstellung";

                        if (GlobalData.PowerShellUserSessionResult != null)
                        {
                            _logger.LogInformation("PowerShellUserSessionResult: " + GlobalData.PowerShellUserSessionResult.ReturnCode.ToString() + " " + GlobalData.PowerShellUserSessionResult.ReturnText);


                            _result.DeploymentResult = true;

                            _result.DeploymentComment = scriptName + " ReturnCode: " + GlobalData.PowerShellUserSessionResult.ReturnCode + "\n\n" + GlobalData.PowerShellUserSessionResult.ReturnText;
                            GlobalData.PowerShellUserSessionResult = null;

                            return _result;
                        }
                        else
                        {
                            _logger.LogInformation("PowerShellUserSessionResult == NULL");

                            _result.DeploymentResult = true;
                            _result.DeploymentComment = scriptName + " wurde ausgeführt ohne Result.";
                            return _result;
                        }

                    }
                    else
                    {
                        _logger.LogInformation("psExecuted == false");
                        _result.DeploymentResult = false;
                        _result.DeploymentComment = scriptName + " konnte nicht ausgeführt werden.";

                        return _result;
                    }
                }



                // The timeout is read as minutes; for example, timeout 15 gives a 15-minute limit,
                // and the default of 60 gives an hour.
                var outPut = await PowerShellExeCompatJson.RunCommandCompatJsonWithProgressAsync(
                            scriptContent,
                            paramenterSettings,
                            ReturnValueType,
                            async (msg) => await TicketProgressAsync(ticketId, msg),
                            TimeSpan.FromMinutes(timeout),
                            true,
                            CancellationToken.None);

                switch (ReturnValueType)
                {
                    case DeploymentScriptReturnValueType.None:
                        {
                            //Default return {"ReturnCode" , "ReturnString"}
                            ReturnInfo _returnObject = new ReturnInfo();

                            // As in RunPowershellScript, the last Hashtable's keys win and success
                            // requires ReturnCode 0.
                            foreach (var outVal in outPut)
                            {
                                if (outVal.ImmediateBaseObject is System.Collections.Hashtable hash)
                                {
                                    if (hash.ContainsKey("ReturnCode"))
                                        _returnObject.ReturnCode = (int)hash["ReturnCode"];

                                    if (hash.ContainsKey("ReturnString"))
                                        _returnObject.ReturnText = (string)hash["ReturnString"];
                                }
                            }

                            _logger.LogInformation("RunPowershellScript ReturnCode: " + _returnObject.ReturnCode + " ReturnText: " + _returnObject.ReturnText);

                            _result.DeploymentResult = _returnObject.ReturnCode == 0;
                            _result.DeploymentComment = _returnObject.ReturnText ?? string.Empty;
                            return _result;

                        }

                    case DeploymentScriptReturnValueType.BSIElement:
                        {
                            foreach (var outVal in outPut)
                            {
                                if (outVal.ImmediateBaseObject is string serialized
                                 && !string.IsNullOrWhiteSpace(serialized)
                                 && serialized.StartsWith("{") && serialized.EndsWith("}"))
                                {
                                    BSIReturnElement _BSIelem = JsonConvert.DeserializeObject<BSIReturnElement>(serialized);
                                    if (_BSIelem != null)
                                    {
                                        _result.DeploymentResult = true;
                                        _result.DeploymentComment = string.Join("\n", _BSIelem.ReturnTrace ?? Enumerable.Empty<string>());
                                        return _result;
                                    }
                                }
                            }
                            break;
                        }
                    case DeploymentScriptReturnValueType.BSIList:
                        {
                            // Each element of the first non-empty bracketed list becomes a device
                            // ticket and a line in the comment, and the run is then reported as
                            // successful.
                            foreach (var outVal in outPut)
                            {
                                if (outVal.ImmediateBaseObject is string serialized
                                 && !string.IsNullOrWhiteSpace(serialized)
                                 && serialized.StartsWith("[") && serialized.EndsWith("]"))
                                {
                                    List<BSIReturnElement> _BSIelem = JsonConvert.DeserializeObject<List<BSIReturnElement>>(serialized);
                                    if (_BSIelem != null && _BSIelem.Any())
                                    {
                                        foreach (BSIReturnElement element in _BSIelem)
                                        {
                                            CreateDeviceTicketDto _ticket = new CreateDeviceTicketDto { AccessState = welreTix.netcore.WebAPI.AccessType.Nothing, CustomerId = GlobalData.CustomerId ?? Guid.Empty, ResellerId = GlobalData.ResellerId, CustomerGroupId = GlobalData.GroupId ?? Guid.Empty, Name = element.ReturnString.Module + " | " + element.ReturnString.Id + "  ReturnCode: " + element.ReturnCode, HardwareId = GlobalData.DeviceId, Description = string.Join("\n", element.ReturnTrace ?? Enumerable.Empty<string>()), };
                                            await GlobalData.Connection.SendDeviceTicket(_ticket);

                                            _result.DeploymentComment += element.ReturnString.Module + " | " + element.ReturnString.Id + "  ReturnCode: " + element.ReturnCode + " \n" + string.Join("\n", element.ReturnTrace ?? Enumerable.Empty<string>());
                                        }
                                        _result.DeploymentResult = true;
                                        return _result;
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception exp)
            {
                _logger.LogError("RunPowershellScript " + exp?.ToString());
                _result.DeploymentResult = false;
                _result.DeploymentComment = exp.Message;
                return _result;

            }

            return _result;
        }

        /// <summary>
        /// Without a ticket id, progress messages are dropped. Otherwise each message sets the
        /// ticket to Running with the message as its comment, one server call per message.
        /// </summary>
        private async Task TicketProgressAsync(Guid? ticketId, string msg)
        {
            if (!ticketId.HasValue) return;
            var chanceStateModel = new ChanceDeviceTicketStateModel { TaskId = ticketId.Value, ChangedTaskState = ChangedTicketState.Running, Comment = msg };

            await GlobalData.Connection.ChangeTicketState(chanceStateModel);
        }

    }

}
