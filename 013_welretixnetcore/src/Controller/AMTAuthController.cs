/*
 * Drives the rpc.exe tool in the agent home folder to read, activate and deactivate the device's
 * AMT configuration state. GetInfo runs the tool with arguments from AMTLeaveController and parses
 * its output as AmtInfo. Activate and Deactivate call GetInfo before and after running a
 * configuration command through ProcessEvaluation. Every child process comes from CreateProccess,
 * whose output and error handlers append to the shared _answer and _error fields, so callers clear
 * _answer before a run and read both afterwards. The public methods return null for success or for
 * no work, and a short text for each failure.
 */
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    internal class AMTAuthController
    {
        /// <summary>
        /// Full path of the executable that every process in this class launches.
        /// </summary>
        private string _name = Path.Combine(GlobalData.PATH_AGENT_HOME, "rpc.exe");
        private bool _success = false;
        /// <summary>
        /// Lines gathered by the output handler from CreateProccess; shared by all runs of this
        /// instance and cleared by Deactivate and StartConfigure.
        /// </summary>
        private string _answer = "";
        /// <summary>
        /// Lines gathered by the error handler; StartConfigure logs them together with _answer when
        /// the tool fails.
        /// </summary>
        private string _error = "";


        /// <summary>
        /// Returns the parsed state, or null when the tool produced no text, failed to start, or
        /// gave output that does not parse as AmtInfo; exceptions are logged and not rethrown.
        /// </summary>
        internal async Task<AmtInfo> GetInfo()
        {
            string proc = "";
            try
            {
                string? task = AMTLeaveController.GetInfo();
                //Start External Process
                using (Process process = CreateProccess(task))
                {
                    process.Start();
                    CancellationTokenSource token = new CancellationTokenSource();
                    // Two-minute limit, checked only after each read; the token ends the loop but
                    // is not passed to the read itself.
                    token.CancelAfter(new TimeSpan(0, 2, 0));
                    string q;
                    do
                    {
                        // Reads stdout to the end of the stream and appends each non-empty chunk;
                        // the loop leaves as soon as the process is seen as exited.
                        q = await process.StandardOutput.ReadToEndAsync();
                        if (!string.IsNullOrEmpty(q))
                            proc += q;
                        process.Refresh();
                        if (process.HasExited)
                            break;
                    } while (!token.Token.IsCancellationRequested);
                    // If stdout gave nothing, falls back to whatever text the output event handler
                    // has gathered in _answer.
                    if (string.IsNullOrEmpty(proc))
                    {
                        GlobalData.logger.LogInformation("GetInfo proc: empty : \n" + _answer);
                        proc = _answer;
                    }

                    GlobalData.logger.LogInformation("GetInfo proc: \n" + proc);
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"GetInfo1: {ex}");
            }

            // Whitespace-only output counts as no answer.
            if (string.IsNullOrWhiteSpace(proc))
                return null;
            try
            {
                AmtInfo? data = AmtInfo.FromJson(proc);
                if (data != null)
                    return data;
                else
                {
                    GlobalData.logger.LogError("amt getinfo " + proc);
                    return null;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("amt getinfo " + proc + " ex:" + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Returns null when the device is already, or becomes, deactivated in pre-provisioning
        /// state. Otherwise it returns "not found" if the state can't be read or the tool timed
        /// out, "bad value" if there is no config state, "configured as" plus the state if it is
        /// still configured afterwards, and "bad pwd" if the state can't be read after the attempt.
        /// </summary>
        internal async Task<string> Deactivate(string password)
        {
            _answer = "";
            _success = false;
            var amtInfo = await GetInfo();
            if (amtInfo != null)
            {
                var mode = amtInfo.GetConfigState();
                if (mode != null)
                {
                    // Already deactivated: returns the success value without running the tool.
                    if (mode == GetConfiguredMode.Deactivatedinpreprovisioningstate)
                        return null;
                    var option = await AMTLeaveController.Deactivate(password);
                    var exitCode = await ProcessEvaluation(option);
                    // A null exit code means ProcessEvaluation hit its five-minute limit and
                    // killed the tool; a non-null code is only logged, and its value is not
                    // checked.
                    if (exitCode != null)
                    {
                        GlobalData.logger.LogInformation($"AMT DEACTIVATE EXCODE : {exitCode.Value} | Before Delay");


                        // Waits two seconds before reading the state again, so the change has time
                        // to show.
                        await Task.Delay(2000);
                        GlobalData.logger.LogInformation($"AMT DEACTIVATE | After Delay");
                        amtInfo = await GetInfo();
                        mode = amtInfo?.GetConfigState();
                        if (mode != null)
                        {
                            // For example, a re-read state that is still an activated one gives
                            // "configured as " followed by that state's text.
                            return mode == GetConfiguredMode.Deactivatedinpreprovisioningstate ? null : "configured as " + mode;

                        }
                        else
                            return "bad pwd";

                    }
                    else
                        return "not found";

                }
                else
                    return "bad value";
            }
            else
                return "not found";


        }

        /// <summary>
        /// Returns null when the configure run exits with code 0. On failure it reads the state
        /// again: for CCM, any state other than deactivated gives "testactivate" and a deactivated
        /// state gives the error text; for ACM, ActivatedinACM gives "testactivate" and any other
        /// state gives the error text. A missing state before the run gives "not found".
        /// </summary>
        internal async Task<string> Activate(bool isCCM)
        {
            var amtInfo = await GetInfo();
            if (amtInfo != null)
            {
                var mode = amtInfo.GetConfigState();
                if (mode != null)
                {
                    // Null means the tool exited with 0; any other value is an error description.
                    var answer = await StartConfigure(isCCM);
                    if (!string.IsNullOrEmpty(answer))
                    {
                        amtInfo = await GetInfo();
                        if (amtInfo != null)
                        {
                            mode = amtInfo.GetConfigState();
                            if (mode != null)
                            {
                                if (isCCM && mode != null)
                                {
                                    if (mode != GetConfiguredMode.Deactivatedinpreprovisioningstate)
                                    {
                                        GlobalData.logger.LogError("modeCCM " + mode + " ex:" + answer);
                                        return "testactivate";
                                    }
                                    else
                                        return answer;
                                }
                                else
                                if (!isCCM && mode != null)
                                {

                                    if (mode == GetConfiguredMode.ActivatedinACM)
                                    {
                                        return "testactivate";
                                    }
                                    else
                                    {
                                        GlobalData.logger.LogError("modeACM " + mode + " ex:" + answer);
                                        return answer;
                                    }
                                }
                                else
                                    return answer;
                            }
                            else
                                return answer;
                        }
                        else
                            return answer;
                    }
                    else
                        return null;

                }
                else
                    return "not found";
            }
            else
                return "not found";


        }

        /// <summary>
        /// Clears the shared output, builds the activation arguments and runs the tool. It returns
        /// null on exit code 0, "amt exeption N" for a nonzero code N after logging the captured
        /// stderr and stdout, and "canceled" on timeout.
        /// </summary>
        private async Task<string> StartConfigure(bool isCCM)
        {
            _answer = "";
            _success = false;
            string? option = await AMTLeaveController.GetActivated(isCCM);
            GlobalData.logger.LogInformation("StartConfigure OPTIONS: " + option);
            // When the arguments equal this exact text, the tool is not launched and "not jet" is
            // returned.
            if (option != " -jwt  -DNS_SUFFIX")
            {
                var exitCode = await ProcessEvaluation(option);
                if (exitCode != null)
                {
                    if (exitCode == 0)
                        return null;
                    else
                    {
                        // For example, with stderr "x" and no stdout lines, this logs "errordata
                        // for amt x" followed by a newline.
                        string err = (!string.IsNullOrEmpty(_error) ? "errordata for amt " + _error : "") + (!string.IsNullOrEmpty(_answer) ? "answer for amt" + _answer : "");
                        GlobalData.logger.LogError(err);
                        return "amt exeption " + exitCode;
                    }
                }
                else
                    return "canceled";
            }
            else
                return "not jet";
        }
        /// <summary>
        /// Runs the tool with the given arguments, streams its output and error lines into the
        /// handlers, and polls every 100 ms for exit. It returns the exit code if the process ends
        /// within five minutes; otherwise it kills the process, ignores a failed kill and returns
        /// null.
        /// </summary>
        private async Task<int?> ProcessEvaluation(string option)
        {
            using (Process process = CreateProccess(option))
            {
                process.Start();
                // Asynchronous line reading can only begin after Start; the data events fire only
                // once it has begun.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();


                CancellationTokenSource token = new CancellationTokenSource();
                token.CancelAfter(new TimeSpan(0, 5, 0));

                do
                {
                    await Task.Delay(100);
                    if (process.HasExited)
                        break;
                } while (!token.Token.IsCancellationRequested);

                if (!token.IsCancellationRequested)
                {
                    return process.ExitCode;
                }
                else
                {
                    if (!process.HasExited)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch
                        {
                        }
                    }
                    return null;
                }


            }
        }

        /// <summary>
        /// Builds the process without starting it; the caller owns and disposes it. Redirecting the
        /// streams requires UseShellExecute to be false.
        /// </summary>
        private Process CreateProccess(string option)
        {
            Process? process = new Process();


            ProcessStartInfo? startInfo = new ProcessStartInfo(_name, option)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,

                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                Verb = "runas"
            };
            process.EnableRaisingEvents = true;
            process.StartInfo = startInfo;
            process.OutputDataReceived += (sender, e) =>
            {
                // Null Data marks the end of the stream and empty lines are skipped; every other
                // line is appended with a newline.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    _answer += e.Data + Environment.NewLine;

                }
            };
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    _error += e.Data + Environment.NewLine;
                }
            };
            return process;
        }
    }
}
