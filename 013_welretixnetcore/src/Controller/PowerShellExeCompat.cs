/*
 * Runs a PowerShell script text as a separate powershell.exe (or pwsh) process and turns its
 * standard output into PSObjects for the runner code. RunCommandCompatAsyncV2 hands the script to
 * RunPowershellFileAsync. That method writes the script to a uniquely named temp file, builds the
 * command line from the parameter DTOs through BuildParameterArgPairs, and collects stdout and
 * stderr under a timeout. The public method keeps only stdout. It splits stdout into lines and
 * picks a hashtable line, a JSON line or every line, depending on the requested return value type.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public static class PowerShellExeCompat
    {
        /// <summary>
        /// Kompatibler "Wrapper" für powershell.exe (5.1) bzw. pwsh (7.x).
        /// Gibt pragmatisch PSObjects zurück (meist: Ausgabezeilen), damit der
        /// restliche Runner-Code unverändert weiterarbeiten kann.
        /// </summary>
        public static async Task<PSDataCollection<PSObject>> RunCommandCompatAsyncV2(string scriptContent,
            IEnumerable<DeploymentDataSettingParameterDto> parameters,
            DeploymentScriptReturnValueType returnValueType, TimeSpan? timeout = null,
            bool force64Bit = true, CancellationToken cancellationToken = default)
        {
            // Only stdout is used here; stderr and the exit code are discarded. Without an
            // explicit timeout the child process gets 15 minutes.
            var (stdout, _, _) = await RunPowershellFileAsync(
                scriptContent, parameters, timeout ?? TimeSpan.FromMinutes(15), force64Bit, cancellationToken);

            GlobalData.logger.LogInformation("RunCommandCompatAsyncV2 stdout: " + stdout);

            var results = new PSDataCollection<PSObject>();
            // Empty stdout yields no lines, so every branch below then returns an empty
            // collection.
            var lines = SplitLines(stdout);

            switch (returnValueType)
            {
                // None and any enum value not listed share this path. The first "@{...}" line wins
                // and is parsed into a Hashtable. Otherwise the first "{...}" line is used, and
                // otherwise every line is. For example, output "Start\n@{ReturnCode=0;
                // ReturnString='ok'}" gives one PSObject wrapping {ReturnCode=0, ReturnString=ok}.
                case DeploymentScriptReturnValueType.None:
                default:
                    // Legacy-Verhalten: Hashtable-/JSON-Objekt aus Ausgabe herausfischen
                    var htLine = lines.FirstOrDefault(IsHashtableLike);
                    if (htLine != null)
                    {
                        var ht = ParseHashtableReturnInfo(htLine);                        
                        results.Add(new PSObject(ht));
                    }
                    else
                    {
                        var json = lines.FirstOrDefault(LooksLikeJsonObject);
                        if (!string.IsNullOrWhiteSpace(json))
                        {
                            // The JSON text is wrapped as a plain string and is not parsed here.
                            results.Add(new PSObject(json));
                        }
                        else
                        {
                            // Fallback: komplette Ausgabe zeilenweise
                            foreach (var ln in lines)
                            {
                                // Empty lines are kept, so output ending in a newline adds an
                                // empty last entry.
                                results.Add(new PSObject(ln));
                            }
                        }
                    }
                    break;

                // No hashtable check here, and an "@{...}" line never matches LooksLikeJsonObject
                // because it starts with "@".
                case DeploymentScriptReturnValueType.BSIElement:
                    {
                        // Erwartet JSON-Objekt (oder 1 Element pro Zeile)
                        var json = lines.FirstOrDefault(LooksLikeJsonObject);
                        if (!string.IsNullOrWhiteSpace(json))
                            results.Add(new PSObject(json));
                        else
                            foreach (var ln in lines)
                                results.Add(new PSObject(ln));
                        break;
                    }

                // Only a line wrapped in [ ] counts; the whole array must sit on one output line
                // to be picked up.
                case DeploymentScriptReturnValueType.BSIList:
                    {
                        // Erwartet Array-JSON (oder 1 Element pro Zeile)
                        var jsonArr = lines.FirstOrDefault(LooksLikeJsonArray);
                        if (!string.IsNullOrWhiteSpace(jsonArr))
                            results.Add(new PSObject(jsonArr));
                        else
                            foreach (var ln in lines)
                                results.Add(new PSObject(ln));
                        break;
                    }
            }

            return results;
        }

        private static async Task<(string stdout, string stderr, int exitCode)> RunPowershellFileAsync(
            string scriptContent,
            IEnumerable<DeploymentDataSettingParameterDto> parameters,
            TimeSpan timeout,
            bool force64Bit,
            CancellationToken ct)
        {
            // 1) Script in temp schreiben
            var tempDir = Path.Combine(Path.GetTempPath(), "AgentPsScripts");
            Directory.CreateDirectory(tempDir);

            // A GUID file name keeps concurrent runs from overwriting each other's scripts in the
            // shared folder.
            var scriptPath = Path.Combine(tempDir, $"script_{Guid.NewGuid():N}.ps1");
            // The script is written as UTF-8 without a byte order mark.
            await File.WriteAllTextAsync(scriptPath, scriptContent, new UTF8Encoding(false), ct);

            // The finally block removes the temp script after success, failure or timeout alike.
            try
            {
                var psExe = ResolvePowerShellPath(force64Bit);

                var psi = new ProcessStartInfo
                {
                    FileName = psExe,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };

                // WICHTIG: ArgumentList kümmert sich korrekt ums Escaping
                psi.ArgumentList.Add("-NoProfile");
                psi.ArgumentList.Add("-NonInteractive");
                psi.ArgumentList.Add("-NoLogo");
                psi.ArgumentList.Add("-ExecutionPolicy");
                psi.ArgumentList.Add("Bypass");
                psi.ArgumentList.Add("-InputFormat");
                psi.ArgumentList.Add("None");
                // -File must come last among the host switches, because every argument after the
                // script path is bound to the script's own parameters.
                psi.ArgumentList.Add("-File");
                psi.ArgumentList.Add(scriptPath);

                // Parameter als echte Leerzeichen-Parameter anhängen:
                // -Name und Wert als 2 args
                foreach (var (name, value) in BuildParameterArgPairs(parameters))
                {
                    // An empty name adds only the value, and a null value adds only the switch.
                    // For a string[] parameter ExcludedFiles with value "a, b", this adds
                    // "-ExcludedFiles", "a", "b".
                    if (!string.IsNullOrEmpty(name)) psi.ArgumentList.Add($"-{name}");
                    if (value != null) psi.ArgumentList.Add(value);
                }

                using var proc = new Process { StartInfo = psi, EnableRaisingEvents = false };

                if (!proc.Start())
                    throw new InvalidOperationException("powershell.exe konnte nicht gestartet werden.");

                // IMPORTANT: Read stdout/stderr early to avoid deadlocks
                var readOutTask = proc.StandardOutput.ReadToEndAsync(ct);
                var readErrTask = proc.StandardError.ReadToEndAsync(ct);
                var waitTask = proc.WaitForExitAsync(ct);

                // The linked token fires on the timeout or on the caller's token. Either way the
                // wait below throws OperationCanceledException, which is reported as a
                // TimeoutException.
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeoutCts.CancelAfter(timeout);

                try
                {
                    await Task.WhenAll(Task.WhenAll(readOutTask, readErrTask), waitTask)
                              .WaitAsync(timeoutCts.Token);
                }
                catch (OperationCanceledException)
                {
                    try
                    {
                        // The whole process tree is killed, so processes started by the script end
                        // too. Errors here are ignored, for example when the process exits between
                        // the check and the kill.
                        if (!proc.HasExited)
                            proc.Kill(entireProcessTree: true);
                    }
                    catch
                    {
                    }
                    throw new TimeoutException($"powershell.exe Timeout nach {timeout}.");
                }

                // Both reads have already completed at this point; awaiting them only fetches the
                // text.
                var stdout = await readOutTask;
                var stderr = await readErrTask;

                // ExitCode can be read because waitTask has finished.
                return (stdout, stderr, proc.ExitCode);
            }
            finally
            {
                try
                {
                    File.Delete(scriptPath);
                }
                catch
                {
                }
            }
        }

        private static string ResolvePowerShellPath(bool force64Bit)
        {
            // If WINDIR is not set, the default Windows folder is assumed.
            var windir = Environment.GetEnvironmentVariable("WINDIR") ?? @"C:\Windows";

            if (force64Bit && Environment.Is64BitOperatingSystem)
            {
                // The Sysnative alias is visible only to 32-bit processes on 64-bit Windows and
                // leads them to the 64-bit host. In a 64-bit process the path does not exist, and
                // the code falls through to System32.
                var sysnative = Path.Combine(windir, "Sysnative", "WindowsPowerShell", "v1.0", "powershell.exe");
                if (File.Exists(sysnative)) return sysnative;
            }

            var system32 = Path.Combine(windir, "System32", "WindowsPowerShell", "v1.0", "powershell.exe");
            if (File.Exists(system32)) return system32;

            // optional: pwsh
            return "pwsh";
        }

        /// <summary>
        /// Erzeugt Parameter als (Name, Value) Paare.
        /// Für ein Argument ohne Wert: Value = null.
        /// </summary>
        private static IEnumerable<(string, string?)> BuildParameterArgPairs(
            IEnumerable<DeploymentDataSettingParameterDto>? parameters)
        {
            if (parameters == null) yield break;

            foreach (var p in parameters)
            {
                // A parameter with a null value is skipped entirely, so the script sees it as not
                // passed.
                if (p?.Value == null) continue;

                // Type matching ignores case and surrounding spaces, so "System.String[]" becomes
                // "system.string[]".
                var t = p.Type?.Trim()?.ToLowerInvariant() ?? string.Empty;

                // This test must come before the plain "string" test, because "string[]" also
                // contains "string".
                if (!string.IsNullOrWhiteSpace(t) && t.Contains("string[]"))
                {
                    // Items are split on commas, trimmed, and empty items are dropped: "a, ,b"
                    // becomes ["a","b"], and a blank value yields only the parameter name.
                    var arr = string.IsNullOrWhiteSpace(p.Value)
                        ? Array.Empty<string>()
                        : p.Value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToArray();

                    // -ExcludedFiles gefolgt von jedem Wert als separates Arg
                    yield return (p.Name, null); // "-ExcludedFiles"
                    foreach (var v in arr)
                        yield return ("", v); // "A", "B", ...
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(t) && t.Contains("string"))
                {
                    // Name muss exakt Parametername sein (Prefix "-" setzt der Caller)
                    yield return (p.Name, p.Value);
                    continue;
                }

                // bool als "-Name:$true"/"-Name:$false"
                if (p.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    yield return ($"{p.Name}:$true", null);
                    continue;
                }

                if (p.Value.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    yield return ($"{p.Name}:$false", null);
                    continue;
                }

                // Generisch: Wert normal übergeben (z.B. int als Text)
                yield return (p.Name, p.Value);
            }
        }

        private static IEnumerable<string> SplitLines(string s)
        {
            if (string.IsNullOrEmpty(s))
                return Enumerable.Empty<string>();
            // All line endings are normalized to \n before splitting: "a\r\nb\rc" gives a, b, c.
            return s.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
                    .Where(l => l != null);
        }

        private static bool IsHashtableLike(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            var t = s.TrimStart();
            // The line must start with "@{" after leading whitespace and end with "}" after
            // trailing whitespace.
            return t.StartsWith("@{") && t.TrimEnd().EndsWith("}");
        }

        private static bool LooksLikeJsonObject(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            var t = s.TrimStart();
            // "@{...}" lines do not qualify, because the first non-blank character must be "{".
            return t.StartsWith("{") && t.TrimEnd().EndsWith("}");
        }

        private static bool LooksLikeJsonArray(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            var t = s.TrimStart();
            return t.StartsWith("[") && t.TrimEnd().EndsWith("]");
        }

        // Beispiel-Parser: @{ReturnCode=0; ReturnString='...'}
        private static Hashtable ParseHashtableReturnInfo(string htLine)
        {
            var ht = new Hashtable();

            // Only unsigned digits match, so "ReturnCode=-1" leaves the key absent. Digits too
            // large for int are also left out because TryParse fails.
            var rcMatch = Regex.Match(htLine, @"ReturnCode\s*=\s*(\d+)");
            if (rcMatch.Success && int.TryParse(rcMatch.Groups[1].Value, out var rc))
                ht["ReturnCode"] = rc;

            // The lazy capture stops at the first ";" or closing brace. For "ReturnString='done'}"
            // it captures "'done'".
            var rsMatch = Regex.Match(htLine, @"ReturnString\s*=\s*(.*?)(;|\s*})");
            if (rsMatch.Success)
            {
                var raw = (rsMatch.Groups[1].Value ?? "").Trim();
                // entferne ggf. umschließende Quotes
                if (raw.StartsWith("'") && raw.EndsWith("'") && raw.Length >= 2)
                    raw = raw.Substring(1, raw.Length - 2).Replace("''", "'");
                ht["ReturnString"] = raw;
            }

            return ht;
        }
    }
}
