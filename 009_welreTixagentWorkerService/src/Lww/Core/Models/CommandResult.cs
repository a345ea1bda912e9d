namespace Lww.Core.Models
{
    /// <summary>
    /// The end of one command the command runner started: its exit code and what it printed.
    /// </summary>
    public sealed record CommandResult(int ExitCode, string Output, string Error)
    {
        public bool IsSuccess => ExitCode == 0;
    }
}
