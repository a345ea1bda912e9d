/*
 * Reports the outcome of a process operation as a code, a message and, for successes, an optional
 * process id; IsSuccess is true only when the code is Success.
 */
namespace welreTix.netcore.Controller.ProcessService;

public sealed record ProcessOperationResult
{
    public ProcessOperationCode Code { get; init; }
    public string Message { get; init; } = string.Empty;
    public int? ProcessId { get; init; }

    public bool IsSuccess => Code == ProcessOperationCode.Success;

    public static ProcessOperationResult Success(string message, int? processId = null) => new()
    {
        Code = ProcessOperationCode.Success,
        Message = message,
        ProcessId = processId
    };

    public static ProcessOperationResult Failure(ProcessOperationCode code, string message)
    {
        // Rejecting Success here means a result built by Failure can never report IsSuccess.
        if (code == ProcessOperationCode.Success) throw new ArgumentOutOfRangeException(nameof(code));
        return new ProcessOperationResult
        {
            Code = code,
            Message = message
        };
    }
}
