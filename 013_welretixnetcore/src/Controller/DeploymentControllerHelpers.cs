/*
 * Runs antivirus scans for deployment jobs and reports their results, one scan through
 * SecurePointAntivirusProController's result callback and the Windows Defender fast and full scans
 * through WindowsSecurityController with a Progress<string> handler. None of the three methods
 * awaits anything itself; each result is handled in the handler passed to the scan. That handler
 * waits two seconds, marks the job deployed, stops the ticket, and updates the deployment mapping.
 * It then sends either an AntiVirus incident or a security scan ticket, and clears the current
 * deployment. A cancel during the pause only clears the current deployment.
 */
using System.ComponentModel;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.RustDeskController.Models;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.Enums;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Controller.ChocoManagementController;
using welreTix.netcore.Controller.DeploymentControllerHelper;

namespace welreTix.netcore.Controller;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Data.Enums;
using ManagementConsoleController;
using ResellerSoftwareChoco;
using welreTix.netcore.Controller;

public partial class DeploymentController
{
    /// <summary>
    /// Any scan result marks the job deployed; the text only chooses between incident and ticket. A
    /// result containing "VIRUS FOUND!" becomes an incident, matched case-sensitively as
    /// string.Contains does. Any other text is filed as a scan ticket.
    /// </summary>
    private async Task RunSecurityScanFromSecurePointAntivirusProAsync(CancellationToken ct) {
        new SecurePointAntivirusProController().CheckIsApplicationInstalled(async scanResult => {
            // Cancelling the token during this pause clears the current deployment and ends the
            // callback.
            try {
                await Task.Delay(2000, ct);
            } catch (OperationCanceledException) {
                deploymentHelper.SetCurrentDeployment(null);
                return;
            }
            _logger.LogInformation("SecurePointScan Result: " + scanResult);
            // Set before the ticket state and mapping update, so the flag is already true while
            // those requests run.
            deploymentHelper.SetIsDeployed(true);
            
            ChanceDeviceTicketStateModel changeTicketState =
                new ChanceDeviceTicketStateModel()
                {
                    TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                    ChangedTaskState = ChangedTicketState.Stopped,
                    Comment = string.Empty,
                };
            _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketState, default));
            
            // Awaited, unlike the state change above, so the mapping update finishes before the
            // incident or ticket is created. Its return value is only logged.
            _logger.LogInformation("SecurePointScan UpdateDeploymentMapping: " + await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, default).ConfigureAwait(true));
            
            bool isVirus = false;
            if (scanResult.Contains("VIRUS FOUND!")) {
                isVirus = true;
            }

            if (isVirus) {
                //create device incident
                CreateDeviceTicketDto dto = new CreateDeviceTicketDto() {
                    Name = "SecurePoint Scan Incident",
                    Description =
                        "Scan Result:\n\n" + scanResult + "\n\nEs sind weitere Benutzeraktionen auf dem Gerät notwendig.",
                    HardwareId = GlobalData.DeviceId,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    WarningType = "SecurePointScanIncident"
                };

                await GlobalData.Connection.SendDeviceIncident(dto, TicketCustomNotificationType.AntiVirus);
            } else {
                deploymentHelper.CreateSecurityScanTicket("Securepoint Antivirus Pro: Scan", scanResult);
            }

