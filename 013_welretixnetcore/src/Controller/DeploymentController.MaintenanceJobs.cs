using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.ChocoManagementController;
using welreTix.netcore.Controller.DeploymentControllerHelper;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The state DeployAsync and the workflow steps work with, and the Windows Update, Defender and
    /// backup jobs of DeployAsync.
    /// </summary>
    public partial class DeploymentController
    {
        private static FirewallController firewallController;
        private static ChocoController chocoController;
        private HelperMethods _helperMethods;
        private readonly ProcessHelper processHelper = new ProcessHelper();
        /// <summary>
        /// False once a job stopped early for want of its data.
        /// </summary>
        private bool go = true;

        /// <summary>
        /// Progress hub the workflow steps report to, the user id the notifications are for and the
        /// token the steps are performed with.
        /// </summary>
        private HubConnection _progressHubConnection;
        private string _UID;
        private string _token;

        /// <summary>
        /// The deployment helper of the operating system the agent runs on.
        /// </summary>
        private static AbstractDeploymentControllerHelper CreateDeploymentHelper(ILogger<object> logger)
        {
            return GlobalData.CurrentOS == welreTix.netcore.Enum.OSType.Linux
                ? new LinuxDeploymentControllerHelper(logger)
                : new WindowsDeploymentControllerHelper(logger);
        }

                private bool SetIsDeployed(bool? value)
        {
            return deploymentHelper.SetIsDeployed(value);
        }

        private async Task RunWindowsUpdateCheckAsync(CancellationToken ct, IProgress<DoWorkDto> progress, DeploymentDataDto job)
        {
            var controller = new WindowsUpdateController(_logger);
            var titles = await controller.GetPendingFullUpdateTitlesAsync(new WindowsUpdateDelayData());
            ct.ThrowIfCancellationRequested();

            progress?.Report(new DoWorkDto { Percent = 100, Message = string.Join(Environment.NewLine, titles) });

            await CompleteWindowsUpdateDeploymentAsync(new WindowsUpdateProgressData
            {
                Success = true,
                WuApiResult = "Checked",
                UpdatesLeft = string.Join(Environment.NewLine, titles)
            });
        }

        /// <summary>
        /// Installs the updates the job's Content names (one id per line), or all pending ones.
        /// </summary>
        private async Task RunWindowsUpdateInstallAsync(CancellationToken ct, IProgress<DoWorkDto> progress, DeploymentDataDto job)
        {
            var controller = new WindowsUpdateController(_logger);
            var updateIds = (job.Content ?? string.Empty).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            WindowsUpdateProgressData result = null;

            var reporter = new InlineWindowsUpdateProgress(value =>
            {
                result = value;
                progress?.Report(new DoWorkDto { Percent = 100, Message = value.WuApiResult });
            });

            if (updateIds.Count > 0)
                await controller.InitializeWindowsUpdatesTask(updateIds, reporter, new WindowsUpdateDelayData());
            else
                await controller.InitializeWindowsUpdatesFullTask(reporter, new WindowsUpdateDelayData());

            ct.ThrowIfCancellationRequested();
            await CompleteWindowsUpdateDeploymentAsync(result ?? new WindowsUpdateProgressData { WuApiResult = "NoResult" }, updateIds, controller);
        }

        /// <summary>
        /// Updates the Defender signatures and closes the job's ticket by the outcome.
        /// </summary>
        private async Task RunWindowsSecurityUpdateAsync()
        {
            var output = await PowerShellExeCompat.RunCommandCompatAsyncV2(
                "Update-MpSignature\n@{ReturnCode = 0; ReturnString = 'Update-MpSignature'}",
                new List<DeploymentDataSettingParameterDto>(), DeploymentScriptReturnValueType.None, TimeSpan.FromMinutes(15));
            var success = output.Any(x => x.ImmediateBaseObject is System.Collections.Hashtable hash && hash.ContainsKey("ReturnCode") && Convert.ToInt32(hash["ReturnCode"]) == 0);
            _logger.LogInformation("WindowsSecurityUpdate Result: " + success);

            SetIsDeployed(success ? true : null);
            var changeTicketState = new ChanceDeviceTicketStateModel()
            {
                TaskId = deploymentHelper.GetCurrentDeploymentTicketId(),
                ChangedTaskState = success ? ChangedTicketState.Stopped : ChangedTicketState.Error,
                Comment = string.Empty,
            };
            await GlobalData.Connection.ChangeTicketState(changeTicketState, default);
            await GlobalData.Connection.UpdateDeploymentMapping(deploymentHelper.GetDeploymentMapping(), false, default);
            deploymentHelper.SetCurrentDeployment(null);
        }

        /// <summary>
        /// Starts the backup job the mapping's config names.
        /// </summary>
        private void RunSystemBackup()
        {
            EvoltBackupController.RestartEvoltBackup(deploymentHelper.GetCurrentConfig());
            SetIsDeployed(true);
        }
    }
}
