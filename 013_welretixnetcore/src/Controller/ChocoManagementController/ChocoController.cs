using System.Diagnostics;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.ChocoManagementController
{
    /// <summary>
    /// Finds, installs and removes Chocolatey packages through choco.exe. With a reseller the
    /// reseller's source (the "welreTix-&lt;ResellerId&gt;" source registered in choco) is asked
    /// first.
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
                var (exitCode, output) = await RunChocoAsync(new[] { "search", packageName, "--exact", "--limit-output" }.Concat(SourceArguments(reseller)), ct);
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
            var (exitCode, _) = await RunChocoAsync(new[] { "install", packageName, "-y", "--no-progress" }.Concat(SourceArguments(reseller)), ct);
            return exitCode == 0;
        }

        public async Task<bool> ExecuteChocoUninstallerAsync(string packageName, CancellationToken ct, Reseller reseller = null)
        {
            var (exitCode, _) = await RunChocoAsync(new[] { "uninstall", packageName, "-y" }, ct);
            return exitCode == 0;
        }

        private static IEnumerable<string> SourceArguments(Reseller reseller)
        {
            if (reseller?.ResellerId == null)
                return Enumerable.Empty<string>();

            return new[] { "--source", "welreTix-" + reseller.ResellerId.Value };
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
