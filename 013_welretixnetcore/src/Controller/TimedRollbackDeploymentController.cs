/*
 * Runs timed rollback scripts queued per deployment mapping in a local XML file, and reports each
 * outcome to the server as device tickets. CheckForTimedRollbackDeployments takes the entry whose
 * rollback time is earliest and already due. It runs that entry's encrypted PowerShell rollback
 * script through RunPowershellScript, sends the ticket state and the updated mapping to the
 * server, and then removes the entry from the file. RunPowershellScript decrypts the script and
 * then takes one of two routes. It either hands the script to a user-session process and polls a
 * shared result, or runs it in-process with parameters built from JSON settings and reads the
 * output by return value type. The held mapping field is shared by
 * CheckForTimedRollbackDeployments and CreateDeploymentTicket, and GetTicketText turns a mapping
 * config string into a ticket title.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Controller.DeploymentControllerHelper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Holds at most one due mapping at a time in _localTimedMapping. File paths, the server
    /// connection, the user-session controller and the shared user-session result all come from
    /// GlobalData.
    /// </summary>
    public class TimedRollbackDeploymentController
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Due mapping loaded by CheckForTimedRollbackDeployments. CreateDeploymentTicket reads it
        /// and writes a new ticket id into it. It is set to null after the entry has been reported
        /// and removed, but stays set when the loaded entry does not qualify for a run.
        /// </summary>
        private welreTix.netcore.Data.DeploymentMappingDto _localTimedMapping;

        public TimedRollbackDeploymentController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Handles at most one entry per call: the earliest due one, and only when it has
        /// HasTimedRollback set and a non-null DeploymentConfig. An entry that fails either check
        /// is neither run nor removed, so the next call loads it again.
        /// </summary>
        public async Task CheckForTimedRollbackDeployments()
        {
            _localTimedMapping = LoadDeploymentMappingLocal();
           
            if (_localTimedMapping != null && _localTimedMapping.HasTimedRollback)
            {
                // Stays false unless a PowerShell script ran and returned true. Every other path
                // below, including a config without '@' or a type other than PowerShell, ends in
                // the error branch.
                bool scriptSuccess = false;
                string scriptTicketComment = string.Empty;

                if (_localTimedMapping.DeploymentConfig != null)
                {
                    string[] mappingListe;
                    
                    // DeploymentConfig has the form type@name. For example, "PowerShell@Cleanup"
                    // splits into the type "PowerShell" and the name "Cleanup"; any further '@'
                    // parts are ignored.
                    mappingListe = _localTimedMapping.DeploymentConfig.Split('@');

                    var deploymentData = _localTimedMapping.DeploymentData;

                    // Without an '@' the whole config string is used as the log name and no script
                    // runs.
                    string logOutputName = mappingListe[0];
                    
                    if (mappingListe.Length > 1)
                    {
                        var typeName = mappingListe[0];
                        // The name after '@' is passed to RunPowershellScript as the script name
                        // used in ticket titles.
                        var localname = mappingListe[1];
                        logOutputName = mappingListe[1];
                        bool inUserSession;
                        
                        // Only the PowerShell type is handled; any other type leaves scriptSuccess
                        // false.
                        if (typeName == "PowerShell")
                        {
                            if(deploymentData != null && deploymentData.DeploymentScript != null)
                            {
                                // Whether the script runs in a user session or in-process is taken
                                // from the deployment data.
                                inUserSession = false;

                                if (deploymentData != null)
                                {
                                    inUserSession = deploymentData.NeedsUserSession;
                                }

                                // A missing rollback script counts as a failure without calling
                                // RunPowershellScript, so no script result ticket is sent for it.
                                if (deploymentData.DeploymentScript.RollbackScriptContentCrypt == null)
                                {
                                    _logger.LogError($"ScriptContentCrypt is null | ScriptName : {deploymentData.DeploymentScript.ScriptName}");
                                    scriptSuccess = false;
                                }
                                else if (_localTimedMapping.WithSettings)
                                {
                                    // Any exception is logged here and counts as a failure. This
                                    // includes malformed parameter JSON, which RunPowershellScript
                                    // parses outside its own try block.
                                    try
                                    {
                                        _logger.LogInformation($"Script with params: {deploymentData.DeploymentScript.ScriptName}");
                                        scriptSuccess = await RunPowershellScript(deploymentData.DeploymentScript.RollbackScriptContentCrypt, deploymentData.RelevantDeploymentDataSetting, localname, deploymentData.DeploymentScript.ReturnValueType, inUserSession, !_localTimedMapping.IsDeinstall);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"ScriptWithSettings: {ex}");
                                        scriptSuccess = false;
                                    }
                                }
                                else
                                {
                                    // Without settings no parameter JSON is passed. The script
                                    // then runs with no parameters, or with the "noparams"
                                    // argument in a user session, and unlike the branch above an
                                    // exception from this call is not caught here.
                                    scriptSuccess = await RunPowershellScript(deploymentData.DeploymentScript.RollbackScriptContentCrypt, null, localname, deploymentData.DeploymentScript.ReturnValueType, inUserSession, false);
                                }
                            }
                        }
                    }

                    // On success the mapping is marked deployed and the ticket in
                    // DeploymentTicketId is set to Stopped; a mapping without a ticket id sends
                    // Guid.Empty.
                    if (scriptSuccess)
                    {
                        _localTimedMapping.IsDeployed = true;
                        // CreateNoTicket suppresses only the ticket state change; the mapping
                        // update and the local removal below still happen.
                        if (!_localTimedMapping.CreateNoTicket)
                        {
                            var changeTicketState = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = _localTimedMapping.DeploymentTicketId ?? Guid.Empty,
                                ChangedTaskState = ChangedTicketState.Stopped,
                                Comment = scriptTicketComment,
                            };

                            // The state change runs on a separate task that is not awaited. This
                            // method goes on to the mapping update without waiting, and the task's
                            // result or any exception it throws is not observed here.
                            _ = Task.Factory.StartNew(async () =>
                            {
                                await GlobalData.Connection.ChangeTicketState(changeTicketState);
                            });
                        }
                    }
                    else
                    {
                        // IsDeployed is nullable; null, not false, marks a failed rollback here,
                        // and the ticket is moved to Error.
                        _localTimedMapping.IsDeployed = null;

                        if (!_localTimedMapping.CreateNoTicket)
                        {
                            var changeTicketState = new ChanceDeviceTicketStateModel()
                            {
                                TaskId = _localTimedMapping.DeploymentTicketId ?? Guid.Empty,
                                ChangedTaskState = ChangedTicketState.Error,
                                Comment = scriptTicketComment,
                            };

                            _ = Task.Factory.StartNew(async () =>
                            {
                                await GlobalData.Connection.ChangeTicketState(changeTicketState);
                            });
                        }
                    }

                    // The server update is awaited inside the log message, so its result is
                    // logged. The local entry is removed afterwards whatever that result is.
                    _logger.LogInformation($"ScriptDeployment {logOutputName} UpdateDeploymentMapping: {await GlobalData.Connection.UpdateDeploymentMapping(_localTimedMapping)}");

                    // Removing the entry from the file is what keeps the same rollback from
                    // running on the next call; the field is cleared after that.
                    RemoveDeploymentMappingLocal(_localTimedMapping);
                    _localTimedMapping = null;
                }
            }
        }

        /// <summary>
        /// Rewrites the local file without the entry whose MappingID matches. Returns true when the
        /// file was written or deleted, even if no entry matched. When the last entry goes, for
        /// example from a file holding one matching entry, the file is deleted instead of an empty
        /// list being written.
        /// </summary>
        private bool RemoveDeploymentMappingLocal(DeploymentMappingDto mappingData)
        {
            try
            {
                List<DeploymentMappingDto> deploymentMappingListLocal = LoadDeploymentMappingListLocal();

                if (deploymentMappingListLocal != null)
                {
                    // Only the first entry with a matching MappingID is removed.
                    var item = deploymentMappingListLocal.FirstOrDefault(x => x.MappingID == mappingData.MappingID);
                    if (item != null)
                    {
                        deploymentMappingListLocal.Remove(item);
                    }
                }
                else
                {
                    // When the list cannot be loaded, nothing is written and the removal reports
                    // failure.
                    return false;
                }

                if (deploymentMappingListLocal.Count == 0)
                {
                    File.Delete(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                }
                else
                {
                    // The whole remaining list is serialized over the file, replacing its previous
                    // content.
                    XmlSerializer serializerXML = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                    StreamWriter outputStream = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                    serializerXML.Serialize(outputStream, deploymentMappingListLocal);

                    outputStream.Close();
                    outputStream.Dispose();
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"RemoveDeploymentMappingLocal: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Upserts by MappingID: an existing entry is replaced by the new one at the end of the
        /// list, otherwise the new one is appended. When the list cannot be read, including when
        /// the file does not exist yet, a new file holding only this entry is written. Order in the
        /// file does not matter, since LoadDeploymentMappingLocal sorts by RollbackTimestamp.
        /// </summary>
        private bool SaveDeploymentMappingLocal(DeploymentMappingDto mappingData)
        {
            try
            {
                List<DeploymentMappingDto> deploymentMappingListLocal = LoadDeploymentMappingListLocal();

                if (deploymentMappingListLocal != null)
                {
                    var item = deploymentMappingListLocal.FirstOrDefault(x => x.MappingID == mappingData.MappingID);
                    if (item != null)
                    {
                        // The replacement is added only if the removal succeeded, which keeps one
                        // entry per MappingID.
                        if (deploymentMappingListLocal.Remove(item))
                        {
                            deploymentMappingListLocal.Add(mappingData);
                        }
                    }
                    else
                    {
                        deploymentMappingListLocal.Add(mappingData);
                    }
                }
                else
                {
                    deploymentMappingListLocal = new List<DeploymentMappingDto>();
                    deploymentMappingListLocal.Add(mappingData);
                }

                XmlSerializer serializerXML = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                StreamWriter outputStream = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                serializerXML.Serialize(outputStream, deploymentMappingListLocal);

                outputStream.Close();
                outputStream.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"SaveDeploymentMappingLocal: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be read, is empty, or when its
        /// earliest-timestamp entry is not yet due.
        /// </summary>
        private DeploymentMappingDto LoadDeploymentMappingLocal()
        {
            List<DeploymentMappingDto> deploymentMappingListLocal = new List<DeploymentMappingDto>();

            // A missing file means nothing is queued, and returning here keeps the StreamReader
            // below from throwing and logging an error on every call.
            if (!File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING))
            {
                return null;
            }

            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                StreamReader reader = new StreamReader(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                // Any read or XML error is logged and treated like an empty queue.
                deploymentMappingListLocal = (List<DeploymentMappingDto>)mySerializer.Deserialize(reader);

                reader.Close();
                reader.Dispose();

            }
            catch (Exception ex)
            {
                _logger.LogError($"LoadDeploymentMappingLocal: {ex}");
                return null;
            }

            if (deploymentMappingListLocal.Count > 0)
            {
                _logger.LogInformation($"LoadDeploymentMappingLocal: count > 0");

                try
                {
                    // Entries are ordered by RollbackTimestamp ascending, so the entry taken is
                    // the one with the earliest rollback time; an entry is returned only when that
                    // earliest time is at or before the current UTC time. With entries due at 10:00
                    // and 12:00 and the clock at 11:00, the 10:00 entry is picked and returned.
                    var deploymentMappingOld = deploymentMappingListLocal.OrderBy(x => x.RollbackTimestamp).FirstOrDefault();
                    _logger.LogInformation($"LoadDeploymentMappingLocal: RollbacktimeStamp: {deploymentMappingOld.RollbackTimestamp}");
                    _logger.LogInformation($"LoadDeploymentMappingLocal: UtcDateTime: {DateTimeOffset.UtcNow.UtcDateTime}");

                    if (deploymentMappingOld != null)
                    {
                        // RollbackTimestamp is compared with the current time as a UTC DateTime;
                        // an entry due exactly now already counts as due.
                        if (deploymentMappingOld.RollbackTimestamp <= DateTimeOffset.UtcNow.UtcDateTime)
                        {
                            return deploymentMappingOld;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"LoadDeploymentMappingLocal: {ex}");
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the whole list for the save and remove methods. Unlike LoadDeploymentMappingLocal
        /// it does not check that the file exists, so a missing, unreadable or malformed file
        /// returns null. RemoveDeploymentMappingLocal treats that null as failure, and
        /// SaveDeploymentMappingLocal treats it as an empty list.
        /// </summary>
        private List<DeploymentMappingDto> LoadDeploymentMappingListLocal()
        {
            List<DeploymentMappingDto> deploymentMappingListLocal = new List<DeploymentMappingDto>();

            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(List<DeploymentMappingDto>));
                StreamReader reader = new StreamReader(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
                deploymentMappingListLocal = (List<DeploymentMappingDto>)mySerializer.Deserialize(reader);

                reader.Close();
                reader.Dispose();

            }
            catch (Exception ex)
            {
                _logger.LogError($"LoadDeploymentMappingLocal: {ex}");
                return null;
            }

           return deploymentMappingListLocal;
        }

        /// <summary>
        /// Runs one decrypted script either in a user session or in-process and reports its outcome
        /// as device tickets. Returns false when decryption fails or yields blank text (no ticket
        /// sent), or when the user-session process cannot be started. Also returns false when a BSI
        /// return type yields nothing parsable, or when an exception is caught. Every other path
        /// returns true, whatever return code the script gave.
        /// </summary>
        public async Task<bool> RunPowershellScript(byte[] scriptFile, DeploymentDataSettingDto? settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall)
        {
            List<DeploymentDataSettingParameterDto> settings = null;

            if (settingDto != null)
            {
                // isDeinstall picks the uninstall parameter JSON, otherwise the install JSON. Each
                // is a JSON list of parameter objects, and null or empty JSON leaves an empty
                // list. This parse is outside the try blocks below, so malformed JSON throws to
                // the caller.
                if(isDeinstall)
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettingsUninstall))
                    {
                        settings = JsonConvert.DeserializeObject<List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettingsUninstall);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(settingDto?.ParamenterSettings))
                    {
                        settings = JsonConvert.DeserializeObject<List<DeploymentDataSettingParameterDto>>(settingDto.ParamenterSettings);
                    }
                }
            }

            if (settings == null)
            {
                settings = new List<DeploymentDataSettingParameterDto>();
            }

            string scriptStringDecrypted = "";

            var currentOs = GlobalData.CurrentOS;

            try
            {
                // A decryption failure is only logged and returns false; no ticket is sent for it.
                scriptStringDecrypted = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.DecryptKey(scriptFile, "AgentDeviceKey");
            }
            catch (Exception ex)
            {
                _logger.LogError($"RunPowershellScript Decrypt:{ex}");
                return false;
            }
           
            // Blank decrypted text also ends the run with false and no ticket.
            if (string.IsNullOrWhiteSpace(scriptStringDecrypted))
            {
                return false;
            }

            try
            {
                // In a user session the script is not run by this method. It is written to a file,
                // a process is started through the user-session controller, and this method then
                // waits for GlobalData.PowerShellUserSessionResult to become non-null.
                if (inUserSession)
                {
                    string scriptPath = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "transferScript.txt");

                    // The decrypted script is written as plain text to transferScript.txt in the
                    // deployments folder, replacing any earlier file.
                    System.IO.File.WriteAllText(scriptPath, scriptStringDecrypted);

                    _logger.LogInformation($"POWERSHELL IN USER SESSION: 2");

                    bool psExecuted = false;

                    // With settings, the raw parameter JSON (uninstall or install, chosen by
                    // isDeinstall) is passed through Base64Encode into the process argument.
                    // Without settings the argument is "-RunPowerShell noparams".
                    if (settingDto != null)
                    {
                        _logger.LogInformation($"POWERSHELL IN USER SESSION: 3");

                        if (settings != null)
                        {
                            if (isDeinstall)
                            {
                                string paramaterString = settingDto.ParamenterSettingsUninstall;

                                _logger.LogInformation($"USERSESSION UninstallparamaterString: {paramaterString}");

                                psExecuted = GlobalData.UserSessionController.StartUserSessionProccess($"-RunPowerShell \"{DeploymentControllerStaticHelper.Base64Encode(paramaterString)}\"");
                            }
                            else
                            {
                                _logger.LogInformation($"POWERSHELL IN USER SESSION: 5");

                                string paramaterString = settingDto.ParamenterSettings;

                                _logger.LogInformation($"USERSESSION paramaterString: {paramaterString}");

                                psExecuted = GlobalData.UserSessionController.StartUserSessionProccess($"-RunPowerShell \"{DeploymentControllerStaticHelper.Base64Encode(paramaterString)}\"");
                            }                            
                        }
                    }
                    else
                    {
                        _logger.LogInformation($"POWERSHELL IN USER SESSION: 6");

                        psExecuted = GlobalData.UserSessionController.StartUserSessionProccess("-RunPowerShell noparams");

                        _logger.LogInformation($"POWERSHELL IN USER SESSION: 7");
                    }

                    if (psExecuted)
                    {
                        // Polls every 5 seconds while the shared result is null. The counter
                        // starts at 0 and the loop stops once it exceeds 100, so waiting gives up
                        // after 101 delays, about 505 seconds.
                        int waitForResultCounter = 0;

                        do
                        {
                            await Task.Delay(5000);
                            waitForResultCounter++;
                            _logger.LogInformation($"WAITCOUNTER: {waitForResultCounter}");
                        }

                        while (GlobalData.PowerShellUserSessionResult == null && waitForResultCounter <= 100);
                    }

                    if (psExecuted)
                    {
                        // This one script name is replaced by a fixed display name used in the
                        // ticket titles below.
                        if(scriptName == "BM_Unattend")
                        {
                            scriptName = "Setup-Paket Erstellung";
                        }

                        // A result becomes a ticket named with its return code, marked Blocked
                        // when that code is nonzero. The shared result is then reset to null so
                        // the next user-session run does not read this one, and the method returns
                        // true.
                        if (GlobalData.PowerShellUserSessionResult != null)
                        {

                            _logger.LogInformation($"PowerShellUserSessionResult: {GlobalData.PowerShellUserSessionResult.ReturnCode} {GlobalData.PowerShellUserSessionResult.ReturnText}");

                            var deviceTicket = new CreateDeviceTicketDto
                            {
                                AccessState = AccessType.Nothing,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                Name = $"{scriptName} ReturnCode: {GlobalData.PowerShellUserSessionResult.ReturnCode}",
                                HardwareId = GlobalData.DeviceId,
                                Description = GlobalData.PowerShellUserSessionResult.ReturnText
                            };

                            if (GlobalData.PowerShellUserSessionResult.ReturnCode != 0)
                            {
                                deviceTicket.CurrentState = CurrentTaskState.Blocked;
                            }

                            await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                            GlobalData.PowerShellUserSessionResult = null;
                            return true;
                        }
                        else
                        {
                            // When waiting ran out without a result, a Blocked ticket saying the
                            // script ran without a result is sent, and the method still returns
                            // true.
                            _logger.LogInformation($"PowerShellUserSessionResult == NULL");

                            var deviceTicket = new CreateDeviceTicketDto
                            {
                                AccessState = AccessType.Nothing,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                Name = scriptName + " wurde ausgeführt ohne Result.",
                                HardwareId = GlobalData.DeviceId,
                                Description = "",
                                CurrentState = CurrentTaskState.Blocked
                            };

                            await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                            return true;
                        }
                    }
                    else
                    {
                        // If the user-session process could not be started, a Blocked ticket is
                        // sent and the method returns false.
                        _logger.LogInformation($"psExecuted == false");

                        var deviceTicket = new CreateDeviceTicketDto
                        {
                            AccessState = AccessType.Nothing,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            ResellerId = GlobalData.ResellerId,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            Name = scriptName + " konnte nicht ausgeführt werden.",
                            HardwareId = GlobalData.DeviceId,
                            Description = "",
                            CurrentState = CurrentTaskState.Blocked
                        };

                        await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                        return false;
                    }
                }
                else
                {
                    // In-process, the decrypted script becomes a PSCommand. Each setting with a
                    // non-null Value is added as a named parameter, and settings with a null Value
                    // are skipped.
                    System.Management.Automation.PSCommand powerShellCommand = new System.Management.Automation.PSCommand();

                    powerShellCommand.AddScript(scriptStringDecrypted);

                    if (settings != null)
                    {
                        foreach (var p in settings)
                        {
                            if (p.Value != null)
                            {
                                // Type is tested for "string[]" before "string", because a
                                // "string[]" type also contains "string". An array value is split
                                // on commas and trimmed, so "a, b ,c" gives a, b and c; a blank
                                // value gives an empty array.
                                if (!string.IsNullOrWhiteSpace(p.Type) && p.Type.ToLower().Contains("string[]"))
                                {
                                    var values = !string.IsNullOrWhiteSpace(p.Value) ? p.Value.Split(',').Select(v => v.Trim()).ToArray() : new string[] { };

                                    powerShellCommand.AddParameter(p.Name, values);
                                }
                                else if (!string.IsNullOrWhiteSpace(p.Type) && p.Type.ToLower().Contains("string"))
                                {
                                    powerShellCommand.AddParameter(p.Name, p.Value);
                                }
                                else
                                {
                                    // When the type is blank or names neither string form, the
                                    // value decides. A value containing "true" in any case becomes
                                    // true, otherwise one containing "false" becomes false, and
                                    // anything else is passed as a string.
                                    if (p.Value.ToLower().Contains("true"))
                                    {
                                        powerShellCommand.AddParameter(p.Name, true);
                                    }
                                    else if (p.Value.ToLower().Contains("false"))
                                    {
                                        powerShellCommand.AddParameter(p.Name, false);
                                    }
                                    else
                                    {
                                        powerShellCommand.AddParameter(p.Name, p.Value);
                                    }
                                }
                            }
                        }
                    }

                    // The command runs through the shared PowerShellTaskRunner instance, and its
                    // output objects are read below according to ReturnValueType.
                    System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject> psResult = await PowerShellTaskRunner.Instance.RunCommandAsync(powerShellCommand);

                    DeploymentControllerHelper.ReturnInfo? returnInfo;

                    switch (ReturnValueType)
                    {
                        // None and any unlisted value share this branch. Each output that is a
                        // Hashtable may set ReturnCode and ReturnString, and a later one
                        // overwrites an earlier one. ReturnCode is unboxed to int, so a value of
                        // another type throws into the catch below.
                        case DeploymentScriptReturnValueType.None:
                        default:
                            returnInfo = new DeploymentControllerHelper.ReturnInfo();

                            foreach (var item in psResult)
                            {
                                if (item.ImmediateBaseObject is Hashtable hashTable)
                                {
                                    if (hashTable.ContainsKey("ReturnCode"))
                                    {
                                        returnInfo.ReturnCode = (int)hashTable["ReturnCode"];
                                    }

                                    if (hashTable.ContainsKey("ReturnString"))
                                    {
                                        returnInfo.ReturnText = (string)hashTable["ReturnString"];
                                    }
                                }
                            }

                            _logger.LogInformation($"RunPowershellScript ReturnCode: {returnInfo.ReturnCode} ReturnText: {returnInfo.ReturnText}");

                            // A nonzero code sends a ticket carrying the code and the returned
                            // text; otherwise a plain "ReturnCode: 0" ticket is sent. Both paths
                            // return true.
                            if (returnInfo != null && returnInfo.ReturnCode != 0)
                            {
                                var deviceTicket = new CreateDeviceTicketDto
                                {
                                    AccessState = AccessType.Nothing,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                    Name = $"{scriptName} ReturnCode: {returnInfo.ReturnCode}",
                                    HardwareId = GlobalData.DeviceId,
                                    Description = returnInfo.ReturnText
                                };

                                await GlobalData.Connection.SendDeviceTicket(deviceTicket);

                                return true;
                            }
                            else
                            {
                                var deviceTicket = new CreateDeviceTicketDto
                                {
                                    AccessState = AccessType.Nothing,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                    Name = scriptName + " ReturnCode: 0",
                                    HardwareId = GlobalData.DeviceId,
                                    Description = ""
                                };

                                await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                                return true;
                            }
                        // The first string output that looks like a JSON object and parses to a
                        // BSIReturnElement is used; parse errors are logged and the search goes
                        // on.
                        case DeploymentScriptReturnValueType.BSIElement:
                            //BSI Nachricht auslesen
                            BSIReturnElement? bsiReturnInfo = null;

                            foreach (var item in psResult)
                            {
                                if (item.ImmediateBaseObject is string itemString && !string.IsNullOrWhiteSpace(itemString) && itemString.StartsWith("{") && itemString.EndsWith("}"))
                                {
                                    try
                                    {
                                        var returnInfoBsiTemp = JsonConvert.DeserializeObject<BSIReturnElement>(itemString);

                                        if (returnInfoBsiTemp != null)
                                        {
                                            bsiReturnInfo = returnInfoBsiTemp;
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"RunPowershellScript BSIReturnElement Parse :{ex.Message}");
                                    }
                                }
                            }

                            // One ticket is sent, named from the element's module, id and return
                            // code, with its trace lines joined by newlines as the description.
                            // Without a parsed element the switch breaks and the method returns
                            // false.
                            if (bsiReturnInfo != null)
                            {
                                var deviceTicket = new CreateDeviceTicketDto
                                {
                                    AccessState = AccessType.Nothing,
                                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                    ResellerId = GlobalData.ResellerId,
                                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                    Name = $"{bsiReturnInfo.ReturnString.Module} | {bsiReturnInfo.ReturnString.Id}  ReturnCode: {bsiReturnInfo.ReturnCode}",
                                    HardwareId = GlobalData.DeviceId,
                                    Description = string.Join("\n", bsiReturnInfo.ReturnTrace)
                                };

                                await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                                return true;
                            }
                            break;
                        // Unlike BSIElement, a parsed but empty list does not stop the search, and
                        // the result is one ticket per list element.
                        case DeploymentScriptReturnValueType.BSIList:
                            List<BSIReturnElement> bsiReturnInfoList = new List<BSIReturnElement>();

                            foreach (var item in psResult)
                            {
                                // Only string output that is wrapped in brackets is treated as a
                                // JSON array and deserialized as a list; a failed parse is skipped.
                                if (item.ImmediateBaseObject is string itemString && !string.IsNullOrWhiteSpace(itemString) && itemString.StartsWith("[") && itemString.EndsWith("]"))
                                {
                                    try
                                    {
                                        var returnInfoBsiTemp = JsonConvert.DeserializeObject<List<BSIReturnElement>>(itemString);

                                        if (returnInfoBsiTemp != null && returnInfoBsiTemp.Any())
                                        {
                                            bsiReturnInfoList = returnInfoBsiTemp;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }

                            // Each element gets its own ticket, sent one after another. The method
                            // returns true only after all of them have been sent, and false when
                            // no list was found.
                            if (bsiReturnInfoList != null && bsiReturnInfoList.Any())
                            {
                                foreach (var item in bsiReturnInfoList)
                                {
                                    var deviceTicket = new CreateDeviceTicketDto
                                    {
                                        AccessState = AccessType.Nothing,
                                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                        ResellerId = GlobalData.ResellerId,
                                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                        Name = $"{item.ReturnString.Module} | {item.ReturnString.Id}  ReturnCode: {item.ReturnCode}",
                                        HardwareId = GlobalData.DeviceId,
                                        Description = string.Join("\n", item.ReturnTrace)
                                    };

                                    await GlobalData.Connection.SendDeviceTicket(deviceTicket);
                                }

                                return true;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the run, including one from sending a ticket above, is logged.
                // It is then reported as a ticket named after the script with the exception
                // message, and the method returns false.
                _logger.LogError($"RunPowershellScript {ex}");

                var deviceTicket = new CreateDeviceTicketDto
                {
                    AccessState = AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = scriptName ?? "",
                    HardwareId = GlobalData.DeviceId,
                    Description = ex.Message
                };

                await GlobalData.Connection.SendDeviceTicket(deviceTicket);
            }

            return false;
        }

        /// <summary>
        /// Creates a server ticket for the mapping held in _localTimedMapping and stores the
        /// returned TaskId in its DeploymentTicketId. CheckForTimedRollbackDeployments uses that id
        /// for the ticket state change. The id is only set in memory; this method does not write
        /// the mapping file. Failures, including a server call that throws, are only logged.
        /// </summary>
        public async Task CreateDeploymentTicket()
        {
            try
            {
                // The title comes from DeploymentConfig when it is set, otherwise from
                // DeploymentData.DataName. With neither, an empty string is passed to
                // GetTicketText.
                string configName = string.Empty;

                if (_localTimedMapping != null)
                {
                    if (_localTimedMapping.DeploymentData != null)
                    {
                        if (_localTimedMapping.DeploymentConfig != null)
                        {
                            configName = _localTimedMapping.DeploymentConfig;
                        }
                        else
                        {
                            configName = _localTimedMapping.DeploymentData.DataName;
                        }
                    }
                    else
                    {
                        if (_localTimedMapping.DeploymentConfig != null)
                        {
                            configName = _localTimedMapping.DeploymentConfig;
                        }
                    }
                }

                string ticketDescription = GetTicketText(configName);

                // The same text serves as both ticket title and description.
                var deviceTicket = new CreateDeviceTicketDto
                {
                    AccessState = AccessType.Nothing,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    Name = ticketDescription,
                    HardwareId = GlobalData.DeviceId,
                    Description = ticketDescription,
                    Annotation = _localTimedMapping.MappingID.ToString()
                };

                // The MappingID in the annotation ties the server ticket to this mapping. A null
                // reply leaves DeploymentTicketId unchanged.
                var ticket = await GlobalData.Connection.SendDeviceTicket(deviceTicket);

                if (ticket != null)
                {
                    _localTimedMapping.DeploymentTicketId = ticket.TaskId;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"CreateDeploymentTicket{ex}");
            }
        }

        /// <summary>
        /// Builds a ticket title from a config string: text from the first '#' on is dropped, and
        /// the rest is looked up as a resource key. For example, "PowerShell@Cleanup#2" becomes
        /// "PowerShell@Cleanup". If that key has a resource text, the result is "PowerShell | "
        /// plus that text; otherwise it is "PowerShell@Cleanup" itself, without the prefix.
        /// </summary>
        public string GetTicketText(string mapping)
        {
            string tempString = mapping;

            if (tempString.Contains('#'))
            {
                try
                {
                    tempString = tempString.Split('#')[0];
                }
                catch (Exception)
                {

                }
            }

            string prefix = string.Empty;
            if (tempString.Contains('@'))
            {
                try
                {
                    // The prefix is the part before the first '@' and is used only when a resource
                    // text is found.
                    prefix = tempString.Split('@')[0] + " | ";
                }
                catch (Exception)
                {

                }
            }

            // The lookup key is the whole string left after the '#' cut, '@' part included, not
            // just the name after '@'.
            string? outputString = welreTix.netcore.Properties.Resources.ResourceManager.GetString(tempString);
            if (outputString != null)
            {
                if (prefix != string.Empty)
                {
                    outputString = prefix + outputString;
                }
                return outputString;
            }
            else
            {
                return tempString;
            }
        }
    }
}
