using System.Diagnostics;
using Lww.Core.Abstractions;
using Lww.Core.Models;
using Microsoft.Extensions.Logging;

namespace Lww.Infrastructure.Commands
{
    /// <summary>
    /// Starts a command without a window, reads its output and waits for its end; a cancelled wait
    /// ends the command.
    /// </summary>
    public sealed class CommandRunner : ICommandRunner
    {
        private readonly ILogger<CommandRunner> _logger;

        public CommandRunner(ILogger<CommandRunner> logger)
        {
            _logger = logger;
        }

        public async Task<CommandResult> RunAsync(string fileName, IReadOnlyCollection<string> arguments, CancellationToken cancellationToken = default)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var error = process.StandardError.ReadToEndAsync(cancellationToken);
            try
            {
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                throw;
            }

            var result = new CommandResult(process.ExitCode, await output, await error);
            _logger.LogDebug("Command {FileName} ended with exit code {ExitCode}", fileName, result.ExitCode);
            return result;
        }
    }
}
