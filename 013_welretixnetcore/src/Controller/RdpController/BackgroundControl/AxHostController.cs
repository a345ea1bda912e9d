using System.Diagnostics;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Controller.RdpController.BackgroundControl
{
    /// <summary>
    /// The RDP host process (welreTix.remoteHostServer) of a background session
    /// (GlobalData.BackgroundSession).
    /// </summary>
    public class AxHostController
    {
        private readonly Process _hostProcess;

        public AxHostController(Process hostProcess)
        {
            _hostProcess = hostProcess;
        }

        /// <summary>
        /// Ends the host: first asks its window to close (unless force), then kills it when it is
        /// still running after 5 seconds.
        /// </summary>
        public async Task<StopEnum> StopAsync(bool force)
        {
            try
            {
                if (_hostProcess == null || _hostProcess.HasExited)
                {
                    return StopEnum.NotRunning;
                }
                if (!force)
                {
                    _hostProcess.CloseMainWindow();
                }
                using CancellationTokenSource wait = new CancellationTokenSource(TimeSpan.FromSeconds(force ? 0 : 5));
                try
                {
                    await _hostProcess.WaitForExitAsync(wait.Token);
                }
                catch (OperationCanceledException)
                {
                    _hostProcess.Kill(entireProcessTree: true);
                    await _hostProcess.WaitForExitAsync();
                }
                return StopEnum.NoError;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("AxHostController StopAsync: " + ex.Message);
                return StopEnum.Error;
            }
        }
    }
}
