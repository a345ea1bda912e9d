/*
 * Finds the highest installed .NET Windows Desktop runtime whose major version matches the
 * assembly's target framework and whose minor version is 0, and installs or updates it when it is
 * missing or out of date. It does this by running "dotnet --list-runtimes".
 * EnsureRequiredRuntimeInstalled handles the first installation and CheckAndUpdateRequiredRuntime
 * handles the periodic refresh. Both hold one lock, read RuntimeSource.json, and then take one of
 * two paths: InstallFromCustomerShare for a customer-hosted installer URL, or
 * ResolveLatestInstaller followed by InstallSelectedRuntime for Microsoft's release metadata. On
 * both paths the installer is downloaded to a ".download" file in a shared cache folder, checked
 * by SHA-512 and/or an Authenticode check, moved into place, run silently, and then the runtime is
 * detected again. A timestamp file in that cache records the last successful check, and older
 * methods check folder names or download fixed installers into GlobalData.DownloadFolder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Versioning;

namespace welreTix.agent_Updater.Controller
{
    /// <summary>
    /// Installs the .NET desktop runtime the solution builds for when the agent updater starts
    /// and refreshes it every 24 hours.
    /// New customer installations therefore receive the runtime before supervision starts;
    /// periodic checks keep long-running nodes aligned with Microsoft's current patch.
    /// </summary>
    public class NetCoreUpdateController
    {
        /// <summary>
        /// Serializes EnsureRequiredRuntimeInstalled and CheckAndUpdateRequiredRuntime so two
        /// installs never overlap. CheckAndUpdateRequiredRuntime calls
        /// EnsureRequiredRuntimeInstalled while already holding the lock, which works because C#
        /// lock is reentrant on the same thread.
        /// </summary>
        private readonly object _runtimeLock = new object();
        /// <summary>
        /// Compared with the timestamp persisted on disk, so this 24-hour spacing survives process
        /// restarts.
        /// </summary>
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromHours(24);
        /// <summary>
        /// Compared only with the in-memory _lastUpdateAttemptUtc, so the one-hour back-off starts
        /// over whenever the process restarts.
        /// </summary>
        private static readonly TimeSpan FailureRetryInterval = TimeSpan.FromHours(1);
        /// <summary>
        /// MinValue makes the first periodic attempt in a process never throttled by
        /// FailureRetryInterval, because now minus MinValue always exceeds one hour.
        /// </summary>
        private DateTime _lastUpdateAttemptUtc = DateTime.MinValue;
        /// <summary>
        /// Written only by the fixed-version download methods, each time just before it chooses an
        /// x64 or x86 installer.
        /// </summary>
        private bool is64bit = false;
        // Set when runtime provisioning failed (missing installer, download error, offline host, ...).
        internal bool installFailed = false;

        /// <summary>
        /// Runs the full detect-and-provision path once; callers read the outcome from
        /// installFailed, not from a return value.
        /// </summary>
        public void StartNetCoreCheck()
        {
            installFailed = !EnsureRequiredRuntimeInstalled();
        }

        /// <summary>
        /// Shape of RuntimeSource.json. With no file present, the default Mode "Microsoft" selects
        /// the release-metadata path and the URL properties stay null.
        /// </summary>
        private sealed class RuntimeSourceSettings
        {
            [Newtonsoft.Json.JsonProperty("Mode")]
            public string Mode { get; set; } = "Microsoft";
            [Newtonsoft.Json.JsonProperty("InstallerUrlX64")]
            public string InstallerUrlX64 { get; set; }
            [Newtonsoft.Json.JsonProperty("InstallerUrlX86")]
            public string InstallerUrlX86 { get; set; }
            [Newtonsoft.Json.JsonProperty("AllowHttp")]
            public bool AllowHttp { get; set; }
        }

        /// <summary>
        /// Returns defaults when the file is absent, and throws InvalidDataException for unreadable
        /// content or an unknown Mode. In CustomerFile mode it also throws for a URL that fails
        /// validation. Callers catch these exceptions and report provisioning as failed.
        /// </summary>
        private static RuntimeSourceSettings ReadRuntimeSourceSettings()
        {
            string path = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "RuntimeSource.json");
            // A missing file is not an error: the host simply uses Microsoft's metadata.
            if (!File.Exists(path))
            {
                return new RuntimeSourceSettings();
            }

            var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<RuntimeSourceSettings>(
                File.ReadAllText(path));
            // Newtonsoft returns null when the content is, for example, the JSON literal null, and
            // that case is rejected instead of being treated as default settings.
            if (settings == null)
            {
                throw new InvalidDataException("Empty runtime source configuration.");
            }

            // Mode is matched case-insensitively, and Microsoft mode skips URL validation entirely
            // because the URL properties are not used there.
            if (string.Equals(settings.Mode, "Microsoft", StringComparison.OrdinalIgnoreCase))
            {
                return settings;
            }
            if (!string.Equals(
                settings.Mode,
                "CustomerFile",
                StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("RuntimeSource.json: Mode must be Microsoft or CustomerFile.");
            }

            // Only the URL for the current OS architecture is validated; the other one may be
            // empty or invalid without causing an error.
            string rawUrl = Environment.Is64BitOperatingSystem
                ? settings.InstallerUrlX64
                : settings.InstallerUrlX86;
            Uri url;
            if (!Uri.TryCreate(rawUrl, UriKind.Absolute, out url) ||
                (url.Scheme != Uri.UriSchemeHttps &&
                 !(settings.AllowHttp && url.Scheme == Uri.UriSchemeHttp)) ||
                !string.IsNullOrEmpty(url.UserInfo) ||
                (!url.AbsolutePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) &&
                 !url.AbsolutePath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidDataException(
                    "Customer runtime URL must point to an EXE/MSI over HTTPS (HTTP needs AllowHttp=true).");
            }
            return settings;
        }

        /// <summary>
        /// Relies on ReadRuntimeSourceSettings having already validated the same architecture's
        /// URL; the Uri constructor throws for a null or relative value.
        /// </summary>
        private static Uri GetCustomerInstallerUrl(RuntimeSourceSettings settings)
        {
            string raw = Environment.Is64BitOperatingSystem
                ? settings.InstallerUrlX64
                : settings.InstallerUrlX86;
            return new Uri(raw, UriKind.Absolute);
        }

        // Major version of the desktop runtime the agent worker requires: the one the solution
        // builds for, read from the updater's own TargetFramework.
        public static readonly int RequiredRuntimeMajorVersion = new FrameworkName(
            typeof(NetCoreUpdateController).Assembly.GetCustomAttribute<TargetFrameworkAttribute>().FrameworkName).Version.Major;
        // Microsoft's release channel for the required major carries a .0 minor version.
        private const int RequiredRuntimeMinorVersion = 0;
        /// <summary>
        /// Microsoft's per-channel metadata file; for a required major of 9 this yields
        /// ".../release-metadata/9.0/releases.json".
        /// </summary>
        private static string ReleasesUrl => "https://builds.dotnet.microsoft.com/dotnet/release-metadata/" +
            RequiredRuntimeMajorVersion.ToString() + "." + RequiredRuntimeMinorVersion.ToString() + "/releases.json";
        private static string RuntimeLabel => ".NET " + RequiredRuntimeMajorVersion.ToString();
        /// <summary>
        /// One folder under the machine-wide application data directory holds the release metadata,
        /// the cached installers, the customer install markers and the last-success timestamp.
        /// </summary>
        private static string CacheDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ServiceSecurity", "RuntimeCache");

        /// <summary>
        /// Returns null when no matching runtime is found or detection fails; the callers treat
        /// both cases as "not installed".
        /// </summary>
        public Version GetInstalledRequiredRuntimeVersion()
        {
            return GetInstalledRuntimeVersion(RequiredRuntimeMajorVersion);
        }

        /// <summary>
        /// Detection runs the 64-bit-aware dotnet host and keeps only Microsoft.WindowsDesktop.App
        /// entries. It returns the highest version with the given major and the required minor.
        /// Every failure path, including a missing host, a timeout, a non-zero exit or an
        /// exception, returns null.
        /// </summary>
        private static Version GetInstalledRuntimeVersion(int majorVersion)
        {
            // On a 64-bit OS, ProgramW6432 points at the native Program Files folder even when
            // this process runs as 32-bit, so the x64 dotnet host is found rather than the x86
            // one.
            string programFiles = Environment.Is64BitOperatingSystem
                ? (Environment.GetEnvironmentVariable("ProgramW6432") ?? "C:\\Program Files")
                : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string dotnetPath = Path.Combine(programFiles, "dotnet", "dotnet.exe");

            try
            {
                // Without the dotnet host at that path no runtime can be listed, so the runtime is
                // reported as absent.
                if (!File.Exists(dotnetPath))
                {
                    return null;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(dotnetPath, "--list-runtimes");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return null;
                    }

                    // Reading all output before waiting keeps the child from blocking on a full
                    // output pipe while this thread waits for it to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    // Allows 15 seconds; a hung or failed host is killed if still running and
                    // treated as reporting no runtime.
                    if (!process.WaitForExit(15000) || process.ExitCode != 0)
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        return null;
                    }

                    Version selected = null;
                    // Each line has the form "Microsoft.WindowsDesktop.App 9.0.5 [path]", and
                    // ASP.NET Core and NETCore.App lines are skipped.
                    foreach (string line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!line.StartsWith("Microsoft.WindowsDesktop.App ", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        // Takes the text between the product name and the next space, for example
                        // "9.0.5" from the line above.
                        string versionText = line.Substring("Microsoft.WindowsDesktop.App ".Length).Split(' ')[0];
                        Version candidate;
                        // Only <required major>.0.x versions count, and among them the highest
                        // wins. Example: 9.0.1 and 9.0.5 both installed gives 9.0.5.
                        if (Version.TryParse(versionText, out candidate) &&
                            candidate.Major == majorVersion &&
                            candidate.Minor == RequiredRuntimeMinorVersion &&
                            (selected == null || candidate > selected))
                        {
                            selected = candidate;
                        }
                    }
                    return selected;
                }
            }
            catch (Exception exception)
            {
                // The error is logged and null is returned, so a detection fault leads callers to
                // attempt an installation rather than to stop.
                GlobalData.logger.Error("Runtime detection failed: " + exception);
                return null;
            }
        }

        /// <summary>
        /// Each call starts a new dotnet process, so the install paths below repeat this detection
        /// after every step that could change the result.
        /// </summary>
        public bool IsRequiredRuntimeInstalled()
        {
            return GetInstalledRequiredRuntimeVersion() != null;
        }

        /// <summary>
        /// Returns true at once when the runtime is already present. Otherwise it installs from the
        /// configured source and re-detects the runtime, persisting the success timestamp only when
        /// the runtime is now found. Exceptions never escape: they set installFailed, are logged,
        /// and produce false.
        /// </summary>
        public bool EnsureRequiredRuntimeInstalled()
        {
            lock (_runtimeLock)
            {
                // Clears any earlier failure flag, because the runtime may have been installed
                // since by another path or by hand.
                if (IsRequiredRuntimeInstalled())
                {
                    installFailed = false;
                    return true;
                }

                try
                {
                    RuntimeSourceSettings runtimeSettings = ReadRuntimeSourceSettings();
                    if (string.Equals(
                        runtimeSettings.Mode,
                        "CustomerFile",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // Passing true lets a previously cached, Microsoft-signed customer
                        // installer be used when the share cannot be reached, which matters on a
                        // host that has no runtime yet.
                        InstallFromCustomerShare(runtimeSettings, true);
                    }
                    else
                    {
                        // Passing true allows falling back to the cached releases.json when
                        // Microsoft's metadata endpoint is unreachable.
                        RuntimeInstaller installer = ResolveLatestInstaller(true);
                        if (installer == null)
                        {
                            throw new InvalidOperationException("No usable " + RuntimeLabel + " runtime release metadata is available.");
                        }
                        InstallSelectedRuntime(installer);
                    }
                    // Success is decided by detecting the runtime again, not by the installer's
                    // own result; a customer install skipped as a downgrade still counts as
                    // success if a runtime is present.
                    installFailed = !IsRequiredRuntimeInstalled();
                    if (!installFailed)
                    {
                        // Writing the timestamp here means the next periodic check within 24 hours
                        // returns immediately.
                        PersistSuccessfulCheck();
                    }
                }
                catch (Exception exception)
                {
                    // Any failure, from configuration, network, signature, hash or installer, ends
                    // here, so the method reports the outcome only through its bool and
                    // installFailed.
                    installFailed = true;
                    GlobalData.logger.Error("Provisioning " + RuntimeLabel + " failed: " + exception);
                }
                return !installFailed;
            }
        }

        // Checks for a runtime update every 24 hours; failed attempts are retried after an hour.
        // The persisted timestamp keeps the installed updater from downloading a Microsoft
        // runtime on every service restart. A newer version is installed and verified before
        // the check is recorded as successful.
        public bool CheckAndUpdateRequiredRuntime()
        {
            lock (_runtimeLock)
            {
                // A missing runtime goes through the full first-install path, which re-enters the
                // lock already held.
                Version installedVersion = GetInstalledRequiredRuntimeVersion();
                if (installedVersion == null)
                {
                    return EnsureRequiredRuntimeInstalled();
                }

                DateTime now = DateTime.UtcNow;
                // For example, if the last success was 10 hours ago the method returns true
                // without any network access. A missing or unreadable timestamp gives MinValue, so
                // the check is due.
                if (now - ReadLastSuccessfulCheckUtc() < UpdateInterval)
                {
                    return true;
                }
                // For example, if an attempt 30 minutes ago failed, the method returns false
                // without trying again; a successful attempt is instead stopped by the check above
                // because it persisted a timestamp.
                if (now - _lastUpdateAttemptUtc < FailureRetryInterval)
                {
                    return false;
                }

                // Recorded before the attempt, so an exception inside the try still throttles the
                // next attempt by an hour.
                _lastUpdateAttemptUtc = now;
                try
                {
                    RuntimeSourceSettings periodicSettings = ReadRuntimeSourceSettings();
                    if (string.Equals(
                        periodicSettings.Mode,
                        "CustomerFile",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // Passing false means a periodic check never falls back to a cached
                        // customer installer; an unreachable share makes the check fail and retry
                        // in an hour.
                        InstallFromCustomerShare(periodicSettings, false);
                    }
                    else
                    {
                        // Passing false disables the cached-metadata fallback, so when the
                        // endpoint is unreachable this throws and the check is logged as failed.
                        RuntimeInstaller latest = ResolveLatestInstaller(false);
                        if (latest == null)
                        {
                            throw new InvalidDataException("No current " + RuntimeLabel + " release metadata available.");
                        }
                        // Installs only a strictly newer release; an equal or older latest version
                        // leaves the runtime untouched but still counts as a successful check.
                        if (latest.Version > installedVersion)
                        {
                            GlobalData.logger.Info("Updating " + RuntimeLabel + " runtime from " + installedVersion +
                                " to " + latest.Version + ".");
                            InstallSelectedRuntime(latest);
                            Version installedAfter = GetInstalledRequiredRuntimeVersion();
                            // Re-detects after installing, and if the highest matching version is
                            // still below the target it throws, so the check is not recorded as
                            // successful.
                            if (installedAfter == null || installedAfter < latest.Version)
                            {
                                throw new InvalidOperationException(
                                    "Installed runtime version was not updated to " + latest.Version);
                            }
                        }
                    }
                    // Reached both when an update was installed and when nothing newer existed, so
                    // in either case the next check waits 24 hours.
                    PersistSuccessfulCheck();
                    return true;
                }
                catch (Exception exception)
                {
                    GlobalData.logger.Error("Periodic " + RuntimeLabel + " runtime update failed: " + exception);
                    return false;
                }
            }
        }

        /// <summary>
        /// Downloads the channel's releases.json and returns the installer it describes, caching
        /// the raw JSON for later offline use. Parse and validation errors from ParseInstaller
        /// propagate like network errors.
        /// </summary>
        private RuntimeInstaller ResolveLatestInstaller(bool allowCachedMetadata)
        {
            Directory.CreateDirectory(CacheDirectory);
            string metadataPath = Path.Combine(
                CacheDirectory,
                "net" + RequiredRuntimeMajorVersion.ToString() + "-releases.json");
            string json;
            try
            {
                // Uses 20-second timeouts with the system proxy and the process's default
                // credentials, so proxies that need Windows authentication are handled.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ReleasesUrl);
                request.Method = "GET";
                request.Timeout = 20000;
                request.ReadWriteTimeout = 20000;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Proxy = WebRequest.GetSystemWebProxy();
                if (request.Proxy != null)
                {
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
                // The JSON is parsed before it is cached, so a response that fails validation
                // never replaces a good cached copy.
                RuntimeInstaller installer = ParseInstaller(json);
                // The new content goes to a temporary file first, and the old copy is deleted
                // before the move because File.Move does not overwrite an existing file.
                string tempPath = metadataPath + ".tmp";
                File.WriteAllText(tempPath, json, System.Text.Encoding.UTF8);
                if (File.Exists(metadataPath))
                {
                    File.Delete(metadataPath);
                }
                File.Move(tempPath, metadataPath);
                return installer;
            }
            catch (Exception exception)
            {
                // Without permission to use the cache, or with no cached file, the original
                // exception is rethrown with its stack trace intact.
                if (!allowCachedMetadata || !File.Exists(metadataPath))
                {
                    throw;
                }
                GlobalData.logger.Warn("Release metadata unreachable; attempting cached offline installer: " + exception.Message);
                // The cached metadata is validated again by ParseInstaller, so a corrupt cache
                // still causes an error rather than an install.
                json = File.ReadAllText(metadataPath, System.Text.Encoding.UTF8);
                return ParseInstaller(json);
            }
        }

        /// <summary>
        /// Downloads the customer-hosted installer into the cache and requires a valid Microsoft
        /// signature. It rejects a wrong major version and skips downgrades. It runs the installer
        /// only when the runtime is missing or the installer's SHA-512 differs from the one
        /// recorded after the last successful install from this URL.
        /// </summary>
        private void InstallFromCustomerShare(
            RuntimeSourceSettings settings,
            bool allowOfflineCache)
        {
            Directory.CreateDirectory(CacheDirectory);
            Uri source = GetCustomerInstallerUrl(settings);
            string extension = Path.GetExtension(source.AbsolutePath).ToLowerInvariant();
            string architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            // The first 20 hex characters of the URL's SHA-256 go into the cache name, so
            // different URLs never share an installer file or marker; the name looks like
            // "customer-net9-x64-" followed by those characters and the extension.
            string urlHash = ComputeStringSha256(source.AbsoluteUri);
            string cacheStem = "customer-net" + RequiredRuntimeMajorVersion + "-" + architecture + "-" + urlHash;
            string destination = Path.Combine(CacheDirectory, cacheStem + extension);
            string download = destination + ".download";
            // Holds the SHA-512 of the installer last installed successfully from this URL, which
            // lets an unchanged file on the share be skipped.
            string markerPath = Path.Combine(CacheDirectory, cacheStem + ".installed.sha512");
            // Captured before any download so that a missing runtime forces an installer run even
            // when the marker matches.
            bool installIsMissing = !IsRequiredRuntimeInstalled();
            string localHash = string.Empty;
            // Evaluated before the download replaces anything, so the fallback below knows whether
            // a signed copy existed beforehand.
            bool cachedInstallerUsable = File.Exists(destination) && IsMicrosoftSignedInstaller(destination);

            try
            {
                // Removes a partial file left by an earlier interrupted download before writing a
                // new one.
                if (File.Exists(download))
                {
                    File.Delete(download);
                }
                using (RuntimeWebClient client = new RuntimeWebClient())
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                    if (client.Proxy != null)
                    {
                        client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    client.DownloadFile(source, download);
                }
                // The signature is checked on the staged file, so an unsigned download never
                // overwrites the cached installer.
                if (!IsMicrosoftSignedInstaller(download))
                {
                    throw new InvalidDataException("Customer runtime installer is not signed by Microsoft or its signature is invalid.");
                }
                localHash = ComputeFileSha512(download);
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Move(download, destination);
            }
            catch (Exception exception)
            {
                // Cleans up the staged file whether the download itself or the signature check
                // failed.
                if (File.Exists(download))
                {
                    File.Delete(download);
                }
                // Only the first-install path may fall back, and only to a copy that was present
                // and signed before this attempt; otherwise the error is wrapped with just the
                // host name.
                if (!allowOfflineCache || !cachedInstallerUsable)
                {
                    throw new IOException("Customer runtime download failed: " + source.Host, exception);
                }
                // The cached file's hash takes the place of the download's hash for the marker
                // comparison below.
                localHash = ComputeFileSha512(destination);
                GlobalData.logger.Warn("Customer runtime server unavailable; using verified cached installer: " + exception.Message);
            }

            Version installedBefore = GetInstalledRequiredRuntimeVersion();
            // Only .exe installers yield a version from their version resource; an MSI returns
            // null, so the major and downgrade checks below are skipped for it.
            Version installerVersion = GetPackageVersionIfAvailable(destination);
            // For example, a file reporting 8.0.11 while the required major is 9 is rejected
            // before it runs.
            if (installerVersion != null && installerVersion.Major != RequiredRuntimeMajorVersion)
            {
                throw new InvalidDataException("Customer installer version does not match required .NET major version.");
            }
            // Returns without error, so the caller treats the existing, newer runtime as the
            // successful result.
            if (installedBefore != null && installerVersion != null && installerVersion < installedBefore)
            {
                GlobalData.logger.Warn("Customer share holds an older runtime version; skipping downgrade.");
                return;
            }

            // For example, if the share still serves the same file, the hashes match and the
            // installer is not rerun on every periodic check.
            string previous = File.Exists(markerPath) ? File.ReadAllText(markerPath).Trim() : string.Empty;
            if (!installIsMissing && string.Equals(previous, localHash, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The helper treats non-zero exit codes other than the two restart codes as failure
            // and also requires the runtime to be detected afterwards.
            if (!InstallRequiredRuntimeAndVerify(destination))
            {
                throw new InvalidOperationException("Customer-hosted runtime package installation failed.");
            }
            Version installedAfter = GetInstalledRequiredRuntimeVersion();
            // Re-detects to make sure the required runtime exists and that its highest version did
            // not drop below what was installed before.
            if (installedAfter == null || (installedBefore != null && installedAfter < installedBefore))
            {
                throw new InvalidOperationException(
                    "Runtime package did not install the required version or downgraded it.");
            }
            // Written only after a verified install, so a failed run leaves the old marker and the
            // next attempt runs the installer again.
            File.WriteAllText(markerPath, localHash);
            GlobalData.logger.Info("Customer-hosted " + RuntimeLabel + " runtime installed; version " + installedAfter);
        }

        /// <summary>
        /// Returns upper-case hex truncated to its first 20 characters, used only to make cache
        /// file names distinct for each URL.
        /// </summary>
        private static string ComputeStringSha256(string value)
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
                return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty).Substring(0, 20);
            }
        }

        /// <summary>
        /// Returns all 128 upper-case hex characters of the file's SHA-512, the format stored in
        /// the customer install marker.
        /// </summary>
        private static string ComputeFileSha512(string path)
        {
            using (System.Security.Cryptography.SHA512 sha = System.Security.Cryptography.SHA512.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Prefers ProductVersion over FileVersion and extracts the first dotted number with three
        /// or four parts; for example "9.0.5 build" gives 9.0.5. A non-exe file, an empty value, no
        /// match or any exception returns null, which disables the version checks.
        /// </summary>
        private static Version GetPackageVersionIfAvailable(string path)
        {
            if (!path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                string value = info.ProductVersion;
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = info.FileVersion;
                }
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }
                var match = System.Text.RegularExpressions.Regex.Match(value, @"\d+\.\d+\.\d+(?:\.\d+)?");
                Version parsed;
                return match.Success && Version.TryParse(match.Value, out parsed) ? parsed : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads "latest-release", finds the release entry with exactly that version string, and
        /// returns the first Windows Desktop .exe installer for this OS architecture. That
        /// installer must have an HTTPS URL on one of two Microsoft download hosts and a
        /// 128-character hex SHA-512.
        /// </summary>
        private static RuntimeInstaller ParseInstaller(string json)
        {
            Newtonsoft.Json.Linq.JObject document = Newtonsoft.Json.Linq.JObject.Parse(json);
            string latestRelease = (string)document["latest-release"];
            Version latestVersion;
            // Only a latest-release of the form <required major>.0.x is accepted, so metadata for
            // another channel can never select an installer.
            if (!Version.TryParse(latestRelease, out latestVersion) ||
                latestVersion.Major != RequiredRuntimeMajorVersion ||
                latestVersion.Minor != RequiredRuntimeMinorVersion)
            {
                throw new InvalidDataException("Invalid latest " + RuntimeLabel + " release version.");
            }

            // A missing or non-array "releases" node means the metadata cannot name an installer.
            Newtonsoft.Json.Linq.JArray releases = document["releases"] as Newtonsoft.Json.Linq.JArray;
            if (releases == null)
            {
                throw new InvalidDataException("Missing releases array.");
            }
            // The runtime identifier must match the OS, not the process, so a 32-bit updater on
            // 64-bit Windows still installs the x64 runtime.
            string rid = Environment.Is64BitOperatingSystem ? "win-x64" : "win-x86";
            foreach (Newtonsoft.Json.Linq.JToken release in releases)
            {
                // The entry is compared with the latest-release string exactly, so "9.0.5" does
                // not match an entry written as "9.0.05".
                if (!string.Equals((string)release["release-version"], latestRelease, StringComparison.Ordinal))
                {
                    continue;
                }
                // If the matching release has no windowsdesktop file list, the loop stops and the
                // final "no installer" exception is thrown.
                Newtonsoft.Json.Linq.JArray packageFiles = release["windowsdesktop"]?["files"] as Newtonsoft.Json.Linq.JArray;
                if (packageFiles == null)
                {
                    break;
                }
                foreach (Newtonsoft.Json.Linq.JToken file in packageFiles)
                {
                    string fileName = (string)file["name"];
                    string fileRid = (string)file["rid"];
                    string url = (string)file["url"];
                    string hash = (string)file["hash"];
                    // Skips files for other architectures and any name that is not a
                    // "windowsdesktop-runtime-" .exe, such as zip archives.
                    if (!string.Equals(fileRid, rid, StringComparison.OrdinalIgnoreCase) ||
                        string.IsNullOrWhiteSpace(fileName) ||
                        !fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
                        !fileName.StartsWith("windowsdesktop-runtime-", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                        Uri uri;
                        // The first file that passes the name filter must also pass these checks;
                        // if it fails, the method throws instead of trying later files.
                        if (!Uri.TryCreate(url, UriKind.Absolute, out uri) ||
                            uri.Scheme != Uri.UriSchemeHttps ||
                            (!uri.Host.Equals("builds.dotnet.microsoft.com", StringComparison.OrdinalIgnoreCase) &&
                             !uri.Host.Equals("download.visualstudio.microsoft.com", StringComparison.OrdinalIgnoreCase)) ||
                            string.IsNullOrWhiteSpace(hash) || hash.Length != 128 || !hash.All(Uri.IsHexDigit))
                        {
                            throw new InvalidDataException("Invalid runtime download metadata.");
                        }
                    // The cache file name is built from version and rid rather than taken from
                    // metadata; for example, 9.0.5 on x64 gives
                    // "windowsdesktop-runtime-9.0.5-win-x64.exe".
                    return new RuntimeInstaller
                    {
                        Version = latestVersion,
                        Url = url,
                        FileName = "windowsdesktop-runtime-" + latestVersion + "-" + rid + ".exe",
                        Sha512 = hash
                    };
                }
                // Only the first release entry matching latest-release is examined; if it has no
                // suitable file, the exception below follows.
                break;
            }
            throw new InvalidDataException("No Desktop Runtime installer found for " + rid);
        }

        /// <summary>
        /// Carries the version, download URL, cache file name and expected SHA-512 from
        /// ParseInstaller to InstallSelectedRuntime and the version comparison.
        /// </summary>
        private sealed class RuntimeInstaller
        {
            internal Version Version;
            internal string Url;
            internal string FileName;
            internal string Sha512;
        }

        /// <summary>
        /// Reuses the cached installer when it exists and passes both the hash and signature
        /// checks; otherwise it downloads, verifies and moves a fresh copy into place. It then runs
        /// the installer and throws if the runtime is not detected afterwards.
        /// </summary>
        private void InstallSelectedRuntime(RuntimeInstaller installer)
        {
            Directory.CreateDirectory(CacheDirectory);
            string destination = Path.Combine(CacheDirectory, installer.FileName);
            string download = destination + ".download";

            // Both checks run again on every use, so a cached file that was altered or truncated
            // since it was stored is downloaded again.
            if (!File.Exists(destination) || !HasExpectedSha512(destination, installer.Sha512) || !IsMicrosoftSignedInstaller(destination))
            {
                if (File.Exists(download))
                {
                    File.Delete(download);
                }

                using (RuntimeWebClient client = new RuntimeWebClient())
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                    if (client.Proxy != null)
                    {
                        client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    client.DownloadFile(new Uri(installer.Url), download);
                }

                // The staged file is deleted when either check fails, so only verified bytes ever
                // reach the destination name.
                if (!HasExpectedSha512(download, installer.Sha512) || !IsMicrosoftSignedInstaller(download))
                {
                    File.Delete(download);
                    throw new InvalidDataException("Downloaded runtime failed SHA-512 or Authenticode validation.");
                }
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Move(download, destination);
            }
            // Throws with the target version when the installer exits with a failing code or the
            // runtime is still not detected.
            if (!InstallRequiredRuntimeAndVerify(destination))
            {
                throw new InvalidOperationException("Runtime installer failed: " + installer.Version);
            }
        }

        /// <summary>
        /// BitConverter produces upper-case hex while metadata hashes may be lower-case, so the
        /// comparison ignores case. A missing file or empty expected value returns false.
        /// </summary>
        private static bool HasExpectedSha512(string path, string expected)
        {
            if (!File.Exists(path) || string.IsNullOrWhiteSpace(expected))
            {
                return false;
            }

            using (System.Security.Cryptography.SHA512 sha = System.Security.Cryptography.SHA512.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] hash = sha.ComputeHash(stream);
                string actual = BitConverter.ToString(hash).Replace("-", string.Empty);
                return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Parses the round-trip "o" string written by PersistSuccessfulCheck. A missing,
        /// unparsable or unreadable file returns MinValue, which makes the periodic check due
        /// immediately.
        /// </summary>
        private static DateTime ReadLastSuccessfulCheckUtc()
        {
            try
            {
                string marker = Path.Combine(
                    CacheDirectory,
                    "net" + RequiredRuntimeMajorVersion + "-last-success.txt");
                DateTime value;
                if (File.Exists(marker) && DateTime.TryParse(
                    File.ReadAllText(marker),
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind,
                    out value))
                {
                    return value.ToUniversalTime();
                }
            }
            catch (Exception exception)
            {
                GlobalData.logger.Warn("Could not read runtime check state: " + exception.Message);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Stored in round-trip format so ReadLastSuccessfulCheckUtc recovers the exact UTC instant
        /// regardless of the machine's culture.
        /// </summary>
        private static void PersistSuccessfulCheck()
        {
            Directory.CreateDirectory(CacheDirectory);
            File.WriteAllText(
                Path.Combine(
                    CacheDirectory,
                    "net" + RequiredRuntimeMajorVersion + "-last-success.txt"),
                DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns true when the desktop runtime folder under the fixed Program Files path is
        /// missing or empty, or when none of its subfolder paths contain "3.1". True therefore
        /// means the runtime was not found.
        /// </summary>
        public bool CheckNetCoreVersion()
        {
            bool result = false;
            string programFiles = "C:\\Program Files";

            if (!Directory.Exists(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App"))
            {
                GlobalData.logger.Info("CheckNetCoreVersion: App Path: " + programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");
                result = true;
            }
            else
            {
                string[] dirs = Directory.GetDirectories(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");

                if (dirs != null && dirs.Any())
                {
                    string foldernames = String.Join("&", dirs);
                    GlobalData.logger.Info("CheckNetCoreVersion: Folders: " + foldernames);
                    // The check is a substring test on the full joined paths; for example, a sole
                    // folder "...\Microsoft.WindowsDesktop.App\6.0.7" yields true.
                    if (!foldernames.Contains("3.1"))
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            GlobalData.logger.Info("CheckNetCoreVersion Value: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Same folder-name test as CheckNetCoreVersion, but looking for "6.0" in the joined
        /// subfolder paths.
        /// </summary>
        public bool CheckNetCore6Version()
        {
            bool result = false;
            string programFiles = "C:\\Program Files";

            if (!Directory.Exists(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App"))
            {
                GlobalData.logger.Info("CheckNetCoreVersion: App Path: " + programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");
                result = true;
            }
            else
            {
                string[] dirs = Directory.GetDirectories(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");

                if (dirs != null && dirs.Any())
                {
                    string foldernames = String.Join("&", dirs);
                    GlobalData.logger.Info("CheckNetCoreVersion: Folders: " + foldernames);
                    if (!foldernames.Contains("6.0"))
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            GlobalData.logger.Info("CheckNetCoreVersion Value: " + result.ToString());
            return result;
        }
        /// <summary>
        /// Returns true when the dotnet host lists no 9.0.x Windows Desktop runtime, using the same
        /// detection as the required-runtime path.
        /// </summary>
        [Obsolete("Use !IsRequiredRuntimeInstalled() to check the configured worker runtime.")]
        public bool CheckNet9Version()
        {
            return GetInstalledRuntimeVersion(9) == null;
        }


        /// <summary>
        /// Same folder-name test as CheckNetCoreVersion, but looking for "8.0"; true means no
        /// matching folder was seen.
        /// </summary>
        public bool CheckNetCore8Version()
        {
            bool result = false;
            string programFiles = "C:\\Program Files";

            if (!Directory.Exists(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App"))
            {
                GlobalData.logger.Info("CheckNetCoreVersion: App Path: " + programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");
                result = true;
            }
            else
            {
                string[] dirs = Directory.GetDirectories(programFiles + "\\dotnet\\shared\\Microsoft.WindowsDesktop.App");

                if (dirs != null && dirs.Any())
                {
                    string foldernames = String.Join("&", dirs);
                    GlobalData.logger.Info("CheckNetCoreVersion: Folders: " + foldernames);
                    if (!foldernames.Contains("8.0"))
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            GlobalData.logger.Info("CheckNetCoreVersion Value: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Downloads a fixed installer for the OS architecture into GlobalData.DownloadFolder, then
        /// runs it synchronously through InstallNetCore. A download error is only logged and leaves
        /// installFailed unchanged.
        /// </summary>
        public void DownloadNetCore6Runtimes()
        {
            is64bit = Environment.Is64BitOperatingSystem;

            string url = string.Empty;
            string filename = string.Empty;

            if (is64bit)
            {
                url = "https://download.visualstudio.microsoft.com/download/pr/dc0e0e83-0115-4518-8b6a-590ed594f38a/65b63e41f6a80decb37fa3c5af79a53d/windowsdesktop-runtime-6.0.7-win-x64.exe";
                filename = Path.Combine(GlobalData.DownloadFolder + "\\", "windowsdesktop-runtime-6.0.7-win-x64.exe");
            }
            else
            {
                url = "https://download.visualstudio.microsoft.com/download/pr/f21307ec-9007-48ba-80cb-0b1b7c3c212a/366a3d6b4c092d85d7979c6bb818f1b6/windowsdesktop-runtime-6.0.7-win-x86.exe";
                filename = Path.Combine(GlobalData.DownloadFolder + "\\", "windowsdesktop-runtime-6.0.7-win-x86.exe");
            }

            GlobalData.logger.Info("Starting Download NetCore 6 Runtimes " + filename);

            try
            {
                // DownloadFile blocks until the file is written, so InstallNetCore runs only once
                // the download has finished.
                var URI = new Uri(url);
                var Client = new System.Net.WebClient();
                Client.DownloadFile(URI, filename);
                InstallNetCore(filename);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadNetCore6Runtimes " + ex);
            }
        }

        // Provisions the configured worker runtime through the same path as the baseline runtime:
        // metadata from Microsoft, installer cached, Microsoft-signature verified, installed silently.
        [Obsolete("Use EnsureRequiredRuntimeInstalled() for the configured worker runtime.")]
        public void DownloadNet9Runtimes()
        {
            // Runs the same provisioning as StartNetCoreCheck and stores the outcome in
            // installFailed.
            installFailed = !EnsureRequiredRuntimeInstalled();
        }

        /// <summary>
        /// Rejects missing files and files smaller than 1 MiB before starting PowerShell. It then
        /// requires Get-AuthenticodeSignature to report Valid with a signer Subject containing the
        /// organization "Microsoft Corporation", within 30 seconds.
        /// </summary>
        private static bool IsMicrosoftSignedInstaller(string filePath)
        {
            if (!File.Exists(filePath) || new FileInfo(filePath).Length < 1024 * 1024)
            {
                return false;
            }
            string verificationCommand =
                "$s = Get-AuthenticodeSignature -LiteralPath $env:GALRINOR_RUNTIME_INSTALLER; " +
                "if ($s.Status -eq 'Valid' -and $s.SignerCertificate.Subject -match '(^|, )O=Microsoft Corporation(,|$)') { exit 0 } else { exit 1 }";
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"" + verificationCommand + "\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // The path is passed through the environment instead of being spliced into the command
            // text, so quotes or other special characters in it cannot alter the script.
            startInfo.EnvironmentVariables["GALRINOR_RUNTIME_INSTALLER"] = filePath;
            using (Process process = Process.Start(startInfo))
            {
                // A process that fails to start or exceeds 30 seconds is killed if running and
                // counts as unsigned.
                if (process == null || !process.WaitForExit(30000))
                {
                    if (process != null)
                    {
                        process.Kill();
                    }
                    return false;
                }
                return process.ExitCode == 0;
            }
        }

        /// <summary>
        /// Runs an MSI through msiexec and an .exe directly, quietly and without a restart. It
        /// returns false on a failing exit code and otherwise returns whether the runtime is now
        /// detected.
        /// </summary>
        private bool InstallRequiredRuntimeAndVerify(string filePath)
        {
            ProcessStartInfo startInfo = filePath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("msiexec.exe", "/i \"" + filePath + "\" /quiet /norestart")
                : new ProcessStartInfo(filePath, "/install /quiet /norestart");
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                // Bounded: a runtime installer that hangs (license dialog, blocked
                // network resolve, ...) must never hold the updater - and with it the
                // service start - hostage indefinitely.
                if (process == null || !process.WaitForExit(300000))
                {
                    if (process != null)
                    {
                        process.Kill();
                    }
                    throw new TimeoutException("Runtime installer exceeded five minutes.");
                }
                GlobalData.logger.Info("Runtime installer exit code: " + process.ExitCode);
                // Exit codes 3010 and 1641 are the Windows Installer codes for a required and an
                // initiated restart, so those installs count as successful.
                if (process.ExitCode != 0 && process.ExitCode != 3010 && process.ExitCode != 1641)
                {
                    return false;
                }
            }
            // An exit code of 0 alone is not enough; the runtime must also appear in the dotnet
            // host's list.
            return IsRequiredRuntimeInstalled();
        }

        /// <summary>
        /// Works like DownloadNetCore6Runtimes with fixed 8.0.0 installers, but also sets
        /// installFailed on an exception. InstallNetCore catches its own errors, so only a download
        /// failure sets the flag here.
        /// </summary>
        public void DownloadNetCore8Runtimes()
        {
            is64bit = Environment.Is64BitOperatingSystem;

            string url = string.Empty;
            string filename = string.Empty;

            if (is64bit)
            {
                url = "https://download.visualstudio.microsoft.com/download/pr/b280d97f-25a9-4ab7-8a12-8291aa3af117/a37ed0e68f51fcd973e9f6cb4f40b1a7/windowsdesktop-runtime-8.0.0-win-x64.exe";
                filename = Path.Combine(GlobalData.DownloadFolder + "\\", "windowsdesktop-runtime-8.0.0-win-x64.exe");
            }
            else
            {
                url = "https://download.visualstudio.microsoft.com/download/pr/f9e3b581-059d-429f-9f0d-1d1167ff7e32/bd7661030cd5d66cd3eee0fd20b24540/windowsdesktop-runtime-8.0.0-win-x86.exe";
                filename = Path.Combine(GlobalData.DownloadFolder + "\\", "windowsdesktop-runtime-8.0.0-win-x86.exe");
            }

            GlobalData.logger.Info("Starting Download NetCore 7 Runtimes " + filename);

            try
            {
                var URI = new Uri(url);
                var Client = new System.Net.WebClient();
                Client.DownloadFile(URI, filename);
                InstallNetCore(filename);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadNetCore8Runtimes " + ex);
                installFailed = true;
            }
        }

        /// <summary>
        /// Builds a completion handler for an asynchronous WebClient download. On success it starts
        /// the downloaded file with "/s" and returns without waiting for it; on error it only logs.
        /// </summary>
        public AsyncCompletedEventHandler DownloadFileCompleted(string filename)
        {

            return async (sender, e) =>
            {
                if (e.Error == null)
                {

                    try
                    {
                        //Argumente
                        var arguments = "/s";
                        var startInfo = new ProcessStartInfo();
                        startInfo.UseShellExecute = false;
                        startInfo.Arguments = arguments;
                        startInfo.FileName = filename;
                        startInfo.Verb = "runas";
                        startInfo.CreateNoWindow = true;
                        var process = new Process()
                        {
                            StartInfo = startInfo
                        };

                        process.Start();
                        GlobalData.logger.Info("Installing NetCore Runtimes " + filename);
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Error("DownloadNetCoreRuntimesFileCompleted " + ex);
                    }
                }
                else
                {
                    GlobalData.logger.Info("Failed to Download NetCore Runtimes!");
                }
            };
        }

        /// <summary>
        /// Starts the installer with "/s", collects its standard output line by line, then waits
        /// for exit and logs the output. Any exception is logged and not rethrown, so callers
        /// cannot tell whether installation succeeded.
        /// </summary>
        private void InstallNetCore(string filename)
        {
            try
            {
                //Argumente
                var arguments = "/s";
                var startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = false;
                startInfo.Arguments = arguments;
                startInfo.FileName = filename;
                startInfo.Verb = "runas";
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                var process = new Process();
                process.StartInfo = startInfo;
                process.EnableRaisingEvents = true;
                process.Start();

                String output = string.Empty;
                // The output is read to its end before WaitForExit so the child never blocks
                // writing to a full pipe.
                while (!process.StandardOutput.EndOfStream)
                {
                    output += process.StandardOutput.ReadLine() + "\n";
                }

                process.WaitForExit();
                GlobalData.logger.Info("Installing NetCore Runtimes " + filename + "\n" + output);

            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadNetCoreRuntimesFileCompleted " + ex);
            }
        }

        // WebClient with connection and read/write timeouts for runtime installer downloads.
        private sealed class RuntimeWebClient : WebClient
        {
            /// <summary>
            /// Applies to every request this client makes, including DownloadFile. Timeout bounds
            /// getting the response, while ReadWriteTimeout bounds each read, so a large download
            /// may run longer than 30 seconds as long as data keeps arriving.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = 30000;
                HttpWebRequest http = request as HttpWebRequest;
                if (http != null)
                {
                    http.ReadWriteTimeout = 30000;
                }
                return request;
            }
        }
    }
}
