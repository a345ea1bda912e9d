/*
 * Runs PowerShell commands in two ways. The first runs them in process on a shared RunspacePool,
 * through PowerShell instances that are bound to the pool for one call and then disposed. The
 * second starts powershell.exe with -Command and judges success by whether anything reached
 * stderr. Instance lazily creates the pool and installs and imports the NuGet package provider
 * before returning. Create builds a runner without that setup. The async variants differ in how
 * they wait: a thread-pool Invoke, FromAsync over BeginInvoke/EndInvoke, a TaskCompletionSource
 * fed from the callback, or InvokeAsync.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using welreTix.netcore;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    public class PowerShellTaskRunner
    {
        // Singleton-Instance
        private static PowerShellTaskRunner _instance;
        /// <summary>
        /// Every PowerShell instance from GetPowerShellInstance runs on this pool, so runspace
        /// state is shared across calls.
        /// </summary>
        private readonly RunspacePool _runspacePool;

        public static PowerShellTaskRunner Instance
        {
            get
            {
                // The first access builds the pool and synchronously runs both NuGet provider
                // commands before returning. That first call waits until they finish.
                if (_instance == null)
                {                    
                    _instance = Create();
                    _instance.RunCommand<PSObject>(new PSCommand()
                        .AddCommand("Install-PackageProvider")
                        .AddParameter("Name", "NuGet")
                        .AddParameter("RequiredVersion", "2.8.5.201 ")
                        .AddParameter("Force"));
                    _instance.RunCommand<PSObject>(new PSCommand()
                        .AddCommand("Import-PackageProvider")
                        .AddParameter("Name", "NuGet")
                        .AddParameter("RequiredVersion", "2.8.5.201 "));
                }
                return _instance;
            }
        }

        public static PowerShellTaskRunner Create()
        {
            // PowerShell-Konfiguration
            InitialSessionState initialSessionState = InitialSessionState.CreateDefault();
            // Bypass applies to every runspace created by this pool.
            initialSessionState.ExecutionPolicy = Microsoft.PowerShell.ExecutionPolicy.Bypass;

            RunspacePool runspacePool = RunspaceFactory.CreateRunspacePool(initialSessionState);
            runspacePool.SetMinRunspaces(1);
            // At most 10 pipelines run at once. Further invocations wait until a runspace is free.
            runspacePool.SetMaxRunspaces(10);
            runspacePool.Open();

            return new PowerShellTaskRunner(runspacePool);
        }

        /// <summary>
        /// Protected, so outside code obtains a runner only through Create or Instance.
        /// </summary>
        protected PowerShellTaskRunner(RunspacePool runspacePool)
        {
            _runspacePool = runspacePool;
        }

        public void RunDefaultCommand()
        {
            using (var pwsh = GetPowerShellInstance())
            {
                // Beispiel: Vorgegebene Befehlskette
                pwsh.AddCommand("Write-Host").AddParameter("Object", "Hello!").Invoke();
            }
        }

        public Collection<string> RunGetModuleListCommand()
        {
            using (var pwsh = GetPowerShellInstance())
            {
                // Beispiel: Vorgegebene Befehlskette
                return pwsh.AddCommand("Get-Module").AddParameter("All").AddCommand("Out-String").Invoke<string>();
            }
        }

        public Task<Collection<PSModuleInfo>> RunGetModuleAsync()
        {
            // The blocking Invoke runs on a thread-pool thread; the instance is disposed when the
            // lambda returns.
            return Task.Run(() =>
            {
                using (var pwsh = GetPowerShellInstance())
                {
                    // Beispiel: Vorgegebene Befehlskette
                    return pwsh.AddCommand("Get-Module").Invoke<PSModuleInfo>();                    
                }
            });
        }

        public Task<Collection<PSModuleInfo>> RunGetModuleAsync_Alternate1()
        {
            // No using block here, because the instance must live until the asynchronous call
            // finishes; the continuation disposes it.
            var pwsh = GetPowerShellInstance();

            PSInvocationSettings settings = new PSInvocationSettings();
            // Get-Module is added to pwsh before BeginInvoke is called.
            pwsh.AddCommand("Get-Module");
            return Task.Factory.FromAsync(
                (callback, state) =>
                {
                    return pwsh.BeginInvoke<PSObject>(new PSDataCollection<PSObject>(),
                                                      settings,
                                                      callback,
                                                      state);
                },
                pwsh.EndInvoke,
                null).ContinueWith(runTask =>
                {
                    // The instance is disposed before the result is read. If the invocation
                    // failed, reading runTask.Result throws, and the returned task faults with an
                    // AggregateException.
                    pwsh.Dispose();
                    List<PSModuleInfo> retList = new List<PSModuleInfo>();
                    foreach (var tempObj in runTask.Result)
                    {
                        // The cast requires every output object to wrap a PSModuleInfo.
                        retList.Add((PSModuleInfo)tempObj.BaseObject);
                    }
                    return new Collection<PSModuleInfo>(retList);
                });
        }

        public Task<Collection<PSModuleInfo>> RunGetModuleAsync_Alternate2()
        {
            var taskCompletionSrc = new TaskCompletionSource<Collection<PSModuleInfo>>();
            var pwsh = GetPowerShellInstance();

            PSInvocationSettings settings = new PSInvocationSettings();
            // As above, Get-Module is added to pwsh before BeginInvoke.
            pwsh.AddCommand("Get-Module");
            // The callback completes the TaskCompletionSource with the modules, as canceled, or
            // with the exception, and it always disposes the instance.
            pwsh.BeginInvoke<PSObject>(new PSDataCollection<PSObject>(),
                                               settings,
                                               iar =>
                                               {
                                                   try
                                                   {
                                                       PSDataCollection<PSObject> result = pwsh.EndInvoke(iar);
                                                       List<PSModuleInfo> retList = new List<PSModuleInfo>();
                                                       foreach (var tempObj in result)
                                                       {
                                                           retList.Add((PSModuleInfo)tempObj.BaseObject);
                                                       }
                                                       taskCompletionSrc.TrySetResult(new Collection<PSModuleInfo>(retList));
                                                   }
                                                   catch (OperationCanceledException)
                                                   {
                                                       taskCompletionSrc.TrySetCanceled();
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                       taskCompletionSrc.TrySetException(ex);
                                                   }
                                                   finally
                                                   {
                                                       pwsh.Dispose();
                                                   }
                                               },
                                               null);
            return taskCompletionSrc.Task;
        }

        public Collection<T> RunCommand<T>(PSCommand psCommand)
        {
            using (var pwsh = GetPowerShellInstance())
            {                
                // The PSCommand replaces any commands on the instance, so all of its commands run
                // as one pipeline.
                pwsh.Commands = psCommand;
                return pwsh.Invoke<T>();
            }
        }

        public async Task<PSDataCollection<PSObject>> RunCommandAsync(PSCommand psCommand)
        {
            using (var pwsh = GetPowerShellInstance())
            {
                pwsh.Commands = psCommand;
                // The using block disposes the instance only after the awaited invocation has
                // completed.
                return await pwsh.InvokeAsync();
            }
        }

        public Collection<PSModuleInfo> RunGetModuleList_Alternate1()
        {
            // Beispiel: PSCommand-Objekt direkt verwenden
            PSCommand psCommand = new PSCommand()
                    .AddCommand("Get-Module")
                    .AddParameter("-All");
            return RunCommand<PSModuleInfo>(psCommand);
        }

        private PowerShell GetPowerShellInstance()
        {
            // The new instance is then bound to the shared pool, so its invocations run on pool
            // runspaces.
            var pwsh = PowerShell.Create(RunspaceMode.NewRunspace);
            pwsh.RunspacePool = _runspacePool;
            return pwsh;
        }


        /// <summary>
        /// Führt einen PowerShell-Befehl aus und prüft, ob Fehler auftreten.
        /// </summary>
        /// <param name="command">Der PowerShell-Befehl als string</param>
        /// <returns>true wenn erfolgreich, false wenn Fehler auftreten</returns>
        public async Task<bool> RunPowershellCommandLocal(string command)
        {                        
            // The result is logged and returned unchanged: true only if the child process wrote
            // nothing to stderr and no exception occurred.
            var _psTaskResult = await ExecutePowerShellCommand(command);
            GlobalData.logger.LogInformation("RunPowershellCommandLocal _psTaskResult " + _psTaskResult.ToString());
            return _psTaskResult;
        }       

        private Task<bool> ExecutePowerShellCommand(string command1)
        {
            return Task.Run(() =>
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-Command \"{EscapeCommandArgument(command1)}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = new Process { StartInfo = psi })
                {
                    try
                    {
                        process.Start();

                        // stderr is read in the background while stdout is read to the end, so
                        // neither pipe buffer can fill up and block the process.
                        var errorTask = process.StandardError.ReadToEndAsync();
                        string output = process.StandardOutput.ReadToEnd();
                        string error = errorTask.Result;

                        // Both streams have been read to the end before this point, so the wait
                        // cannot be blocked by a full pipe.
                        process.WaitForExit();

                        if (!string.IsNullOrEmpty(output))
                        {
                            GlobalData.logger.LogInformation($"ExecutePowerShellCommand Command > {command1} Result > {output}");
                        }

                        // Any stderr text counts as failure, whatever the exit code; the exit code
                        // is not checked.
                        if (!string.IsNullOrEmpty(error))
                        {
                            GlobalData.logger.LogError($"ExecutePowerShellCommand Command > {command1} Error > {error}");
                            return false;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Covers, for example, a failure to start powershell.exe; the error is
                        // logged and the command counts as failed.
                        GlobalData.logger.LogError($"Fehler bei der Ausführung von '{command1}': {ex.Message}");
                        return false;
                    }
                }
            });
        }

        private static string EscapeCommandArgument(string value)
        {
            // Backslashes before a quote or at the end are doubled and each quote gets a backslash,
            // so the text stays one quoted argument.
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote that is
            // added later. For example, a"b\ becomes a\"b\\, and it is passed as "a\"b\\".
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }
    }
}
