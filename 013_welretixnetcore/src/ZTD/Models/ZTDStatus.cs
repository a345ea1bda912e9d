/*
 * Immutable snapshot of monitoring and run state, the optional process id and the restart count.
 */
namespace ZTD.Models;

public sealed record ZTDStatus
{
    public bool IsMonitoring { get; init; }

    public bool IsRunning { get; init; }

    public int? ProcessId { get; init; }

    public int RestartCount { get; init; }
}
