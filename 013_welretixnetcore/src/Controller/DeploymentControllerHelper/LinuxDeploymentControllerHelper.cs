/*
 * Linux implementation of the deployment helper. Power actions run the shutdown command, client
 * settings are stored as keys in the SoftwareServiceClient file through LinuxUtils, package checks
 * go to Readers.DKPG and package removal goes to PKGSDeployment. Server calls go through
 * GlobalData.Connection and use the device and order ids held in GlobalData. The power and
 * environment methods log errors instead of throwing them.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using Readers = welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    public class LinuxDeploymentControllerHelper : AbstractDeploymentControllerHelper
    {
        public LinuxDeploymentControllerHelper(ILogger<object> logger) : base(logger)
        {
        }

        public override Task<DeploymentProcessResult> RunPowershellScript(byte[] scriptFile, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall,
            bool hasReporting, Guid? ticketId, List<DeploymentDataSettingParameterDto> additionalparameters = null)
        {
            return null;
        }

        public override Task<DeploymentProcessResult> RunPowershellEncryptedScript(string scriptContent, DeploymentDataSettingDto settingDto, string scriptName, DeploymentScriptReturnValueType ReturnValueType, bool inUserSession, bool isDeinstall, bool hasReporting, Guid? ticketId, int timeout = 60)
        {
            return null;
        }

        /// <summary>
        /// Returns true as soon as the shutdown command runs without throwing; its output is not
        /// inspected. Any exception is logged and gives false.
        /// </summary>
        public override bool DeviceShutDown()
        {
            var result = false;
            try
            {
                var resultValue = LinuxUtils.GetProcessOutput("shutdown", "-h +0.2");
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                _logger.LogError("ShutDown Linux ERROR: "+e?.ToString());
            }
            return result;
        }
        
        public override bool DeviceReboot()
        {
            var result = false;
            try
            {
                var resultValue = LinuxUtils.GetProcessOutput("shutdown", "-r +0.2");  
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                _logger.LogError("Reboot Linux ERROR: " + e?.ToString());
            }
            // The power state is only reported once the reboot command has been issued without an
            // exception.
            if (result)
            {
                // StartNew with an async lambda is not awaited, so the method returns without
                // waiting for the report, and the report's result is discarded.
                Task.Factory.StartNew(async () =>
                {
                    return await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState()
                    {
                        DeviceDto = GlobalData.DeviceId,
                        State = (int)PowerstateTypes.Reboot,
                        CurrentUser = "Reboot @welreTix"
                    }, false);
                });
           }
           return result;
        }

        public override async Task<bool> DeinstallCustomFile(string filepath, string filename, string parameter)
        {
            // Only the filename is passed to PKGSDeployment.Delete, and its result becomes the
            // return value.
            return await PKGSDeployment.Delete(filename);
        }

        public override bool WriteAssignemtCodeToRegistry(string assignmentCode)
        {
            // The code goes into the SoftwareServiceClient file under the AssignmentCode key, not
            // into a registry, and the method returns the result of SetIntoFile.
            return LinuxUtils.SetIntoFile("SoftwareServiceClient", "AssignmentCode", assignmentCode);
        }

        public override bool CheckAppPackageInstalled(string packageName)
        {
            return Readers.DKPG.IsInstalledApp(packageName);
        }

        public override async Task ActivateAssigmentModel()
        {
             _logger.LogInformation("ActivateAssigmentModel!");
            // OrderId.Value throws InvalidOperationException when no order id is set, so the
            // caller must set one first. The id and the stored OrderGuid are cleared only after
            // the server confirms; on a false result both stay in place.
            if (await GlobalData.Connection.ActivateAssigmentModelByPosition(GlobalData.OrderId.Value))
            {
                GlobalData.OrderId = null;
                LinuxUtils.RemoveData("SoftwareServiceClient", "OrderGuid");
            }
        }

        public override bool WriteIdsToLocalMachine(Reseller resellerFirst)
        {
            // A null reseller gives false without writing anything. Otherwise DetransformResseller
            // turns the reseller into a dictionary, and all its entries are written to the
            // SoftwareServiceClient file.
            return resellerFirst == null? false : LinuxUtils.SetDictionaryIntoFile("SoftwareServiceClient", LinuxUtils.DetransformResseller(resellerFirst));
        }

        public override void SetProductivInRegistry(bool prod)
        {
            try
            {
                // Chooses between two fixed environment GUIDs. The result of SetIntoFile is
                // ignored, and exceptions are only logged.
                if (prod)
                {
                    LinuxUtils.SetIntoFile("SoftwareServiceClient","EnvironmentGuid", "0A361C91-4C65-4A3C-8B46-BDB783C9AFD1");
                }
                else
                {
                    LinuxUtils.SetIntoFile("SoftwareServiceClient","EnvironmentGuid", "DE7D5ACD-7D64-43DB-9431-A8CACEBDD8B2");
                }
            }
            catch(Exception e) {
                _logger.LogError("SetProductivInRegistry: "+e?.ToString());
            }
        }
        
        
    }
}
