/*
 * Runs an external sysinfo.exe on a Windows Server host with Intel hardware and returns the text
 * of the log file it writes, or an empty string on any skip or failure. GetReportJsonAsync takes a
 * static semaphore without waiting, then checks that the executable exists, validates the platform
 * through WMI and the executable's version, and consults a backoff file. It then deletes any old
 * log, runs the process with a 15-minute timeout, maps its exit code, and polls for a fresh log
 * file. An access-violation exit writes a UTC timestamp 24 hours ahead into a backoff file under
 * LogFiles, and both entry points refuse to run until that time has passed. GetIntelSysInfo is a
 * synchronous variant that shares the same semaphore, platform check and backoff file but returns
 * only whether the exit code was 0.
 */
namespace welreTix.netcore.DeviceInfo.Reports
{
   using global::welreTix.netcore.Data;
            
            using System;
            using System.Diagnostics;
            using System.Drawing.Imaging;
            using System.IO;
            using System.Linq;
            using System.Net.Sockets;
            using System.Runtime.InteropServices;
            using System.Threading;
            using System.Threading.Tasks;
            using global::welreTix.netcore;
            using Microsoft.Extensions.Logging;
            using Microsoft.Win32;
            using global::welreTix.netcore.Interfaces;
            using System.Globalization;

            public class IntelSysInfoReport : IReport
            {
                /// <summary>
                /// A static semaphore with capacity 1, shared by every instance, so at most one run
                /// happens at a time through either entry point. Both entry points try it with a
                /// zero timeout, so a second caller returns at once instead of queuing, and each
                /// releases it in a finally block.
                /// </summary>
                private static readonly SemaphoreSlim _executionLock = new SemaphoreSlim(1, 1);

                /// <summary>
                /// Upper bound for one sysinfo run. When it expires, ExecuteIntelSysInfoAsync kills
                /// the process tree and reports TimedOut, leaving ExitCode null.
                /// </summary>
                private static readonly TimeSpan _processTimeout =
                    TimeSpan.FromMinutes(15);

                /// <summary>
                /// How long ReadReportFileAsync keeps polling for the log after a zero exit code;
                /// with its 500 ms delay between attempts, this allows roughly 60 attempts.
                /// </summary>
                private static readonly TimeSpan _reportFileTimeout =
                    TimeSpan.FromSeconds(30);

                /// <summary>
                /// How far past the current UTC time the backoff timestamp is set after an
                /// access-violation exit; no run starts until that moment has passed.
                /// </summary>
                private static readonly TimeSpan _accessViolationBackoff =
                    TimeSpan.FromHours(24);

                /// <summary>
                /// The Windows NTSTATUS value that a process exits with after an unhandled access
                /// violation. Read as a signed int exit code it is -1073741819, so each comparison
                /// converts between the two forms.
                /// </summary>
                private const uint STATUS_ACCESS_VIOLATION = 0xC0000005;

                /// <summary>
                /// Matched case-insensitively as substrings of the WMI system model and baseboard
                /// product, and only when the executable's major file version is 16 or higher.
                /// Because matching is by substring, an entry such as S2600WT also matches any
                /// longer name that contains it, such as S2600WTR.
                /// </summary>
                private static readonly string[] _supportedIntelSysInfo16Platforms =
                {
                    "S2600WT",
                    "S2600WTR",
                    "S2600KP",
                    "S2600KPR",
                    "S2600TP",
                    "S2600TPR",
                    "S2600CW",
                    "S2600CWR",
                    "S2600WF",
                    "S2600WFR",
                    "S2600ST",
                    "S2600STR",
                    "S2600BP",
                    "S2600BPR",
                    "S9200WK",
                    "M70KLP",
                    "D50TNP",
                    "M50CYP",
                    "D40AMP",
                    "M20NTP2SB",
                    "M50FCP",
                    "D50DNP"
                };

                /// <summary>
                /// Carries the outcome of one process run. Started stays false if the process never
                /// launched. TimedOut is set after a timeout kill. ExitCode is filled only after a
                /// normal exit and stays null after a timeout or an exception.
                /// </summary>
                private sealed class IntelSysInfoExecutionResult
                {
                    public bool Started { get; set; }

                    public bool TimedOut { get; set; }

                    public int? ExitCode { get; set; }
                }

                /// <summary>
                /// Always returns an empty string and starts nothing; the report is produced only
                /// by GetReportJsonAsync.
                /// </summary>
                public string GetReportJson()
                {
                    return string.Empty;
                }

