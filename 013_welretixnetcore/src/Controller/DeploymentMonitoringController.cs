/*
 * Enforces a list of monitored Windows settings, rewrites any that have drifted, and reports each
 * drift as a device incident ticket. HandleMonitoredDeployments walks the shared GlobalData list
 * and calls CheckMonitoredDeployment for each item. That check splits the "executor@script" config
 * string and calls the matching UsbDevicesController or RegistryPolicies check with the item's
 * IsDeinstall flag, then the matching setter if the check fails. A false result is logged and
 * triggers a background task that builds the ticket text with GetTicketText and sends it over
 * GlobalData.Connection. The loop does not wait for these sends to finish.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Controller.PoliciesHelper;
using welreTix.netcore.Data;
using welreTix.netcore.Data.ClientDto;
using welreTix.netcore.Properties;
using welreTix.netcore.WebAPI;
using System.Collections.Generic;
using welreTix.netcore.SocketInstance;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace welreTix.netcore.Controller
{
    public class DeploymentMonitoringController
    {

        /// <summary>
        /// Also handed to the WindowsOptionalFeaturesController and PowerManagementController
        /// created during checks.
        /// </summary>
        private readonly ILogger<object> _logger;

        public DeploymentMonitoringController(ILogger<object> logger)
        {
            _logger = logger;
        }

        public async Task HandleMonitoredDeployments()
        {
            // The empty list is stored back into GlobalData, so later callers share it and this
            // pass does nothing.
            if (GlobalData.MonitoredDeployments == null)
            {
                GlobalData.MonitoredDeployments = new List<DeploymentMappingDto>();
            }
            // Enumerates the shared list directly, so adding or removing items elsewhere during
            // the loop makes List enumeration throw InvalidOperationException.
            foreach (var dmitem in GlobalData.MonitoredDeployments)
            {
                var dmcheck = CheckMonitoredDeployment(dmitem);
                if (!dmcheck)
                {
                    _logger.LogInformation("CheckMonitoredDeployment: ALERT " + dmitem.DeploymentData.DataName);
                    // StartNew with an async lambda returns as soon as the lambda reaches its
                    // first await, and t is never awaited. The loop therefore moves to the next
                    // item at once, and errors from the send surface only inside that task.
                    var t = Task.Factory.StartNew(async () =>
                    {
                        // GlobalData.Connection is read when the task runs, not when the alert was
                        // raised.
                        ConnectionsMediator c = GlobalData.Connection;
                        // Missing customer or group ids are sent as Guid.Empty. For config
                        // "Windows@BlockCDROM" with a matching resource, the description starts
                        // "Windows | " followed by that resource text.
                        var tic = new CreateDeviceTicketDto()
                        {
                            HardwareId = GlobalData.DeviceId,
                            Name = "Deployment monitoring",
                            Description = GetTicketText(dmitem.DeploymentConfig) + " wurde geändert und wieder auf seinen ursprünglichen Wert zurückgesetzt!",
                            WarningType = "Deployment monitoring alert",
                            Impact = 5,
                            Priority = 5,
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                        };
                        await c.SendDeviceIncident(tic, TicketCustomNotificationType.Deployment);
                    });

                }

            }
        }

        /// <summary>
        /// Cuts the mapping at the first '#' and looks up the rest as a resource key, with the text
        /// before the first '@' as a prefix. For "Windows@HidePowerMenu#2" the key is
        /// "Windows@HidePowerMenu". If a resource is found the result is "Windows | " plus its
        /// text; if not, the result is "Windows@HidePowerMenu" with no prefix. A null mapping
        /// throws at Contains.
        /// </summary>
        private string GetTicketText(string mapping)
        {
            string tm = mapping;

            if (tm.Contains('#'))
            {
                try
                {
                    tm = tm.Split('#')[0];
                }
                catch (Exception)
                {
                }
            }
            string prefix = string.Empty;
            if (tm.Contains('@'))
            {
                try
                {
                    prefix = tm.Split('@')[0] + " | ";
                }
                catch (Exception)
                {
                }
            }
            // ResourceManager.GetString returns null when no resource has this key, which selects
            // the plain fallback below.
            string res = Resources.ResourceManager.GetString(tm);
            if (res != null)
            {
                if (prefix != string.Empty)
                {
                    res = prefix + res;
                }
                return res;
            }
            return tm;
        }

        /// <summary>
        /// Returns true when the deployment is in place or is not checked here. It returns false
        /// only after a drifted Windows setting has been rewritten. Other types, PowerShell and
        /// unknown scripts give true and so raise no alert.
        /// </summary>
        private bool CheckMonitoredDeployment(DeploymentMappingDto deploymentToCheck)
        {
            bool ret = true;
            switch (deploymentToCheck.Type)
            {
                case DeploymentMappingType.Script:

                    // "Windows@NoAutoUpdates" gives ["Windows", "NoAutoUpdates"]; any further '@'
                    // parts are ignored.
                    var dm = deploymentToCheck.DeploymentConfig.Split('@');
                    var scriptdata = deploymentToCheck.DeploymentData;
                    var scriptpath = dm[0];
                    // A config without '@' gives a single element and stays true.
                    if (dm.Length > 1)
                    {
                        var toExecute = dm[0];
                        var script = dm[1];
                        // Only the "Windows" executor is evaluated; "PowerShell" and any other
                        // executor leave ret true.
                        switch (toExecute)
                        {
                            case "PowerShell":
                                break;
                            case "Windows":
                                switch (script)
                                {
                                    // Each case below follows the same rule: check the state
                                    // expected for IsDeinstall, reapply it only on a mismatch, and
                                    // keep ret false so the caller still raises an alert after the
                                    // rewrite.
                                    case "BlockUSBSTOR":
                                        ret = UsbDevicesController.CheckBlockUSBSTOR(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            UsbDevicesController.BlockUSBSTOR(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "BlockCDROM":
                                        ret = UsbDevicesController.CheckBlockCDROM(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            UsbDevicesController.BlockCDROM(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "BlockFLOPPY":
                                        ret = UsbDevicesController.CheckBlockFLOPPY(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            UsbDevicesController.BlockFLOPPY(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "BlockALLREMOVEABLE":
                                        ret = UsbDevicesController.CheckBlockALLREMOVABLE(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            UsbDevicesController.BlockALLREMOVABLE(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "InfoCenter":
                                        ret = RegistryPolicies.CheckInfoCenterRegistry(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            RegistryPolicies.SetInfoCenterRegistry(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    // Activates the feature through PowerShell on every pass, then
                                    // forces ret to true, so this case never raises an alert.
                                    case "EdgeAPPG":
                                        WindowsOptionalFeaturesController wof = new WindowsOptionalFeaturesController(_logger);
                                        ret = wof.PowershellActivateFeature("Windows-Defender-ApplicationGuard");
                                        ret = true;
                                        break;
                                    case "HidePowerMenu":
                                        ret = RegistryPolicies.CheckHidePowerMenu(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            RegistryPolicies.HidePowerMenu(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "UpdateServiceHost":
                                        ret = RegistryPolicies.CheckCheckForUpdates(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            RegistryPolicies.SetCheckForUpdates(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    case "NoAutoUpdates":
                                        ret = RegistryPolicies.CheckDisableAutoUpdates(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            RegistryPolicies.SetDisableAutoUpdates(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    // Always yields true; no setting is checked.
                                    case "SetPowerTimeouts":
                                        var ps = new PowerManagementController(_logger);
                                        ret = true;
                                        break;
                                    // SetHibernate is enforced through the fast boot check and
                                    // setter.
                                    case "SetHibernate":
                                        ret = RegistryPolicies.CheckFastBoot(deploymentToCheck.IsDeinstall);
                                        if (ret == false)
                                        {
                                            RegistryPolicies.SetFastBoot(deploymentToCheck.IsDeinstall);
                                        }
                                        break;
                                    // Unknown Windows script names leave ret true.
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    break;
                // None of the non-script types is checked, so each of them returns true.
                case DeploymentMappingType.iDSPlayer:
                    break;
                case DeploymentMappingType.Office365:
                    break;
                case DeploymentMappingType.CloudBackup:
                    break;
                case DeploymentMappingType.Other:
                    break;
                case DeploymentMappingType.NotePad:
                    break;
                case DeploymentMappingType.WindowsPatch:
                    break;
                case DeploymentMappingType.zalriZaPackage:
                    break;
                case DeploymentMappingType.zalriZaAgent:
                    break;
                case DeploymentMappingType.IntelPatch:
                    break;
                case DeploymentMappingType.FujitsuPatch:
                    break;
                case DeploymentMappingType.WindowsFeature:
                    break;
                default:
                    break;
            }
            return ret;
        }
    }
}
