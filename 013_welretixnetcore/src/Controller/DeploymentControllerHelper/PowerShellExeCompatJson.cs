using System.Management.Automation;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    /// <summary>
    /// Runs a deployment script through powershell.exe / pwsh like PowerShellExeCompat and hands
    /// each plain output line to the progress callback (the ticket shows it as Running).
    /// </summary>
    public static class PowerShellExeCompatJson
    {
        public static async Task<PSDataCollection<PSObject>> RunCommandCompatJsonWithProgressAsync(string scriptContent,
            IEnumerable<DeploymentDataSettingParameterDto> parameters,
            DeploymentScriptReturnValueType returnValueType,
            Func<string, Task> progress,
            TimeSpan timeout,
            bool force64Bit,
            CancellationToken cancellationToken)
        {
            var results = await PowerShellExeCompat.RunCommandCompatAsyncV2(scriptContent, parameters, returnValueType, timeout, force64Bit, cancellationToken);

            if (progress != null)
            {
                foreach (var result in results)
                {
                    if (result.ImmediateBaseObject is string line && !string.IsNullOrWhiteSpace(line))
                        await progress(line);
                }
            }

            return results;
        }
    }
}