                /// <summary>
                /// Returns the log file's text as read, without parsing it, and returns an empty
                /// string for every skipped or failed case. Each outcome is logged. The order
                /// matters: the lock is taken first, then install, platform and backoff checks,
                /// then log cleanup, the run and the read.
                /// </summary>
                public async Task<string> GetReportJsonAsync()
                {
                    // All paths are derived from GlobalData.PATH_AGENT_INTELSYSINFO. That folder
                    // is also used as the process working directory.
                    string sysInfoWorkingDir =
                        GlobalData.PATH_AGENT_INTELSYSINFO;

                    string sysInfoExePath =
                        Path.Combine(
                            sysInfoWorkingDir,
                            "sysinfo.exe");

                    string logDirectory =
                        Path.Combine(
                            sysInfoWorkingDir,
                            "LogFiles");

                    // The report is expected at LogFiles\sysinfo_log.txt under the working
                    // directory the process runs in; ReadReportFileAsync polls this path.
                    string sysInfoResultFile =
                        Path.Combine(
                            logDirectory,
                            "sysinfo_log.txt");

                    // GetIntelSysInfo builds the same file name from its own workingDir argument.
                    // The two entry points share backoff state only when that argument equals
                    // PATH_AGENT_INTELSYSINFO.
                    string backoffFile =
                        Path.Combine(
                            logDirectory,
                            "sysinfo_disabled_until.txt");

                    // WaitAsync(0) returns false immediately if another run holds the semaphore.
                    // The return sits before the try, so the finally block never releases a
                    // semaphore this call did not take.
                    if (!await _executionLock.WaitAsync(0))
                    {
                        GlobalData.logger.LogWarning(
                            "IntelSysInfoReport: Intel SysInfo is already running. Skipping duplicate execution."
                        );

                        return string.Empty;
                    }

                    try
                    {
                        // Created before any check so that the backoff and log paths have a
                        // folder. CreateDirectory does nothing if the folder already exists.
                        Directory.CreateDirectory(logDirectory);

                        if (!File.Exists(sysInfoExePath))
                        {
                            GlobalData.logger.LogInformation(
                                "IntelSysInfoReport: Intel SysInfo is not installed. Path: {Path}",
                                sysInfoExePath
                            );

                            return string.Empty;
                        }

                        // SysInfo must only run on Intel Server Systems.

                        if (!CanExecuteIntelSysInfo(
                                sysInfoExePath,
                                out string platformInfo,
                                out string platformReason))
                        {
                            // platformInfo stays empty when the check fails before the WMI
                            // queries, for example on a non-Windows OS.
                            GlobalData.logger.LogInformation(
                                "IntelSysInfoReport: SysInfo execution skipped. Reason: {Reason}. Platform: {Platform}",
                                platformReason,
                                platformInfo
                            );

                            return string.Empty;
                        }

                        GlobalData.logger.LogInformation(
                            "IntelSysInfoReport: Valid Intel server platform detected. {Platform}",
                            platformInfo
                        );

                        // Runs after the platform check, so an unsupported host never reads the
                        // backoff file. IsExecutionDisabled also deletes an expired or unparsable
                        // file as a side effect.
                        if (IsExecutionDisabled(
                                backoffFile,
                                out DateTimeOffset disabledUntil))
                        {
                            GlobalData.logger.LogWarning(
                                "IntelSysInfoReport: Intel SysInfo execution is temporarily disabled because a previous execution crashed. DisabledUntilUtc: {DisabledUntilUtc}",
                                disabledUntil
                            );

                            return string.Empty;
                        }

                        // Only logs version details; a failure here is logged and does not stop
                        // the run.
                        LogSysInfoVersion(sysInfoExePath);

                        // Deleting the previous log keeps a leftover from an earlier run from
                        // being returned as this run's report. If the delete fails, the run is
                        // abandoned rather than risk reading stale content.
                        if (File.Exists(sysInfoResultFile))
                        {
                            try
                            {
                                File.Delete(sysInfoResultFile);
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError(
                                    ex,
                                    "IntelSysInfoReport: Failed to delete previous SysInfo report. Path: {Path}",
                                    sysInfoResultFile
                                );

                                return string.Empty;
                            }
                        }

                        // Recorded before the process starts. ReadReportFileAsync compares the
                        // log's write time against it, allowing 2 seconds of slack.
                        DateTime executionStartedUtc = DateTime.UtcNow;

                        IntelSysInfoExecutionResult executionResult =
                            await ExecuteIntelSysInfoAsync(
                                sysInfoExePath,
                                sysInfoWorkingDir
                            );

                        // The reason was already logged inside ExecuteIntelSysInfoAsync.
                        if (!executionResult.Started)
                        {
                            return string.Empty;
                        }

                        if (executionResult.TimedOut)
                        {
                            GlobalData.logger.LogError(
                                "IntelSysInfoReport: Intel SysInfo exceeded the timeout of {Timeout}.",
                                _processTimeout
                            );

                            return string.Empty;
                        }

                        if (!executionResult.ExitCode.HasValue)
                        {
                            GlobalData.logger.LogError(
                                "IntelSysInfoReport: Intel SysInfo finished without a readable exit code."
                            );

                            return string.Empty;
                        }

                        int exitCode = executionResult.ExitCode.Value;
                        // In the default unchecked context this cast keeps the bit pattern, so an
                        // exit code of -1073741819 becomes 0xC0000005 and matches the constant.
                        uint exitCodeHex = (uint)exitCode;

                        // Only an access violation writes the backoff file; other failures leave
                        // it alone, so the next call runs again.
                        if (exitCodeHex == STATUS_ACCESS_VIOLATION)
                        {
                            DateTimeOffset disableUntil =
                                DateTimeOffset.UtcNow.Add(
                                    _accessViolationBackoff);

                            // The timestamp is written before the error is logged. If the write
                            // fails, SetExecutionDisabled only logs it, and no backoff takes
                            // effect.
                            SetExecutionDisabled(
                                backoffFile,
                                disableUntil
                            );

                            GlobalData.logger.LogError(
                                "IntelSysInfoReport: Intel SysInfo crashed with STATUS_ACCESS_VIOLATION (0xC0000005). ExitCode: {ExitCode}. Further executions are disabled until {DisabledUntilUtc}.",
                                exitCode,
                                disableUntil
                            );

                            return string.Empty;
                        }

                        // Any other non-zero exit code, including other NTSTATUS-style negative
                        // values, fails this run but sets no backoff.
                        if (exitCode != 0)
                        {
                            GlobalData.logger.LogError(
                                "IntelSysInfoReport: Intel SysInfo exited with an error. ExitCode: {ExitCode}, HexExitCode: 0x{HexExitCode:X8}",
                                exitCode,
                                exitCodeHex
                            );

                            return string.Empty;
                        }

                        // A zero exit code does not guarantee the file is complete yet, so it is
                        // polled for up to _reportFileTimeout.
                        string sysInfoLogFile =
                            await ReadReportFileAsync(
                                sysInfoResultFile,
                                executionStartedUtc,
                                _reportFileTimeout
                            );

                        // ReadReportFileAsync returns empty if it times out, if the file stays
                        // older than the run, or if the file holds only whitespace.
                        if (string.IsNullOrWhiteSpace(sysInfoLogFile))
                        {
                            GlobalData.logger.LogWarning(
                                "IntelSysInfoReport: Intel SysInfo exited successfully, but no valid report file was created. Path: {Path}",
                                sysInfoResultFile
                            );

                            return string.Empty;
                        }

                        // Reached only after a zero exit code and a non-empty report. Any backoff
                        // file found at this point is removed.
                        ClearExecutionDisabled(backoffFile);

                        GlobalData.logger.LogInformation(
                            "IntelSysInfoReport: Intel SysInfo report successfully created. Length: {Length}",
                            sysInfoLogFile.Length
                        );

                        return sysInfoLogFile;
                    }
                    catch (Exception ex)
                    {
                        // Any exception that is not handled above, for example from directory
                        // creation, ends in an empty result. The finally block still releases the
                        // semaphore.
                        GlobalData.logger.LogError(
                            ex,
                            "IntelSysInfoReport: Unexpected error while creating Intel SysInfo report."
                        );

                        return string.Empty;
                    }
                    finally
                    {
                        _executionLock.Release();
                    }
                }

