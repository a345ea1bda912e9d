namespace welreTix.netcore.Controller.ProcessService;

/// <summary>
/// Outcome of an operation on an owned process; everything but Success is a failure.
/// </summary>
public enum ProcessOperationCode
{
    Success,
    AlreadyRunning,
    NotRunning,
    InvalidPort,
    ProcessStopFailed,
    RestartLimitExceeded
}
