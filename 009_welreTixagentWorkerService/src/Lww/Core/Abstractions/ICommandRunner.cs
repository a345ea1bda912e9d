using Lww.Core.Models;

namespace Lww.Core.Abstractions
{
    /// <summary>
    /// Runs a command line tool and waits for its end.
    /// </summary>
    public interface ICommandRunner
    {
        Task<CommandResult> RunAsync(string fileName, IReadOnlyCollection<string> arguments, CancellationToken cancellationToken = default);
    }
}