                /// <summary>
                /// A static check that runs the same platform and version test as a real run but
                /// starts no process. It does not test whether sysinfo.exe exists; a missing file
                /// makes the version read fail, which yields major version 0, so the platform list
                /// is not applied.
                /// </summary>
                public static bool IsSupported(out string reason)
                {
                    reason = string.Empty;

                    try
                    {
                        string sysInfoExePath =
                            Path.Combine(
                                GlobalData.PATH_AGENT_INTELSYSINFO,
                                "sysinfo.exe");

                        // The platform description is discarded; only the reason is passed back to
                        // the caller.
                        return CanExecuteIntelSysInfo(
                            sysInfoExePath,
                            out string platformInfo,
                            out reason);
                    }
                    catch (Exception ex)
                    {
                        reason =
                            "Intel SysInfo support detection failed: " +
                            ex.Message;

                        GlobalData.logger.LogWarning(
                            ex,
                            "IntelSysInfoReport: Intel SysInfo support detection failed."
                        );

                        return false;
                    }
                }

                /// <summary>
                /// Runs sysinfo synchronously with a caller-supplied executable and working
                /// directory, and returns true only for exit code 0. Unlike GetReportJsonAsync, it
                /// checks the platform and the backoff file before taking the semaphore, reads no
                /// report file and never clears the backoff. It blocks the calling thread for up to
                /// the 15-minute process timeout.
                /// </summary>
                public bool GetIntelSysInfo(string path, string workingDir)
                {
                    if (string.IsNullOrWhiteSpace(path) ||
                        !File.Exists(path))
                    {
                        GlobalData.logger.LogWarning(
                            "IntelSysInfoReport: Intel SysInfo executable does not exist. Path: {Path}",
                            path
                        );

                        return false;
                    }

                    // SysInfo must only run on Intel Server Systems.

                    if (!CanExecuteIntelSysInfo(
                            path,
                            out string platformInfo,
                            out string platformReason))
                    {
                        GlobalData.logger.LogInformation(
                            "IntelSysInfoReport: SysInfo execution skipped. Reason: {Reason}. Platform: {Platform}",
                            platformReason,
                            platformInfo
                        );

                        return false;
                    }

                    // A null workingDir makes Path.Combine throw here, outside the try block, so
                    // the exception reaches the caller.
                    string logDirectory =
                        System.IO.Path.Combine(
                            workingDir,
                            "LogFiles"
                        );

                    string backoffFile =
                        System.IO.Path.Combine(
                            logDirectory,
                            "sysinfo_disabled_until.txt"
                        );

                    System.IO.Directory.CreateDirectory(logDirectory);

                    if (IsExecutionDisabled(
                            backoffFile,
                            out DateTimeOffset disabledUntil))
                    {
                        GlobalData.logger.LogWarning(
                            "IntelSysInfoReport: Intel SysInfo is temporarily disabled until {DisabledUntilUtc}.",
                            disabledUntil
                        );

                        return false;
                    }

                    // Taken only after the checks above, so their early returns never touch the
                    // semaphore. The matching Release is in the finally block below.
                    if (!_executionLock.Wait(0))
                    {
                        GlobalData.logger.LogWarning(
                            "IntelSysInfoReport: Intel SysInfo is already running."
                        );

                        return false;
                    }

                    try
                    {
                        // GetAwaiter().GetResult() blocks until the async run finishes and
                        // rethrows any exception directly, so the catch below sees it.
                        var executionResult =
                            ExecuteIntelSysInfoAsync(
                                path,
                                workingDir
                            ).GetAwaiter().GetResult();

                        // A failed start, a timeout and a missing exit code all become false;
                        // ExecuteIntelSysInfoAsync already logged the details.
                        if (!executionResult.Started ||
                            executionResult.TimedOut ||
                            !executionResult.ExitCode.HasValue)
                        {
                            return false;
                        }

                        // Compares in signed form: unchecked((int)0xC0000005) is -1073741819, the
                        // value Process.ExitCode reports.
                        if (executionResult.ExitCode.Value == unchecked((int)STATUS_ACCESS_VIOLATION))
                        {
                            DateTimeOffset disableUntil =
                                DateTimeOffset.UtcNow.Add(_accessViolationBackoff);

                            SetExecutionDisabled(
                                backoffFile,
                                disableUntil
                            );

                            GlobalData.logger.LogError(
                                "IntelSysInfoReport: Intel SysInfo crashed with STATUS_ACCESS_VIOLATION (0xC0000005). Further executions are disabled until {DisabledUntilUtc}.",
                                disableUntil
                            );

                            return false;
                        }

                        // Every other non-zero code returns false without setting a backoff.
                        return executionResult.ExitCode.Value == 0;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError(
                            ex,
                            "IntelSysInfoReport: Error while executing Intel SysInfo."
                        );

                        return false;
                    }
                    finally
                    {
                        _executionLock.Release();
                    }
                }