            // Runs after every read of the current ticket id and mapping in this handler.
            deploymentHelper.SetCurrentDeployment(null);
        });
    }
    
    // WindowsSecurityFastScan
    private async Task RunWindowsSecurityFastScanAsync(CancellationToken ct) {
        var productName = "Windows Defender";
        var typeContent = "FastScan";

        // Progress<T> calls the handler once per report the scan makes, posting to a
        // synchronization context captured here when there is one. The report text is not used;
        // the result is fetched with GetLastSecurityScanResult.
        _ = WindowsSecurityController.InitializeWindowsSecurityFastScan(new Progress<string>(async instResult => {

            try {
                await Task.Delay(2000, ct);
            } catch (OperationCanceledException) {
                deploymentHelper.SetCurrentDeployment(null);
                return;
            }
            
            // A null result logs an empty value, skips the incident, and files a ticket with empty
            // text.
            var installResultSecurity = WindowsSecurityController.GetLastSecurityScanResult();
            _logger.LogInformation("WindowsFastScan Result: " + installResultSecurity?.ToString());

            deploymentHelper.SetIsDeployed(true);

            ChanceDeviceTicketStateModel changeTicketState =
                new ChanceDeviceTicketStateModel()
                {
                    TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                    ChangedTaskState = ChangedTicketState.Stopped,
                    Comment = string.Empty,
                };
            _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketState, default));

            _logger.LogInformation("_updateController_WindowsFastScan UpdateDeploymentMapping: " + await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, default).ConfigureAwait(true));
            // An incident is sent only when ResultIncident is true. A false or missing flag files
            // the ticket with ResultInfo instead.
            if (installResultSecurity?.ResultIncident == true) {
                CreateDeviceTicketDto dto = new CreateDeviceTicketDto() {
                    Name = "Windows Defender FastScan Incident",
                    Description = "Scan Result:\n\n" + installResultSecurity.ResultInfo
                                                      + "\n\nEs sind weitere Benutzeraktionen auf dem Gerät notwendig.",
                    HardwareId = GlobalData.DeviceId,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    WarningType = "WindowsDefenderFastScanIncident"
                };

                await GlobalData.Connection.SendDeviceIncident(dto, TicketCustomNotificationType.AntiVirus);
            } else {
                deploymentHelper.CreateSecurityScanTicket(productName + ": " + typeContent, installResultSecurity?.ResultInfo ?? string.Empty);
            }

            deploymentHelper.SetCurrentDeployment(null);
        }));
    }

    // WindowsSecurityFullScan
    private async Task RunWindowsSecurityFullScanAsync(CancellationToken ct) {
        var productName = "Windows Defender";
        var typeContent = "FullScan";

        // Same flow as the fast scan, with the FullScan name, log text and warning type.
        _ = WindowsSecurityController.InitializeWindowsSecurityFullScan(new Progress<string>(async instResult => {
            try {
                await Task.Delay(2000, ct);
            } catch (OperationCanceledException) {
                deploymentHelper.SetCurrentDeployment(null);
                return;
            }

           

            var installResultSecurity = WindowsSecurityController.GetLastSecurityScanResult();
            _logger.LogInformation("WindowsFullScan Result: " + installResultSecurity?.ToString());

           

            deploymentHelper.SetIsDeployed(true);
            
            ChanceDeviceTicketStateModel changeTicketState =
                new ChanceDeviceTicketStateModel()
                {
                    TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                    ChangedTaskState = ChangedTicketState.Stopped,
                    Comment = string.Empty,
                };
            _ = Task.Factory.StartNew(async () => await GlobalData.Connection.ChangeTicketState(changeTicketState, default));
            
            _logger.LogInformation("_updateController_WindowsFullScan UpdateDeploymentMapping: " + await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, default).ConfigureAwait(true));
            if (installResultSecurity?.ResultIncident == true) {
                //create device incident
                CreateDeviceTicketDto dto = new CreateDeviceTicketDto() {
                    Name = "Windows Defender FullScan Incident",
                    Description = "Scan Result:\n\n" + installResultSecurity.ResultInfo
                                                      + "\n\nEs sind weitere Benutzeraktionen auf dem Gerät notwendig.",
                    HardwareId = GlobalData.DeviceId,
                    CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                    CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                    ResellerId = GlobalData.ResellerId,
                    WarningType = "WindowsDefenderFullScanIncident"
                };

                await GlobalData.Connection.SendDeviceIncident(dto, TicketCustomNotificationType.AntiVirus);
            } else {
                deploymentHelper.CreateSecurityScanTicket(productName + ": " + typeContent, installResultSecurity?.ResultInfo ?? string.Empty);
            }

            // Cleared last, after the ticket id and mapping of this job have been read.
            deploymentHelper.SetCurrentDeployment(null);
        }));
    }
}
