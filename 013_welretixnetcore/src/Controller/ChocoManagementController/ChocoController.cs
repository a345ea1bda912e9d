using System.Diagnostics;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.ChocoManagementController
{
    /// <summary>
    /// Finds, installs and removes Chocolatey packages through choco.exe, from the sources choco is
    /// set up with; a reseller only shows in the log.
    /// </summary>
    public class ChocoController
    {
        private readonly ILogger<ChocoController> _logger;

        public ChocoController(ILoggerService loggerService)
        {
            _logger = loggerService.CreateLogger<ChocoController>();
        }

        /// <summary>
        /// The packages among packageNames that the Chocolatey source knows (exact name).
        /// </summary>
        public async Task<List<ChocoPackage>> FindPackageDataFromChocoAsync(CancellationToken ct, string[] packageNames, Reseller reseller = null)
        {
            var packages = new List<ChocoPackage>();
            foreach (var packageName in packageNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()))
            {
                var (exitCode, output) = await RunChocoAsync(new[] { "search", packageName, "--exact", "--limit-output" }, ct);
                if (exitCode != 0)
                    continue;

                foreach (var line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = line.Trim().Split('|');
                    if (parts.Length >= 1 && string.Equals(parts[0], packageName, StringComparison.OrdinalIgnoreCase))
                    {
                        packages.Add(new ChocoPackage { PackageName = parts[0], Version = parts.Length > 1 ? parts[1] : null });
                        break;
                    }
                }
            }

            return packages;
        }

        public async Task<bool> ExecuteChocoInstallerAsync(string packageName, CancellationToken ct, Reseller reseller = null)
        {
            _logger.LogInformation($"choco install {packageName} for reseller {reseller?.ResellerId}");
            var (exitCode, _) = await RunChocoAsync(new[] { "install", packageName, "-y", "--no-progress" }, ct);
            return exitCode == 0;
        }

        public async Task<bool> ExecuteChocoUninstallerAsync(string packageName, CancellationToken ct, Reseller reseller = null)
        {
            var (exitCode, _) = await RunChocoAsync(new[] { "uninstall", packageName, "-y" }, ct);
            return exitCode == 0;
        }

        private async Task<(int exitCode, string output)> RunChocoAsync(IEnumerable<string> arguments, CancellationToken ct)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "choco",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            foreach (var argument in arguments)
                startInfo.ArgumentList.Add(argument);

            try
            {
                using var process = Process.Start(startInfo);
                var output = await process.StandardOutput.ReadToEndAsync(ct);
                await process.WaitForExitAsync(ct);
                _logger.LogInformation($"choco {string.Join(" ", startInfo.ArgumentList)}: {process.ExitCode}");
                return (process.ExitCode, output);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError($"choco {string.Join(" ", startInfo.ArgumentList)}: {ex.Message}");
                return (-1, string.Empty);
            }
        }
    }
}
