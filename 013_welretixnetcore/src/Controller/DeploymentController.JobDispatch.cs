/*
 * Dispatches one deployment job to the device action its DeploymentTyp selects, then reports the
 * outcome to the server through GlobalData.Connection. The constructor creates the logger and the
 * deployment helper, and creates the firewall and Chocolatey controllers when they are missing.
 * DeployAsync runs exactly one switch section per job. A section reads its parameters from
 * job.RemoteAdress or job.Content, often as lines, acts on the device, sets the deployed flag, and
 * sends a ticket state, comment or device incident. Many of those sends are started without being
 * awaited, so DeployAsync can return before they finish.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.ManagementConsoleController;
using welreTix.netcore.Controller.RustDeskController.Models;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.Enums;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Controller;
using welreTix.netcore.Controller.ChocoManagementController;
using welreTix.netcore.Controller.DeploymentControllerHelper;
using welreTix.netcore.Controller.Information;
using welreTix.netcore.Data.Vault;

namespace welreTix.netcore.Controller
{
    public partial class DeploymentController
    {
        /// <summary>
        /// Prepares the per-instance logger and deployment helper, and makes sure a firewall
        /// controller and a Chocolatey controller exist before any job is dispatched.
        /// </summary>
        public DeploymentController(ILoggerService loggerService)
        {
            _logger = loggerService.CreateLogger<DeploymentController>();
            // The helper is built from the logger created on the line above, so these two lines
            // must stay in this order. Many sections later read the current ticket id or
            // deployment mapping through this helper, so it must be set before DeployAsync runs.
            deploymentHelper = CreateDeploymentHelper(_logger);

            //Always loaded, because there can only be one chocoController
            if (firewallController == null)
            {
                // Only a missing controller is created. An instance that is already present is
                // kept rather than replaced, the same guard the Chocolatey controller gets below.
                firewallController = new FirewallController(loggerService);
            }
            if (chocoController == null)
            {
                chocoController = new ChocoController(loggerService);
            }
        }
        /// <summary>
        /// How should process this job?
        /// </summary>
        public async Task DeployAsync(DeploymentDataDto job, IProgress<DoWorkDto> progress, CancellationToken ct)
        {
            // Cancellation is checked only once, here, before dispatch. After that the token
            // reaches only the sections that pass it on, so a cancel during a section that ignores
            // ct does not stop that section.
            ct.ThrowIfCancellationRequested();
            
            // Created on the first call and reused on later calls. The printer sections call
            // through it, so it must exist before the switch.
            _helperMethods ??= new HelperMethods(_logger);

            // Each job runs exactly one section. Variables declared directly in a section share
            // the scope of the whole switch block. That is why later sections assign
            // windowsUpdateController and result without declaring them, and why moving or
            // removing the declaring section breaks them.
            switch (job.DeploymentTyp) {
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.SecurityScan:
                    // The scan helpers set the deployed flag, stop the ticket and clear the
                    // current deployment inside their own result handlers, not in this section.
                    await RunSecurityScanFromSecurePointAntivirusProAsync(ct);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsSecurityFastScan:
                    await RunWindowsSecurityFastScanAsync(ct);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsSecurityFullScan:
                    await RunWindowsSecurityFullScanAsync(ct);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsSecurityUpdate: 
                    // This call gets no cancellation token, so only the check at the top of
                    // DeployAsync applies to it.
                    await RunWindowsSecurityUpdateAsync();
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsFeatureUpdate: 
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.SystemBackup: 
                    RunSystemBackup(); break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsUpdateCheck:
                    // The update check and update install sections are the only ones that receive
                    // the progress reporter, and they also get the whole job.
                    await RunWindowsUpdateCheckAsync(ct, progress,job); break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsUpdateInstall:
                    await RunWindowsUpdateInstallAsync(ct, progress,job); break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsUpdateDelay:
                    // RemoteAdress is split on Environment.NewLine: index 0 holds the update GUID,
                    // 1 its name, 2 its description and 3 an optional comment. Fewer than three
                    // lines, or a non-GUID first line, throws before the delay. A missing index 3
                    // throws only after the delay and the deployed flag, so no comment or ticket
                    // change is sent. Example: a GUID line, "KB1", "Fix" and a trailing line break
                    // split into four entries, the last one empty, so no comment goes out.
                    var updateUrlSplit = job.RemoteAdress.Split(Environment.NewLine);
                    WindowsUpdateDelayData windowsUpdateDelayData;
                    WindowsUpdateController windowsUpdateController = new WindowsUpdateController(_logger);
                        // LastDelayDate takes the current UTC time, so it records the moment this
                        // delay was requested on the device.
                        windowsUpdateDelayData = new WindowsUpdateDelayData()
                        {
                            UpdateName = updateUrlSplit[1],
                            UpdateDescription = updateUrlSplit[2],
                            UpdateId = Guid.Parse(updateUrlSplit[0]),
                            LastDelayDate = DateTime.UtcNow
                        };
                        await windowsUpdateController.DelayUpdatesAsync(windowsUpdateDelayData);
                    
                    _logger.LogInformation($"Update {windowsUpdateDelayData.UpdateName} has been delayed for 3 days");
                    // The flag is set only after DelayUpdatesAsync returns. An exception from that
                    // call skips the flag and everything after it.
                    SetIsDeployed(true);

                    var sendComment = updateUrlSplit[3];
                    // Only a non-empty index 3 becomes a ticket comment. The comment is tied to
                    // job.CurrentTaskId.
                    if (!string.IsNullOrEmpty(sendComment))
                    {
                        CreateCommentDto createCommentDto = new CreateCommentDto()
                        {
                            Content = sendComment,
                            ReferenceId = job.CurrentTaskId,
                        };
                        // Awaited, so the comment is sent before the state change below is
                        // started.
                        await GlobalData.Connection.SendTicketComment(createCommentDto);
                    }
                    
                    
                    // The state change targets the helper's current deployment ticket id, not
                    // job.CurrentTaskId as the comment does, and moves that ticket to Stopped.
                    ChanceDeviceTicketStateModel changeTicketState =
                        new ChanceDeviceTicketStateModel()
                        {
                            TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                            ChangedTaskState = ChangedTicketState.Stopped,
                            Comment = string.Empty,
                        };
                    // StartNew with an async lambda returns a task that wraps the inner task.
                    // Discarding it means the state change runs in the background: DeployAsync
                    // neither waits for it nor sees it fail. The same pattern recurs in the
                    // sections below.
                    _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketState, default));
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsUpdateIgnore:
                    
                    
                    // Same line layout as the delay section: GUID, name, description, then the
                    // comment at index 3. No date is recorded for an ignore.
                    var updateUrlSplitv2 = job.RemoteAdress.Split(Environment.NewLine);
                    var windowsUpdateIgnoreData = new WindowsUpdateIgnoreData()
                    {
                        UpdateName = updateUrlSplitv2[1],
                        UpdateDescription = updateUrlSplitv2[2],
                        UpdateId = Guid.Parse(updateUrlSplitv2[0]),
                    };
                    // Reassigns the variable declared in the delay section, still with a new
                    // controller for this job.
                    windowsUpdateController = new WindowsUpdateController(_logger);
                    await windowsUpdateController.IngoreUpdatesAsync(windowsUpdateIgnoreData);
                    _logger.LogInformation($"Update {windowsUpdateIgnoreData.UpdateName} has been ignored");
                    SetIsDeployed(true);

                    var sendComment2 = updateUrlSplitv2[3];
                    if (!string.IsNullOrEmpty(sendComment2))
                    {
                        CreateCommentDto createCommentDto = new CreateCommentDto()
                        {
                            Content = sendComment2,
                            ReferenceId = job.CurrentTaskId,
                        };
                        await GlobalData.Connection.SendTicketComment(createCommentDto);
                    }
                    
                    
                    // An ignored update moves the ticket to NotApproved, whereas a delayed update
                    // moves it to Stopped.
                    ChanceDeviceTicketStateModel changeTicketState2 =
                        new ChanceDeviceTicketStateModel()
                        {
                            TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                            ChangedTaskState = ChangedTicketState.NotApproved,
                            Comment = string.Empty,
                        };
                    _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketState2, default));
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.WindowsUpdateRestart:
                    // The whole RemoteAdress, unsplit, is used as the update name. RestartUpdate
                    // is not awaited, and this section sets neither the deployed flag nor a ticket
                    // state.
                    windowsUpdateController = new WindowsUpdateController(_logger);
                    var restartUpdateData = new WindowsUpdateRestartData()
                    {
                        UpdateName = job.RemoteAdress,
                    };
                    _ = windowsUpdateController.RestartUpdate(restartUpdateData);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.StartServices:
                    // Fetches the services configured for enabled startup. When the server returns
                    // null, nothing is started and no incident is sent, but the ticket is still
                    // moved to Stopped below.
                    var startServices = await GlobalData.Connection.GetStartServices(ServiceStartup.Enable);
                    if (startServices != null)
                    {
                        var serviceSucess = ServiceController.StartServicesFromSettings(startServices);
                        
                        // The flag is set as soon as the start attempt returns, whatever the
                        // per-service results are.
                        SetIsDeployed(true);
                        var serviceString = string.Empty;
                        // The report is built from the two lists in four cases: only successes,
                        // both, only failures, or neither, which gives an empty string. Example:
                        // successful [A, B] and failed [C] give "[Erfolgreiche
                        // Dienste]\nA\nB\n\n[Fehlgeschlagene Dienste]\nC".
                        if (!serviceSucess.FailedServices.Any() && serviceSucess.SuccessfulServices.Any())
                        {
                            serviceString =  "[Erfolgreiche Dienste]\n" + string.Join("\n", serviceSucess.SuccessfulServices);

                        }
                        else if (serviceSucess.FailedServices.Any() && serviceSucess.SuccessfulServices.Any())
                        {
                            serviceString =  "[Erfolgreiche Dienste]\n" + string.Join("\n", serviceSucess.SuccessfulServices) + "\n\n[Fehlgeschlagene Dienste]\n" + string.Join("\n", serviceSucess.FailedServices);
                        }
                        else if (serviceSucess.FailedServices.Any())
                        {
                            serviceString =  "[Fehlgeschlagene Dienste]\n" + string.Join("\n", serviceSucess.FailedServices);
                        }
                        else
                        {
                            serviceString =  "";
                        }
                        
                        var startServiceDescription = "Start Dienst ausgeführt:" + Environment.NewLine + serviceString;

                        // In this section RemoteAdress holds only the technician's comment, not a
                        // list of lines, and it is appended whole under the "Kommentar:" heading.
                        var sendCommentVA = job.RemoteAdress;
                        if (!string.IsNullOrEmpty(sendCommentVA))
                        {
                            startServiceDescription += Environment.NewLine + Environment.NewLine + "Kommentar:" +
                                                       Environment.NewLine + sendCommentVA;
                        }
                        
                        
                        string incidentCommentText =
                            startServiceDescription;
                        // The incident is sent without await, so whether it arrived is not checked
                        // before the ticket state change is started.
                        _ = GlobalData.Connection.SendDeviceIncident(
                            new CreateDeviceTicketDto
                            {
                                Name = "Incident Services start",
                                Description = incidentCommentText,
                                HardwareId = GlobalData.DeviceId,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                WarningType = "Services"
                            }, TicketCustomNotificationType.ServiceStart);
                    }
                    
                    ChanceDeviceTicketStateModel changeTicketStateStart =
                        new ChanceDeviceTicketStateModel()
                        {
                            TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                            ChangedTaskState = ChangedTicketState.Stopped,
                            Comment = string.Empty,
                        };
                    _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketStateStart, default));
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.StopServices:
                    // Same flow as starting services, but with the disable list and the stop call.
                    // The report has only three cases here: with neither successes nor failures,
                    // the final else still writes the failed-services heading over an empty list.
                    var stopServices = await GlobalData.Connection.GetStartServices(ServiceStartup.Disable);
                    if (stopServices != null)
                    {
                        var serviceSucess = ServiceController.StopServiceueFromSettings(stopServices);
                        
                        SetIsDeployed(true);
                        var serviceString = string.Empty;
                        if (!serviceSucess.FailedServices.Any() && serviceSucess.SuccessfulServices.Any())
                        {
                            serviceString =  "[Erfolgreiche Dienste]\n" + string.Join("\n", serviceSucess.SuccessfulServices);

                        }
                        else if (serviceSucess.FailedServices.Any() && serviceSucess.SuccessfulServices.Any())
                        {
                            serviceString =  "[Erfolgreiche Dienste]\n" + string.Join("\n", serviceSucess.SuccessfulServices) + "\n\n[Fehlgeschlagene Dienste]\n" + string.Join("\n", serviceSucess.FailedServices);
                        }
                        else
                        {
                            serviceString =  "[Fehlgeschlagene Dienste]\n" + string.Join("\n", serviceSucess.FailedServices);
                        }
                        
                        var startServiceDescription = "Stop Dienst ausgeführt:" + Environment.NewLine + serviceString;

                        var sendCommentVA = job.RemoteAdress;
                        if (!string.IsNullOrEmpty(sendCommentVA))
                        {
                            startServiceDescription += Environment.NewLine + Environment.NewLine + "Kommentar:" +
                                                       Environment.NewLine + sendCommentVA;
                        }
                        
                        
                        string incidentCommentText =
                            startServiceDescription;
                        _ = GlobalData.Connection.SendDeviceIncident(
                            new CreateDeviceTicketDto
                            {
                                Name = "Incident Services start",
                                Description = incidentCommentText,
                                HardwareId = GlobalData.DeviceId,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                WarningType = "Services"
                            }, TicketCustomNotificationType.ServiceStart);
                    }
                    
                    // As with starting services, the ticket goes to Stopped even when the server
                    // returned no service list.
                    ChanceDeviceTicketStateModel changeTicketStateStop =
                        new ChanceDeviceTicketStateModel()
                        {
                            TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                            ChangedTaskState = ChangedTicketState.Stopped,
                            Comment = string.Empty,
                        };
                    _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketStateStop, default));
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.ChocoUninstall:
                    // Content holds one requested package name per line, split on
                    // Environment.NewLine.
                    var deploysContentUninstall = job.Content.Split(Environment.NewLine);
                    var successUninstall = false;
                    var failedUninstall = false;
                    List<ChocoPackage> foundPackagesUninstall;
                    // The plain path runs when ResellerId converts to an empty string, as a null
                    // nullable value does. Any other value takes the reseller path.
                    if (string.IsNullOrEmpty(job.ResellerId.ToString()))
                    {
                        // Resolves the requested names to package data, then runs the uninstaller
                        // once per resolved package in list order.
                        foundPackagesUninstall =
                            await chocoController.FindPackageDataFromChocoAsync(
                                ct, deploysContentUninstall);
                        
                        _logger.LogInformation("Choco found");
                        foreach (var foundPackage in foundPackagesUninstall)
                        {
                            // successUninstall holds this package's own result for its log line and
                            // failedUninstall keeps any failed run. An empty package list leaves it false.
                            successUninstall = await chocoController.ExecuteChocoUninstallerAsync(
                                foundPackage.PackageName,
                                ct);
                            // Example: uninstaller results true, false, true leave
                            // successUninstall true from the last run but failedUninstall true, so
                            // the combined check below yields false.
                            failedUninstall |= !successUninstall;
                            
                            if (successUninstall)
                            {
                                _logger.LogInformation(
                                    $"Choco uninstaller run sucessfull -> Package: {foundPackage.PackageName}");
                            }
                            else
                            {
                                _logger.LogInformation(
                                    $"Choco uninstaller run failed -> Package: {foundPackage.PackageName}");
                            }
                        }
                    }
                    else
                    {
                        // The compared list is replaced once reseller data arrives. If
                        // GetResellerData returns null, no uninstaller runs, the result stays
                        // false, and the report still lists these compared names.
                        foundPackagesUninstall = welreTix.netcore.Controller.ResellerSoftwareChoco.PackagesModel
                            .CompareWith(deploysContentUninstall, ManageConsole.ChocoPackagesDto.Packages);

                        Reseller reseller = await GlobalData.Connection.GetResellerData();
                        if (reseller != null)
                        {
                            foundPackagesUninstall =
                                await chocoController.FindPackageDataFromChocoAsync(
                                    ct, deploysContentUninstall, reseller);
                            _logger.LogInformation("Choco found");
                            foreach (var foundPackage in foundPackagesUninstall)
                            {
                                successUninstall =
                                    await chocoController.ExecuteChocoUninstallerAsync(
                                        foundPackage.PackageName,
                                        ct, reseller);
                                failedUninstall |= !successUninstall;
                                if (successUninstall)
                                {
                                    _logger.LogInformation(
                                        $"Choco uninstaller run sucessfull -> Package: {foundPackage.PackageName}");
                                }
                                else
                                {
                                    _logger.LogInformation(
                                        $"Choco uninstaller run failed -> Package: {foundPackage.PackageName}");
                                }
                            }
                        }
                    }

                    // The job succeeds only when every package run did.
                    successUninstall &= !failedUninstall;
                    _logger.LogInformation(successUninstall + " : 0");
                    _logger.LogInformation(deploymentHelper.GetCurrentDeploymentTicketId() + " : 0");
                    string chocoUninstallString = successUninstall
                               ? "Choco deinstallation erfolgreich"
                               : "Choco deinstallation fehlgeschlagen";
                    
                    //Comment for Ticket to TaskId By Deployment
                    // The comment stands on line 4 of RemoteAdress, as for ChocoInstall.
                    var sendCommentUninstall = job.RemoteAdress?.Split(Environment.NewLine).ElementAtOrDefault(4);
                    if (!string.IsNullOrEmpty(sendCommentUninstall))
                    {
                        chocoUninstallString += Environment.NewLine + sendCommentUninstall;
                    }
                    
                    // The state is sent only for a non-empty task id. The Finished or Error state
                    // id follows the job result.
                    if (!string.IsNullOrEmpty(job.CurrentTaskId.ToString()))
                    {
                        // Both checks are needed before a state is sent: the string test and a
                        // comparison with Guid.Empty.
                        if (job.CurrentTaskId != Guid.Empty)
                        {
                            var stateId = Guid.NewGuid();
                            var stateTyp = 0;
                            if (successUninstall == true)
                            {
                                stateId = Guid.Parse(TicketStatusCodes.Completed);
                                stateTyp = (int)TaskState.Finished;
                                // On success the helper's flag is set here, in addition to
                                // SetIsDeployed further down.
                                deploymentHelper.SetIsDeployed(true);
                            }
                            else
                            {
                                stateId = Guid.Parse(TicketStatusCodes.OnError);
                                stateTyp = (int)TaskState.Error;
                            }

                            // UserUpdate is a fixed literal GUID sent with every state from this
                            // section.
                            TicketStateData SucessTicketStateData = new TicketStateData()
                            {
                                TaskId = job.CurrentTaskId,
                                UserUpdate = new Guid("26E042E2-E8E2-44C7-B7A2-141B08BC2E59"),
                                Id = stateId,
                                TaskState = stateTyp,
                                Comment = string.Empty
                            };
                            
                            _ = Task.Factory.StartNew(async () =>
                                await GlobalData.Connection.SendTicketState(SucessTicketStateData)
                            );
                        }
                    }
                    
                    // This overwrites any earlier deployed flag with the job result.
                    SetIsDeployed(successUninstall);
                    
                    // chocoUninstallString goes only into the incident below, never into the
                    // ticket state. Example: packages a and b add two Environment.NewLine, then
                    // "\n\n[Erfolgreiche Pakete]\n\na\nb".
                    chocoUninstallString += Environment.NewLine + Environment.NewLine +  "\n\n[Erfolgreiche Pakete]\n" + "\n" + String.Join("\n", foundPackagesUninstall.Select(v => v.PackageName));
                    // The incident is built only while the connection reports connected. Otherwise
                    // the result text is dropped, and only the state send above, if any, reports
                    // the outcome.
                    if (GlobalData.Connection.IsConnected())
                    {
                        
                        //create device incident
                        CreateDeviceTicketDto dto = new CreateDeviceTicketDto()
                        {
                            Name = "Choco UnInstall Result",
                            Description = chocoUninstallString,
                            HardwareId = GlobalData.DeviceId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            ResellerId = GlobalData.ResellerId,
                            WarningType = "ChocoUnInstallResult"
                        };

                        _ = Task.Factory.StartNew(async () =>
                            await GlobalData.Connection.SendDeviceIncident(dto, TicketCustomNotificationType.Watcher));
                    }
                    
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.ChocoInstall:

                    // RemoteAdress is split into lines: index 4 holds the comment and index 7 the
                    // value passed to SendDevicePackageProcessTaskTask. Fewer than eight lines
                    // throws here, before any package is installed.
                    var deploysTasks = job.RemoteAdress.Split(Environment.NewLine);
                    // This report, with Successfull set to true, is started before any installer
                    // runs and is not awaited. The actual outcome is sent later through the ticket
                    // state and the package process result.
                    _ = Task.Factory.StartNew(async () =>
                        await GlobalData.Connection.SendDevicePackageProcessTaskTask(deploysTasks[7], new PackageProcessSaveDto(){Successfull = true}));
                    var deploysContent = job.Content.Split(Environment.NewLine);
                    var success = false;
                    var failed = false;
                    List<ChocoPackage> foundPackages;
                    // Same two paths as the uninstall section, calling the installer instead of
                    // the uninstaller.
                    if (string.IsNullOrEmpty(job.ResellerId.ToString()))
                    {
                        foundPackages =
                            await chocoController.FindPackageDataFromChocoAsync(
                                ct, deploysContent);
                        _logger.LogInformation("Choco found");
                        foreach (var foundPackage in foundPackages)
                        {
                            // success holds this package's own result for its log line and failed
                            // keeps any failed run. An empty package list leaves it false.
                            success = await chocoController.ExecuteChocoInstallerAsync(
                                foundPackage.PackageName,
                                ct);
                            failed |= !success;
                            
                            if (success)
                            {
                                _logger.LogInformation(
                                    $"Choco installer run sucessfull -> Package: {foundPackage.PackageName}");
                            }
                            else
                            {
                                _logger.LogInformation(
                                    $"Choco installer run failed -> Package: {foundPackage.PackageName}");
                            }
                        }
                    }
                    else
                    {
                        // The compared list is replaced once reseller data arrives. If
                        // GetResellerData returns null, no installer runs, success stays false,
                        // and the compared names are still reported.
                        foundPackages = welreTix.netcore.Controller.ResellerSoftwareChoco.PackagesModel
                            .CompareWith(deploysContent, ManageConsole.ChocoPackagesDto.Packages);
                        
                        Reseller reseller = await GlobalData.Connection.GetResellerData();
                        if (reseller != null)
                        {
                            foundPackages =
                                await chocoController.FindPackageDataFromChocoAsync(
                                    ct, deploysContent, reseller);
                            _logger.LogInformation("Choco found");
                            foreach (var foundPackage in foundPackages)
                            {
                                success =
                                    await chocoController.ExecuteChocoInstallerAsync(
                                        foundPackage.PackageName,
                                        ct, reseller);
                                failed |= !success;
                                if (success)
                                {
                                    _logger.LogInformation(
                                        $"Choco installer run sucessfull -> Package: {foundPackage.PackageName}");
                                }
                                else
                                {
                                    _logger.LogInformation(
                                        $"Choco installer run failed -> Package: {foundPackage.PackageName}");
                                }
                            }
                        }
                    }

                    // The job succeeds only when every package run did.
                    success &= !failed;
                    // Example: installer results false, true leave success true from the last run
                    // and failed true, so the combined value is false.
                    _logger.LogInformation(success + " : 0");
                    _logger.LogInformation(deploymentHelper.GetCurrentDeploymentTicketId() + " : 0");
                    // Both headings end with a line break, so an appended comment is separated
                    // from the heading by a blank line.
                    string chocoInstallString = success
                               ? "Choco Installation erfolgreich" + Environment.NewLine
                               : "Choco Installation fehlgeschlagen" + Environment.NewLine;
                    
                    //Comment for Ticket to TaskId By Deployment
                     var sendComments = deploysTasks[4];
                    // sendComments is also copied into the process result's Comment below, even
                    // when it is empty.
                    if (!string.IsNullOrEmpty(sendComments))
                    {
                        chocoInstallString += Environment.NewLine + sendComments;
                    }
                    
                    if (!string.IsNullOrEmpty(job.CurrentTaskId.ToString()))
                    {
                        if (job.CurrentTaskId != Guid.Empty)
                        {
                            var stateId = Guid.NewGuid();
                            var stateTyp = 0;
                            if (success == true)
                            {
                                stateId = Guid.Parse(TicketStatusCodes.Completed);
                                stateTyp = (int)TaskState.Finished;
                                // On success the helper's flag is set here, before SetIsDeployed
                                // applies the combined result further down.
                                deploymentHelper.SetIsDeployed(true);
                            }
                            else
                            {
                                stateId = Guid.Parse(TicketStatusCodes.OnError);
                                stateTyp = (int)TaskState.Error;
                            }

                            TicketStateData SucessTicketStateData = new TicketStateData()
                            {
                                TaskId = job.CurrentTaskId,
                                UserUpdate = new Guid("26E042E2-E8E2-44C7-B7A2-141B08BC2E59"),
                                Id = stateId,
                                TaskState = stateTyp,
                                Comment = string.Empty
                            };
                            
                            // This first state send runs in the background. When connected, a
                            // second, awaited send with the same status follows below, and only
                            // the result of that second send decides between incident and process
                            // result.
                            _ = Task.Factory.StartNew(async () =>
                                await GlobalData.Connection.SendTicketState(SucessTicketStateData)
                            );
                        }
                    }
                    
                    // The flag follows the combined result and overrides the helper flag set on
                    // success above.
                    SetIsDeployed(success);
                    
                    chocoInstallString +=  Environment.NewLine + Environment.NewLine +  "\n\n[Erfolgreiche Pakete]\n" + "\n" + String.Join("\n", foundPackages.Select(v => v.PackageName));
                    
                    // Runs only while connected. When not connected, no process result or incident
                    // is sent, but the current deployment is still cleared at the end of the
                    // section.
                    if (GlobalData.Connection.IsConnected()) {
                        var processSave = new PackageProcessSaveDto()
                        {
                            PackageName = foundPackages.Select(v => v.PackageName).ToList(),
                            Successfull = success,
                            Comment = sendComments
                        };
                        
                        bool SendTicketOk=false;
                        // With a task id, the state is sent again and awaited, this time with a
                        // fresh UserUpdate GUID. Without a task id, SendTicketOk stays false.
                        if (job.CurrentTaskId != null && !job.CurrentTaskId.Equals(Guid.Empty))
                        {
                            processSave.TaskId = job.CurrentTaskId;   
                            //update ticket status
                            SendTicketOk = await GlobalData.Connection.SendTicketState(new TicketStateData()
                            {
                                TaskId = job.CurrentTaskId,
                                UserUpdate = Guid.NewGuid(),
                                Id = success ? Guid.Parse(TicketStatusCodes.Completed) : Guid.Parse(TicketStatusCodes.OnError),
                                TaskState = success ? (int)TaskState.Finished : (int)TaskState.Error,
                                Comment = string.Empty
                            });
                        }
                        else
                        {
                            //durch Task processing werden die Tickets nicht verändert
                        }
                        
                        // A false SendTicketOk, caused by a missing task id or a false return from
                        // the send, reports through a device incident instead. A true value sends
                        // the package process result, tagged with CreateDeviceTicket.
                        if (SendTicketOk == false)
                        {
                            //create device incident
                            CreateDeviceTicketDto dto = new CreateDeviceTicketDto()
                            {
                                Name = "Choco Install Result",
                                Description = chocoInstallString,
                                HardwareId = GlobalData.DeviceId,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                WarningType = "ChocoInstallResult"
                            };

                            _ = Task.Factory.StartNew(async () =>
                                await GlobalData.Connection.SendDeviceIncident(dto, TicketCustomNotificationType.Watcher));
                        }
                        else
                        {
                            processSave.Task = KnownTaskNames.CreateDeviceTicket;
                            await GlobalData.Connection.SendDevicePackageProcessTaskResult(processSave);
                        }
                    }

                    
                    // Cleared on every path that reaches this point, connected or not, once
                    // reporting is done.
                    deploymentHelper.SetCurrentDeployment(null);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.ProcessStop:
                    // RemoteAdress is split into lines: index 3 holds the process name and index 5
                    // an optional comment. Splitting index 3 again on the same separator yields
                    // that line as a single entry. Fewer than six lines throws at the comment
                    // lookup, after the processes have already been killed.
                    var apps = job.RemoteAdress.Split(Environment.NewLine);
                    var processesToStop = apps[3].Split(Environment.NewLine);

                    string missingProcessesData = "";
                    string FoundProcesses = "";

                    foreach (var processName in processesToStop) {
                        // Each running instance is killed, then closure is awaited by name. A
                        // confirmed name is added to FoundProcesses once per instance, so two
                        // instances list it twice.
                        var foundProcesses = processHelper.GetChangedProcessList(processName);
                        if (foundProcesses.Count > 0) {
                            foreach (var foundProcess in foundProcesses) {
                                processHelper.KillProcessByProcess(foundProcess, processName);

                                if (await DeploymentControllerHelpers.EnsureProcessesIsClosed(processName))
                                {
                                    FoundProcesses = FoundProcesses + processName + Environment.NewLine;
                                  
                                    SetIsDeployed(true);
                                }
                                else
                                {
                                    // A name whose closure is not confirmed goes into
                                    // missingProcessesData, which decides the ticket outcome
                                    // below.
                                    missingProcessesData = missingProcessesData + processName + Environment.NewLine;
                                }
                            }
                        }
                        else {
                            // A name with no running instance counts as done, is reported with "
                            // no running", and still sets the flag.
                            FoundProcesses = FoundProcesses + processName + " no running" + Environment.NewLine;
                            SetIsDeployed(true);
                        }
                    }

                    var sendCommentP = apps[5];
                    if (!string.IsNullOrEmpty(sendCommentP))
                    {
                        // The comment is appended to FoundProcesses itself, so it lands inside the
                        // Anwendung(en) part of the incident text.
                        FoundProcesses += Environment.NewLine + Environment.NewLine + "Kommentar:" +
                                                   Environment.NewLine + sendCommentP;
                    }
                    
                    string incidentProcessStopText =
                        $"Die Anwendung wird von welreTix beendet, es wird eine neue Instanz geöffnet. Neuer Prozess hat einen neuen PID.{Environment.NewLine} Anwendung(en): {FoundProcesses}.{Environment.NewLine}Wenn Dateien nicht vollständig geschrieben oder bestimmte Dinge noch gespeichert werden müssen, dann beenden Sie die Anwendung bitte selbst und starten Sie den Rechner neu.";
                    // The incident is sent in every case, whatever the kill results were, and it
                    // is not awaited.
                    _ = GlobalData.Connection.SendDeviceIncident(
                        new CreateDeviceTicketDto
                        {
                            Name = "Applikation wird von welreTix geschlossen",
                            Description = incidentProcessStopText,
                            HardwareId = GlobalData.DeviceId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            ResellerId = GlobalData.ResellerId,
                            WarningType = "ProcessStop"
                        }, TicketCustomNotificationType.ProcessStop);
                
                    
                    
                    // missingProcessesData is passed as a single string, with names joined by line
                    // breaks, or empty when every kill was confirmed. A true result sets the flag
                    // and moves the ticket to NotApproved. A false result forwards the ticket to a
                    // technician with the names and any note.
                    if (await DeploymentControllerHelpers.EnsureProcessesIsClosed(missingProcessesData))
                    {
                        SetIsDeployed(true);
                        
                        
                        ChanceDeviceTicketStateModel changeTicketStateProcess =
                            new ChanceDeviceTicketStateModel()
                            {
                                TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                                ChangedTaskState = ChangedTicketState.NotApproved,
                                Comment = string.Empty,
                            };
                        _ = Task.Factory.StartNew(async () =>
                            await GlobalData.Connection.ChangeTicketState(changeTicketStateProcess, default));
                    }
                    else
                    {
                        var startCommentT = string.Empty;    
                        if (!string.IsNullOrEmpty(sendCommentP))
                        {
                            // Unlike the incident, the ticket comment carries the note under the
                            // heading "Anmerkung vom Techniker:".
                            startCommentT = Environment.NewLine + Environment.NewLine + "Anmerkung vom Techniker:" +
                                                   Environment.NewLine + sendCommentP;
                        }
                        ChanceDeviceTicketStateModel changeTicketStateProcess =
                            new ChanceDeviceTicketStateModel()
                            {
                                TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                                ChangedTaskState = ChangedTicketState.ForwardedToTechnician,
                                Comment =
                                    $"Prozess: '{missingProcessesData}' kann nicht abgeschlossen werden. Zugriff verweigert."+ startCommentT,
                            };
                        _ = Task.Factory.StartNew(async () =>
                            await GlobalData.Connection.ChangeTicketState(changeTicketStateProcess, default));
                    }

                    break;

                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.InstallPrinter:
                    // Content and RemoteAdress are passed through to the printer helper unchanged.
                    var result = await _helperMethods.CreatePrinterAsync(job.Content, job.RemoteAdress, ct);
                    _logger.LogInformation($"CreatePrinterAsync result: {result}");
                    // Marked deployed and the ticket stopped only when the helper succeeded; a
                    // failed install goes to Error.
                    SetIsDeployed(result);
                    
                    ChanceDeviceTicketStateModel changeTicketState3 =
                        new ChanceDeviceTicketStateModel()
                        {
                            TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                            ChangedTaskState = result ? ChangedTicketState.Stopped : ChangedTicketState.Error,
                            Comment = string.Empty,
                        };
                    _ = Task.Factory.StartNew(async () =>
                        await GlobalData.Connection.ChangeTicketState(changeTicketState3, default));

                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.RemovePrinter:
                    // result is the variable declared in the install section; only its value is
                    // replaced here.
                    result = await _helperMethods.RemovePrinterAsync(job.Content, job.RemoteAdress, ct);
                    _logger.LogInformation($"RemovePrinterAsync result: {result}");
                    
                    
                    bool incidentSuccsess = false;
                    
                    // On success an incident is sent and the ticket state is left unchanged. On
                    // failure the job is marked not deployed, so the pass reports and clears it,
                    // the ticket is forwarded to a technician and no incident is sent.
                    // A printer job carries no note line (Content is the name, RemoteAdress the
                    // address), so neither carries a technician's note.
                    if (result == true)
                    {
                        SetIsDeployed(true);
                            
                        string incidentCommentText =
                            $"Drucker Deinstallartion erfolgreich";
                        _ = GlobalData.Connection.SendDeviceIncident(
                            new CreateDeviceTicketDto
                            {
                                Name = "Drucker Deinstallation",
                                Description = incidentCommentText,
                                HardwareId = GlobalData.DeviceId,
                                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                                ResellerId = GlobalData.ResellerId,
                                WarningType = "RemovePrinter"
                            }, TicketCustomNotificationType.RemovedPrinter);
                    }
                    else
                    {
                        SetIsDeployed(false);
                        ChanceDeviceTicketStateModel changeTicketState4 =
                            new ChanceDeviceTicketStateModel()
                            {
                                TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                                ChangedTaskState = ChangedTicketState.ForwardedToTechnician,
                                Comment = string.Empty,
                            };
                        _ = Task.Factory.StartNew(async () =>
                            await GlobalData.Connection.ChangeTicketState(changeTicketState4, default));
                    }
                    
                    break; 
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.ApplyLicense:
                    
                    // Built before the mapping checks, but used only in the OcrDataResult below.
                    TicketIdDto ticketIdDto = new TicketIdDto()
                    {
                        TaskId = job.CurrentTaskId
                    };
                    
                    // Each of the three checks below leaves DeployAsync immediately with go set to
                    // false. The deployed flag and the current deployment are left as they were.
                    welreTix.netcore.Data.DeploymentMappingDto currentMapping = deploymentHelper.GetDeploymentMapping();
                    if (currentMapping == null)
                    {
                        _logger.LogInformation(
                            $"Entering ProcessDeploymentDataAsync: No currentMapping");
                        go = false;
                        return;
                    }

                    if (currentMapping.TaskId == null)
                    {
                        _logger.LogInformation(
                            $"No TaskId found");
                        go = false;
                        return;
                    }

                    // TaskId passes only when its string form parses as a GUID. The parsed value
                    // is used only for the log line.
                    if (!Guid.TryParse(currentMapping.TaskId.ToString(), out Guid tryParse))
                    {
                        _logger.LogInformation(
                            $"Unable to parse TaskId DeploymentMappingDto: {currentMapping.TaskId}");
                        go = false;
                        return;
                    }
                    
                    _logger.LogInformation(
                        $"Entering ProcessDeploymentDataAsync Correct TaskId: {tryParse}");

                    OcrEndData endData = new OcrEndData();
                    // Awaited, so device data is collected only after the PowerShell step has
                    // returned.
                    await HelperMethods.ExecutePowershellOcr(null,ct, endData);

                    DeviceInformationController deviceInformationController = new DeviceInformationController();
                    var deviceData = await deviceInformationController.GetDeviceInformation();
                    var deviceCheckSum = deviceInformationController.GetCheckSum();

                    // DeviceTyp is cast to DeviceType. TicketIdDto ties this result to
                    // job.CurrentTaskId, which the UpdateOCR section does not set.
                    OcrDataResult ocrDataResult = new OcrDataResult()
                    {
                        DeviceTyp = (DeviceType)deviceData.DeviceTyp,
                        DeviceManufacturer = deviceData.DeviceManufacturer,
                        DeviceModel = deviceData.DeviceModel,
                        DeviceSerialNumber = deviceData.DeviceSerialNumber,
                        DeviceCheckSum = deviceCheckSum,
                        TicketIdDto = ticketIdDto,
                    };

                    // The server's reply is passed to UpdateCustomerAssignedValues, which hands
                    // back a customer id through changedCustomerId.
                    OcrDataResult ocrReturnValues = await GlobalData.Connection.SendDeviceUsageLimitsUpdate(ocrDataResult, ct);
                    Guid? changedCustomerId = null;
                    
                    new ManageCustomerAssignedValues(_logger).UpdateCustomerAssignedValues(ocrReturnValues, out changedCustomerId);

                    // Cleared before the flag is set.
                    deploymentHelper.SetCurrentDeployment(null);

                    SetIsDeployed(true);
                    break;
                case welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.UpdateOCR:

                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                        true);

                    // Every later registry step goes through SOFTWARE\WOW6432Node under
                    // LocalMachine, opened for writing. The following checks call x64 directly, so
                    // this key must open.
                    Microsoft.Win32.RegistryKey x64 =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node", true);
                    // Creates the chain CommonOffice, BIPMigration, Clean2FAISI, 0 one level at a
                    // time. Each creation reopens its parent from LocalMachine, so the order must
                    // stay parent first; otherwise the parent lookup returns null.
                    if (x64?.OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice", false)?.Name
                            .Equals("\\Microsoft\\Office\\16.0\\CommonOffice") != true)
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node", true).CreateSubKey(
                            "\\Microsoft\\Office\\16.0\\CommonOffice");
                    }

                    if (x64.OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration", false)?.Name
                            .Equals("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration") != true)
                    {
                        Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("SOFTWARE\\WOW6432Node", true)
                            .OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice", true)
                            .CreateSubKey("BIPMigration");
                    }

                    if (x64.OpenSubKey(
                                "\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration\\Clean2FAISI",
                                true)?
                            .Name.Equals(
                                "\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration\\Clean2FAISI") != true)
                    {
                        Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("SOFTWARE\\WOW6432Node", true)
                            .OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration", true)
                            .CreateSubKey("Clean2FAISI");
                    }

                    if (x64.OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration\\Clean2FAISI\\0")
                            ?.Name
                            .Equals("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration\\Clean2FAISI\\0") != true)
                    {
                        Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("SOFTWARE\\WOW6432Node", true)
                            .OpenSubKey("\\Microsoft\\Office\\16.0\\CommonOffice\\BIPMigration\\Clean2FAISI", true)
                            .CreateSubKey("0");
                    }

                    x64.Close();

                    string peopleIdentity = null;
                    // The using block disposes the manager after peopleIdentity has been taken
                    // from the wrapper's DataString following the awaited call.
                    using (var peopleIdentityManager = new WindowsHelloPeopleIdentityManager())
                    {
                        var dataArray = new byte[] { 0 };
                        var userIdWrapper = new ByteArrayWrapper()
                        {
                            Data = dataArray
                        };
                        await peopleIdentityManager.GetOrCreatePeopleIdentity(userIdWrapper, null);
                        peopleIdentity = userIdWrapper.DataString;
                    }

                    ByteArrayWrapper rawDeviceIdWrapper = new ByteArrayWrapper();
                    // Fills the wrapper passed by ref. Its DataString becomes RawDeviceID below.
                    RawDeviceIdRetriever.GetRawDeviceId(ref rawDeviceIdWrapper);

                    NotifyResultRequest notifyResultRequest = new NotifyResultRequest();
                    // The two identifiers from the steps above go into the request's InHere part,
                    // which the PowerShell step then receives.
                    var inHereData = new NotifyResultRequestInHere()
                    {
                        PIID = peopleIdentity,
                        RawDeviceID = rawDeviceIdWrapper.DataString
                    };

                    notifyResultRequest.InHere = inHereData;

                    var endData2 = new OcrEndData();
                    // Unlike ApplyLicense, the PowerShell step here receives the filled request
                    // instead of null.
                    await HelperMethods.ExecutePowershellOcr(notifyResultRequest, ct, endData2);

                    DeviceInformationController deviceInformationController2 = new DeviceInformationController();
                    var deviceData2 = await deviceInformationController2.GetDeviceInformation();
                    var deviceCheckSum2 = deviceInformationController2.GetCheckSum();

                    // No TicketIdDto is set here, and the server's reply below is discarded, so
                    // customer-assigned values are not updated as they are in ApplyLicense.
                    OcrDataResult ocrDataResult2 = new OcrDataResult()
                    {
                        DeviceTyp = (DeviceType)deviceData2.DeviceTyp,
                        DeviceManufacturer = deviceData2.DeviceManufacturer,
                        DeviceModel = deviceData2.DeviceModel,
                        DeviceSerialNumber = deviceData2.DeviceSerialNumber,
                        DeviceCheckSum = deviceCheckSum2,
                    };

                    await GlobalData.Connection.SendDeviceUsageLimitsUpdate(ocrDataResult2, ct);

                    deploymentHelper.SetCurrentDeployment(null);

                    
                    SetIsDeployed(true);
                    break;
                default:
                    // Any other type does nothing: no flag, ticket or deployment change.
                    break;
            }

        }
    }
}
