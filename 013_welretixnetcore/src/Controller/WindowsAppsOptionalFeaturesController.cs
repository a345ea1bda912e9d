/*
 * Manages Windows capabilities, also called optional features, through PowerShell.
 * SetAllAvailableFeaturesInDatabase runs Get-WindowsCapability in a child powershell.exe and trims
 * the output down to its first JSON array or object. Before deserializing, it escapes stray quotes
 * and backslashes inside Description values. The resulting features are sorted by internal name
 * and serialized, then compared with the snapshot in GlobalData.CurrentLocalCache. A new snapshot
 * replaces it only when the content differs or no snapshot exists. AddAppOptionalFeature and
 * RemoveAppOptionalFeature install or remove a single capability by name through the shared
 * PowerShellTaskRunner instance.
 */
using welreTix.netcore.Data;
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class WindowsAppsOptionalFeaturesController
    {
        private readonly ILogger<object> _logger;

        public WindowsAppsOptionalFeaturesController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns true after the cache has been compared or seeded, whether or not anything
        /// changed. It returns false if the process cannot start, the output is empty or holds no
        /// JSON, or an exception occurs.
        /// </summary>
        public async Task<bool> SetAllAvailableFeaturesInDatabase()
        {
            List<AppOptionalFeature> appOptionalFeatures = new List<AppOptionalFeature>();

            // Capabilities whose Name contains 'Language' are dropped, and each remaining one is
            // queried again by name to get its full details. Setting the console encoding to UTF-8
            // matches the StandardOutputEncoding below.
            string command = @"[Console]::OutputEncoding = [System.Text.Encoding]::UTF8; & { Get-WindowsCapability -Online | Where-Object { -not $_.Name.Contains('Language') } | ForEach-Object { Get-WindowsCapability -Online -Name $_.Name } | Select-Object DisplayName, Name, State, Description, RequiresRestart | ConvertTo-Json -Depth 3 }";

            var startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{command}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            try
            {
                using var process = Process.Start(startInfo);
                if (process == null)
                {
                    GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: PowerShell process could not be started.");
                    return false;
                }

                // Both streams are read at the same time, before waiting for exit. Reading only
                // one could let the other fill its pipe buffer and stall PowerShell.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                await Task.WhenAll(outputTask, errorTask);
                await process.WaitForExitAsync();

                string output = await outputTask;
                var errorTask2 = await errorTask;

                // Error output is only logged; it does not fail the run when standard output is
                // present.
                if (!string.IsNullOrWhiteSpace(errorTask2))
                {
                    GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase PowerShell error/output: " + errorTask2);
                }

                if (string.IsNullOrWhiteSpace(output))
                {
                    GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: PowerShell returned no output.");
                    return false;
                }

                output = RemoveByteOrderMark(output);

                // Skips any leading non-JSON text, such as warnings, and takes only the first
                // balanced array or object.
                string? jsonToken = ExtractFirstJsonToken(output);
                if (jsonToken is null)
                {
                    GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: Kein JSON-Token gefunden im PowerShell-Output. " + output);
                    return false;
                }

                // Matches each Description string value up to the closing quote that is directly
                // followed by a comma, a line break and the "RequiresRestart" key. It therefore
                // relies on pretty-printed output and on RequiresRestart coming right after
                // Description, as chosen in Select-Object.
                string patternForDescription = @"(""Description""\s*:\s*"")(?<val>.*?)(?=""\s*,\s*\r?\n\s*""RequiresRestart"")";

                string sanitizedJson = Regex.Replace(
                    jsonToken,
                    patternForDescription,
                    match =>
                    {
                        string prefix = match.Groups[1].Value;      // "Description": "
                        string val = match.Groups["val"].Value;     // Text des Strings

                        // Nicht escapte Backslashes und Anführungszeichen escapen; gültige Escape-Sequenzen bleiben erhalten.
                        val = Regex.Replace(
                            val,
                            @"\\(?:[""\\/bfnrt]|u[0-9a-fA-F]{4})|\\|""",
                            m => m.Value == "\\" ? "\\\\" : m.Value == "\"" ? "\\\"" : m.Value);

                        return prefix + val;
                    },
                    RegexOptions.Singleline
                );

                // A null deserialization result becomes an empty list, and null entries are
                // skipped, so an empty array still updates the cache with "[]".
                foreach (AppOptionalFeatureRaw appOptionalFeatureRaw in JsonConvert.DeserializeObject<List<AppOptionalFeatureRaw>>(sanitizedJson) ?? new List<AppOptionalFeatureRaw>())
                {
                    if (appOptionalFeatureRaw is null)
                        continue;

                    AppOptionalFeature aof = new()
                    {
                        FeatureInternalName = appOptionalFeatureRaw.Name,
                        FeatureShowName = appOptionalFeatureRaw.DisplayName,
                        FeatureState = appOptionalFeatureRaw.State,
                        FeatureDescription = appOptionalFeatureRaw.Description,
                        FeatureRequiresRestart = appOptionalFeatureRaw.RequiresRestart
                    };
                    appOptionalFeatures.Add(aof);

                }

                // Sorting case-insensitively by internal name keeps the stored JSON in a stable
                // order between runs.
                appOptionalFeatures = appOptionalFeatures
                    .Where(x => x != null)
                    .OrderBy(x => x.FeatureInternalName, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                string newOptionalAppFeaturesJson = JsonConvert.SerializeObject(appOptionalFeatures);

                var cachedFeatures = GlobalData.CurrentLocalCache?.LocalDeviceCache?.LocalWindowsOptionalAppFeatures;

                if (cachedFeatures is not null)
                {
                    // Writes a copy of the current cached DTO back into the cache before
                    // comparing; the values stay the same.
                    GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                    {
                        cache.LocalWindowsOptionalAppFeatures = CloneOptionalAppFeaturesDto(cachedFeatures);
                    });

                    // Compared by content rather than by string, so formatting and order
                    // differences in the stored JSON do not count as a change.
                    bool optionalAppFeaturesHasChanged = !OptionalFeatureJsonEquals(cachedFeatures.OptionalAppFeaturesJson, newOptionalAppFeaturesJson);

                    if (optionalAppFeaturesHasChanged)
                    {
                        GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: Optional app features changed.");

                        // The check time is updated only when the feature list changed, so an
                        // unchanged run keeps the earlier timestamp.
                        DeviceWindowsOptionalAppFeaturesDto currentFeatures = new()
                        {
                            DeviceId = GlobalData.DeviceId,
                            LastOptionalAppFeaturesCheck = DateTimeOffset.Now,
                            OptionalAppFeaturesJson = newOptionalAppFeaturesJson
                        };

                        GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                        {
                            cache.LocalWindowsOptionalAppFeatures = currentFeatures;
                        });
                    }
                    else
                    {
                        GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: No optional app feature changes.");
                    }
                }
                else
                {
                    GlobalData.logger.LogInformation("SetAllAvailableFeaturesInDatabase: No cached optional app features found. Using current state as initial snapshot.");

                    // With no earlier snapshot, the current list becomes the baseline without any
                    // comparison.
                    DeviceWindowsOptionalAppFeaturesDto currentFeatures = new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        LastOptionalAppFeaturesCheck = DateTimeOffset.Now,
                        OptionalAppFeaturesJson = newOptionalAppFeaturesJson
                    };

                    GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                    {
                        cache.LocalWindowsOptionalAppFeatures = currentFeatures;
                    });
                }


                return true;
            }
            catch (JsonException ex)
            {
                // Reached when the sanitized JSON still cannot be deserialized.
                GlobalData.logger.LogError(ex, "SetAllAvailableFeaturesInDatabase: Fehler beim Parsen des PowerShell-Outputs.");
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError(ex, "Fehler in SetAllAvailableFeaturesInDatabase.");
            }
            return false;
        }

        /// <summary>
        /// Copies the three fields into a new DTO and returns null for null input.
        /// </summary>
        private static DeviceWindowsOptionalAppFeaturesDto? CloneOptionalAppFeaturesDto(DeviceWindowsOptionalAppFeaturesDto? source)
        {
            if(source == null)
            {
                return null;
            }

            return new()
            {
                DeviceId = source.DeviceId,
                LastOptionalAppFeaturesCheck = source.LastOptionalAppFeaturesCheck,
                OptionalAppFeaturesJson = source.OptionalAppFeaturesJson
            };
        }

        /// <summary>
        /// Two blank inputs count as equal, and exactly one blank input counts as different.
        /// Otherwise both lists are parsed, cleared of nulls, sorted case-insensitively by internal
        /// name and compared as JSON trees. Any parse error returns false, so the caller treats it
        /// as a change and rewrites the snapshot.
        /// </summary>
        private static bool OptionalFeatureJsonEquals(string? oldJson, string? newJson)
        {
            if (string.IsNullOrWhiteSpace(oldJson) && string.IsNullOrWhiteSpace(newJson))
                return true;

            if (string.IsNullOrWhiteSpace(oldJson) || string.IsNullOrWhiteSpace(newJson))
                return false;

            try
            {
                var oldFeatures = JsonConvert.DeserializeObject<List<AppOptionalFeature>>(oldJson);
                
                if(oldFeatures == null)
                {
                    oldFeatures = new List<AppOptionalFeature>();
                }
                var newFeatures = JsonConvert.DeserializeObject<List<AppOptionalFeature>>(newJson) ?? new List<AppOptionalFeature>();

                oldFeatures = oldFeatures
                    .Where(x => x != null)
                    .OrderBy(x => x.FeatureInternalName, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                newFeatures = newFeatures
                    .Where(x => x != null)
                    .OrderBy(x => x.FeatureInternalName, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                JToken oldToken = JToken.FromObject(oldFeatures);
                JToken newToken = JToken.FromObject(newFeatures);

                return JToken.DeepEquals(oldToken, newToken);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("OptionalFeatureJsonEquals: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Strips at most one leading U+FEFF, which can precede UTF-8 output and would break JSON
        /// parsing.
        /// </summary>
        private static string RemoveByteOrderMark(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            if (input.Length > 0 && input[0] == '\uFEFF')
                return input.Substring(1);

            return input;
        }

        /// <summary>
        /// Returns the substring from the first '{' or '[' to its matching closer, or null if
        /// neither appears or the brackets never balance.
        /// </summary>
        private static string? ExtractFirstJsonToken(string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;

            // 1. Suche das erste echte JSON-Startzeichen im gesamten Output.
            int start = -1;
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '{' || input[i] == '[')
                {
                    start = i;
                    break;
                }
            }

            if (start < 0)
                return null;

            // Only the bracket kind that opened the token is counted. Inside an array, for
            // example, '{' and '}' leave the depth unchanged.
            char openChar = input[start];
            char closeChar = openChar == '{' ? '}' : ']';

            int depth = 0;
            bool inString = false;
            bool escape = false;

            // 2. Suche bis zum passenden abschließenden Zeichen, ignoriere ggf. Zeichen in Strings.
            for (int i = start; i < input.Length; i++)
            {
                char c = input[i];

                // Brackets inside string literals are ignored. A backslash marks the next
                // character as escaped, so \" does not end the string.
                if (inString)
                {
                    if (escape)
                    {
                        escape = false;
                    }
                    else if (c == '\\')
                    {
                        escape = true;
                    }
                    else if (c == '"')
                    {
                        inString = false;
                    }
                    continue;
                }

                if (c == '"')
                {
                    inString = true;
                    continue;
                }

                if (c == openChar)
                {
                    depth++;
                }
                else if (c == closeChar)
                {
                    depth--;
                    if (depth == 0)
                    {
                        // For input WARNING x [{"a":"]"}] the scan starts at '['. The ']' inside
                        // the string is skipped, and depth first returns to 0 at the final ']',
                        // which becomes the end of the returned text.
                        return input.Substring(start, i - start + 1);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs Add-WindowsCapability -Online -Name with the given name. It returns true unless the
        /// call throws, and the returned objects are not inspected.
        /// </summary>
        public bool AddAppOptionalFeature(string appOptionalFeatureName)
        {
            try
            {
                PSCommand addcmd = new PSCommand();
                addcmd.AddCommand("Add-WindowsCapability")
                    .AddParameter("Online")
                    .AddParameter("Name", appOptionalFeatureName);
                var optionalFeatureResult = PowerShellTaskRunner.Instance.RunCommand<PSObject>(addcmd);
            }
            catch (Exception ex)
            {
                _logger.LogError("AddAppOptionalFeature Command " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as AddAppOptionalFeature, using Remove-WindowsCapability; success means
        /// only that no exception was thrown.
        /// </summary>
        public bool RemoveAppOptionalFeature(string appOptionalFeatureName)
        {
            try
            {
                PSCommand addcmd = new PSCommand();
                addcmd.AddCommand("Remove-WindowsCapability")
                    .AddParameter("Online")
                    .AddParameter("Name", appOptionalFeatureName);
                var optionalFeatureResult = PowerShellTaskRunner.Instance.RunCommand<PSObject>(addcmd);
            }
            catch (Exception ex)
            {
                _logger.LogError("RemoveAppOptionalFeature Command " + ex.ToString());
                return false;
            }
            return true;
        }
    }
}