                /// <summary>
                /// Starts the executable with the -ni argument, no shell and no window, redirects
                /// both output streams, and races process exit against _processTimeout. Every
                /// exception is caught and logged, and the partly filled result is returned; for
                /// example, a launch failure leaves Started false.
                /// </summary>
                private async Task<IntelSysInfoExecutionResult> ExecuteIntelSysInfoAsync(
                    string path,
                    string workingDir)
                {
                    var result = new IntelSysInfoExecutionResult();

                    try
                    {
                        // Redirecting stdout and stderr requires UseShellExecute to be false.
                        ProcessStartInfo sysInfoProcessStartInfo =
                            new ProcessStartInfo
                            {
                                FileName = path,
                                Arguments = "-ni",

                                RedirectStandardOutput = true,
                                RedirectStandardError = true,

                                UseShellExecute = false,
                                CreateNoWindow = true,

                                WorkingDirectory = workingDir
                            };

                        // The using block disposes the Process on every return path inside it.
                        using (Process process = new Process())
                        {
                            process.StartInfo = sysInfoProcessStartInfo;

                            GlobalData.logger.LogInformation(
                                "IntelSysInfoReport: Starting Intel SysInfo. Path: {Path}, Arguments: {Arguments}",
                                path,
                                sysInfoProcessStartInfo.Arguments
                            );

                            bool started = process.Start();

                            if (!started)
                            {
                                GlobalData.logger.LogError(
                                    "IntelSysInfoReport: Process.Start returned false."
                                );

                                return result;
                            }

                            result.Started = true;

                            // Captured once after a successful start so that every later log
                            // message can name the process.
                            int processId = process.Id;

                            // Must read stdout/stderr while waiting.
                            // This prevents pipe buffer deadlocks.

                            Task<string> outputTask =
                                process.StandardOutput.ReadToEndAsync();

                            Task<string> errorTask =
                                process.StandardError.ReadToEndAsync();

                            // The race is between this exit task and a plain delay of
                            // _processTimeout; whichever finishes first decides the path.
                            Task exitTask =
                                process.WaitForExitAsync();

                            Task timeoutTask =
                                Task.Delay(_processTimeout);

                            Task completedTask =
                                await Task.WhenAny(
                                    exitTask,
                                    timeoutTask
                                );

                            // On timeout, ExitCode stays null and only TimedOut is set, so callers
                            // treat the run as failed without inspecting any code.
                            if (completedTask == timeoutTask)
                            {
                                result.TimedOut = true;

                                GlobalData.logger.LogError(
                                    "IntelSysInfoReport: Intel SysInfo timed out. PID: {ProcessId}",
                                    processId
                                );

                                try
                                {
                                    if (!process.HasExited)
                                    {
                                        // Passing true terminates the process together with its
                                        // child processes.
                                        process.Kill(true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GlobalData.logger.LogError(
                                        ex,
                                        "IntelSysInfoReport: Failed to terminate timed out Intel SysInfo process. PID: {ProcessId}",
                                        processId
                                    );
                                }

                                // Give the runtime a chance to observe
                                // process termination after Kill.

                                try
                                {
                                    if (!process.HasExited)
                                    {
                                        await process.WaitForExitAsync();
                                    }
                                }
                                catch
                                {
                                    // Ignore cleanup errors.
                                }

                                return result;
                            }

                            // exitTask has already completed here; awaiting it surfaces any
                            // exception it captured.
                            await exitTask;

                            // Both reads were started before waiting, and they finish once the
                            // process closes its output streams.
                            string output = await outputTask;
                            string error = await errorTask;

                            // Windows exit codes are 32-bit unsigned values. When the top bit is
                            // set they appear as negative ints here, which is why a hex form is
                            // also logged.
                            result.ExitCode = process.ExitCode;

                            uint exitCodeHex = unchecked((uint)process.ExitCode);

                            GlobalData.logger.LogInformation(
                                "IntelSysInfoReport: Intel SysInfo finished. PID: {ProcessId}, ExitCode: {ExitCode}, HexExitCode: 0x{HexExitCode:X8}, StdOutLength: {StdOutLength}, StdErrLength: {StdErrLength}",
                                processId,
                                process.ExitCode,
                                exitCodeHex,
                                output?.Length ?? 0,
                                error?.Length ?? 0
                            );

                            // stderr is logged at error level and stdout at debug level, each cut
                            // to 4000 characters. Neither stream affects the result.
                            if (!string.IsNullOrWhiteSpace(error))
                            {
                                GlobalData.logger.LogError(
                                    "IntelSysInfoReport stderr: {Error}",
                                    LimitLogText(error)
                                );
                            }

                            if (!string.IsNullOrWhiteSpace(output))
                            {
                                GlobalData.logger.LogDebug(
                                    "IntelSysInfoReport stdout: {Output}",
                                    LimitLogText(output)
                                );
                            }

                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError(
                            ex,
                            "IntelSysInfoReport: Failed to execute Intel SysInfo."
                        );

                        return result;
                    }
                }

                /// <summary>
                /// Applies these checks in order: Windows OS, server product type, Intel CPU, Intel
                /// system or board maker, and, for major version 16 or higher, the platform list.
                /// The first failure sets reason and returns false. platformInfo is filled once the
                /// WMI values are read, so later failures can log both. Any exception, such as a
                /// WMI failure, returns false with its message as the reason.
                /// </summary>
                private static bool CanExecuteIntelSysInfo(
                    string sysInfoExePath,
                    out string platformInfo,
                    out string reason)
                {
                    platformInfo = string.Empty;
                    reason = string.Empty;

                    try
                    {
                        if (!RuntimeInformation.IsOSPlatform(
                                OSPlatform.Windows))
                        {
                            reason = "Operating system is not Windows.";
                            return false;
                        }

                        // Each query returns the first non-null value found, or an empty string.
                        // Empty values fail the checks that follow.
                        string osCaption =
                            GetWmiValue(
                                "Win32_OperatingSystem",
                                "Caption");

                        string productType =
                            GetWmiValue(
                                "Win32_OperatingSystem",
                                "ProductType");

                        string systemManufacturer =
                            GetWmiValue(
                                "Win32_ComputerSystem",
                                "Manufacturer");

                        string systemModel =
                            GetWmiValue(
                                "Win32_ComputerSystem",
                                "Model");

                        string boardManufacturer =
                            GetWmiValue(
                                "Win32_BaseBoard",
                                "Manufacturer");

                        string boardProduct =
                            GetWmiValue(
                                "Win32_BaseBoard",
                                "Product");

                        string cpuManufacturer =
                            GetWmiValue(
                                "Win32_Processor",
                                "Manufacturer");

                        // Produces text such as OS='...', System='maker model', Board='maker
                        // product', CPU='maker', which is used only for logging.
                        platformInfo =
                            $"OS='{osCaption}', " +
                            $"System='{systemManufacturer} {systemModel}', " +
                            $"Board='{boardManufacturer} {boardProduct}', " +
                            $"CPU='{cpuManufacturer}'";

                        // OS must be Windows Server.

                        // 2 = Domain Controller
                        // 3 = Server

                        if (productType != "2" &&
                            productType != "3")
                        {
                            reason =
                                "Operating system is not a Windows Server installation. ProductType='" +
                                productType +
                                "'";

                            return false;
                        }

                        // Must be Intel CPU.

                        if (!ContainsIntel(cpuManufacturer))
                        {
                            // An Intel CPU typically reports GenuineIntel as its manufacturer,
                            // which contains Intel; the match ignores case.
                            reason =
                                "No Intel processor detected. Manufacturer='" +
                                cpuManufacturer +
                                "'";

                            return false;
                        }

                        // Must be Intel Server System
                        // or Intel Server Board.

                        bool isIntelSystem =
                            ContainsIntel(systemManufacturer);

                        bool isIntelBoard =
                            ContainsIntel(boardManufacturer);

                        // Either maker is enough. For example, a system sold by another vendor on
                        // a board whose manufacturer contains Intel still passes.
                        if (!isIntelSystem && !isIntelBoard)
                        {
                            reason =
                                "System is not an Intel Server System or Intel Server Board.";

                            return false;
                        }

                        // If the version cannot be read, this is 0.
                        int sysInfoMajorVersion =
                            GetSysInfoMajorVersion(
                                sysInfoExePath);

                        // For versions below 16, including the 0 returned on a read failure, the
                        // platform list is not consulted; for example, version 15 accepts any
                        // Intel system or board.
                        if (sysInfoMajorVersion >= 16)
                        {
                            if (!IsSupportedSysInfo16Platform(
                                    systemModel,
                                    boardProduct))
                            {
                                reason =
                                    $"Intel server platform is not supported by " +
                                    $"the bundled SysInfo {sysInfoMajorVersion}.x platform list. " +
                                    $"SystemModel='{systemModel}', " +
                                    $"BoardProduct='{boardProduct}'";

                                return false;
                            }
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        reason =
                            "Platform validation failed: " +
                            ex.Message;

                        return false;
                    }
                }

                /// <summary>
                /// Returns true if any list entry occurs, ignoring case, inside either the model or
                /// the board product. A blank model or product never matches, because
                /// ContainsIgnoreCase rejects a blank source.
                /// </summary>
                private static bool IsSupportedSysInfo16Platform(
                    string systemModel,
                    string boardProduct)
                {
                    return _supportedIntelSysInfo16Platforms.Any(
                        supportedPlatform =>
                            ContainsIgnoreCase(systemModel, supportedPlatform) ||
                            ContainsIgnoreCase(boardProduct, supportedPlatform));
                }

                /// <summary>
                /// Returns the first part of the file version resource, so a file version of
                /// 16.x.y.z yields 16. Any exception, such as a missing file, is logged and yields
                /// 0.
                /// </summary>
                private static int GetSysInfoMajorVersion(string path)
                {
                    try
                    {
                        FileVersionInfo versionInfo =
                            FileVersionInfo.GetVersionInfo(path);

                        return versionInfo.FileMajorPart;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogWarning(
                            ex,
                            "IntelSysInfoReport: Could not determine Intel SysInfo major version."
                        );

                        return 0;
                    }
                }

                /// <summary>
                /// Only logs the version details; it has no effect on whether the run proceeds.
                /// </summary>
                private void LogSysInfoVersion(string path)
                {
                    try
                    {
                        FileVersionInfo versionInfo =
                            FileVersionInfo.GetVersionInfo(path);

                        GlobalData.logger.LogInformation(
                            "IntelSysInfoReport: Intel SysInfo version. FileVersion: {FileVersion}, ProductVersion: {ProductVersion}, CompanyName: {CompanyName}",
                            versionInfo.FileVersion,
                            versionInfo.ProductVersion,
                            versionInfo.CompanyName
                        );
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogWarning(
                            ex,
                            "IntelSysInfoReport: Could not determine Intel SysInfo version."
                        );
                    }
                }

                /// <summary>
                /// Builds the WQL query SELECT property FROM class and returns the first instance
                /// whose property is non-null, trimmed. If there are no instances or all values are
                /// null, it returns an empty string. With several instances, for example two
                /// processors, only the first non-null value counts. The names are inserted without
                /// escaping, and every caller here passes constant names.
                /// </summary>
                private static string GetWmiValue(
                    string className,
                    string propertyName)
                {
                    using (var searcher =
                        new System.Management.ManagementObjectSearcher(
                            $"SELECT {propertyName} FROM {className}"
                        ))
                    {
                        foreach (System.Management.ManagementObject mo in
                                 searcher.Get())
                        {
                            object value = mo[propertyName];

                            if (value != null)
                            {
                                return value.ToString()?.Trim()
                                       ?? string.Empty;
                            }
                        }
                    }

                    return string.Empty;
                }

                /// <summary>
                /// Polls every 500 ms until the deadline of now plus timeout. It accepts the file
                /// only if its last write time is no earlier than 2 seconds before
                /// executionStartedUtc and its content is not blank. For example, a file written 1
                /// second before the start is accepted, while one written 3 seconds before is
                /// skipped and polling continues. IO and access errors are retried; any other
                /// exception propagates to the caller.
                /// </summary>
                private async Task<string> ReadReportFileAsync(
                    string path,
                    DateTime executionStartedUtc,
                    TimeSpan timeout)
                {
                    DateTime timeoutUtc =
                        DateTime.UtcNow.Add(timeout);

                    while (DateTime.UtcNow < timeoutUtc)
                    {
                        try
                        {
                            if (File.Exists(path))
                            {
                                DateTime lastWriteTimeUtc =
                                    File.GetLastWriteTimeUtc(path);

                                if (lastWriteTimeUtc >=
                                    executionStartedUtc.AddSeconds(-2))
                                {
                                    // FileShare.ReadWrite lets the open succeed while the writer
                                    // still holds the file open for writing.
                                    using (var stream =
                                        new FileStream(
                                            path,
                                            FileMode.Open,
                                            FileAccess.Read,
                                            FileShare.ReadWrite))
                                    using (var reader =
                                        new StreamReader(stream))
                                    {
                                        string content =
                                            await reader.ReadToEndAsync();

                                        // Blank content, for example a file that exists but is not
                                        // filled yet, falls through to the next poll instead of
                                        // returning.
                                        if (!string.IsNullOrWhiteSpace(content))
                                        {
                                            return content;
                                        }
                                    }
                                }
                            }
                        }
                        catch (IOException)
                        {
                            // Intel SysInfo may still have
                            // the file open briefly.
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // May happen temporarily.
                        }

                        // The delay runs after every failed attempt, including when an exception
                        // was caught, so polling never spins.
                        await Task.Delay(500);
                    }

                    return string.Empty;
                }

                /// <summary>
                /// Returns true only when the file holds a timestamp that parses and still lies in
                /// the future. A missing file returns false. An unparsable or expired value deletes
                /// the file and returns false. A read error is logged and returns false, which
                /// allows the run.
                /// </summary>
                private bool IsExecutionDisabled(
                    string backoffFile,
                    out DateTimeOffset disabledUntilUtc)
                {
                    disabledUntilUtc = default;

                    try
                    {
                        if (!File.Exists(backoffFile))
                        {
                            return false;
                        }

                        string value =
                            File.ReadAllText(backoffFile).Trim();

                        // RoundtripKind with the invariant culture reads back the O-format text
                        // that SetExecutionDisabled writes, offset included.
                        bool parsed =
                            DateTimeOffset.TryParse(
                                value,
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.RoundtripKind,
                                out disabledUntilUtc
                            );

                        if (!parsed)
                        {
                            ClearExecutionDisabled(backoffFile);
                            return false;
                        }

                        // A timestamp written 24 hours after a crash expires once that moment
                        // passes; the next check deletes the file and allows a run.
                        if (disabledUntilUtc <=
                            DateTimeOffset.UtcNow)
                        {
                            ClearExecutionDisabled(backoffFile);
                            return false;
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogWarning(
                            ex,
                            "IntelSysInfoReport: Could not read SysInfo backoff state."
                        );

                        return false;
                    }
                }

                /// <summary>
                /// Writes the timestamp in round-trip O format, which has the shape
                /// yyyy-MM-ddTHH:mm:ss.fffffff+00:00 for a UTC value. It creates the folder first
                /// if needed. A failure is only logged, so the caller continues without a persisted
                /// backoff.
                /// </summary>
                private void SetExecutionDisabled(
                    string backoffFile,
                    DateTimeOffset disabledUntilUtc)
                {
                    try
                    {
                        string directory =
                            Path.GetDirectoryName(backoffFile);

                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        File.WriteAllText(
                            backoffFile,
                            disabledUntilUtc.ToString(
                                "O",
                                CultureInfo.InvariantCulture
                            )
                        );
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError(
                            ex,
                            "IntelSysInfoReport: Failed to persist SysInfo crash backoff."
                        );
                    }
                }

                /// <summary>
                /// Deletes the file if it exists. A failure is only logged, so a stuck file is
                /// checked again on the next call.
                /// </summary>
                private void ClearExecutionDisabled(string backoffFile)
                {
                    try
                    {
                        if (File.Exists(backoffFile))
                        {
                            File.Delete(backoffFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogWarning(
                            ex,
                            "IntelSysInfoReport: Failed to remove SysInfo backoff file."
                        );
                    }
                }

                private static bool ContainsIntel(string value)
                {
                    return ContainsIgnoreCase(
                        value,
                        "Intel");
                }

                /// <summary>
                /// Returns false if either string is null, empty or whitespace. Otherwise it does
                /// an ordinal, case-insensitive search, so the result does not depend on the
                /// current culture.
                /// </summary>
                private static bool ContainsIgnoreCase(
                    string source,
                    string value)
                {
                    if (string.IsNullOrWhiteSpace(source) ||
                        string.IsNullOrWhiteSpace(value))
                    {
                        return false;
                    }

                    return source.IndexOf(
                               value,
                               StringComparison.OrdinalIgnoreCase
                           ) >= 0;
                }

                /// <summary>
                /// Example: a 5000-character string returns its first 4000 characters followed by
                /// "... [truncated, original length: 5000]". Strings at or below the limit are
                /// returned unchanged.
                /// </summary>
                private string LimitLogText(
                    string value,
                    int maxLength = 4000)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return string.Empty;
                    }

                    if (value.Length <= maxLength)
                    {
                        return value;
                    }

                    return value.Substring(0, maxLength) +
                           $"... [truncated, original length: {value.Length}]";
                }
            }
}
