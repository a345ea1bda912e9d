/*
 * Queries the vendor's support web API for a model's driver and BIOS downloads, turns the answers
 * into DeviceDriverUpdate entries, and downloads and silently runs chosen packages.
 * UpdateDriverStatus calls GetDriversAsync and GetBiosAsync; both build a query URL and share
 * GetAsync, which deserializes JSON through JsonOpts and returns an empty object instead of
 * throwing. A download URL goes to DownloadAsusUpdate, which saves the file under
 * GlobalData.PATH_AGENT_DEPLOYMENTS, and a local package path goes to StartInstallation, which
 * waits until the file can be opened and then runs an EXE, an MSI or the first installer found in
 * an extracted ZIP. UpdateBiosFromTntZipAsync is a separate path that unpacks a BIOS archive into
 * a temp folder and runs an update tool through RunProcessAsync. The classes after the controller
 * are the JSON shapes of the API answers.
 */
using welreTix.netcore.Data;
using welreTix.netcore;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Management;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net.Http.Json;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Instance members talk to the web API through the shared _http client; the static members
    /// handle downloading, locating and running installers and need no instance.
    /// </summary>
    public class AsusDriverController
    {

        // == Endpunkte ==
        private const string DriversUrl = "https://www.asus.com/support/api/product.asmx/GetPDDrivers";
        private const string BiosUrl = "https://www.asus.com/support/api/product.asmx/GetPDBIOS";


        /// <summary>
        /// Set once in the constructor and used by GetAsync for every request, so the default
        /// headers added there go out with each API call.
        /// </summary>
        private readonly HttpClient _http;

        /// <summary>
        /// Returns one list that holds all driver entries first and then the BIOS entries that
        /// match the model, or null when the model is null or nothing was found. Callers must
        /// therefore treat null as "no updates", never as an empty list.
        /// </summary>
        public async Task<List<DeviceDriverUpdate>> UpdateDriverStatus(string _model, bool _isWindows10)
        {
            // Windows Version 10, 64bit
            // HINT, default 10 64bit
            //
            // 52, W10-64
            // 45, W10-32
            // 64, W11-64
            // 57, W11-32

            GlobalData.logger.LogInformation("UpdateDriverStatus MODEL: " + _model);

            GlobalData.logger.LogInformation("IsWindows10: " + _isWindows10);

            int osID = 52;

            if (_isWindows10)
            {
                osID = 45;
            }


            // Filled by both result loops below; its count decides between returning the list and
            // returning null.
            List<DeviceDriverUpdate> _driverUpdates = new List<DeviceDriverUpdate>();

            if (_model != null)
            {
                // A second controller is created here with default arguments, so these two
                // requests use a freshly built HttpClient with the default user agent, referrer
                // and Accept header, not the _http of the instance this method was called on.
                AsusDriverController _driverController = new AsusDriverController(null, null);
                // https://www.asus.com/support/api/product.asmx/GetPDDrivers?model=NUC+13+Pro&osid=52&website=us
                AsusApiResponse<AsusResult<DriverCategory>> _asusDriverResult = await _driverController.GetDriversAsync(_model, osID, "de");

                // REST for BIOS updates
                // https://www.asus.com/support/api/product.asmx/GetPDBIOS?model=NUC+13+Pro&website=us
                AsusApiResponse<AsusResult<DriverCategory>> _asusBiosResult = await _driverController.GetBiosAsync(_model, "de");

                // GetAsync returns a new response object on any failure, and its Result is then
                // null, so this chain of null checks is what turns a failed request into "no
                // driver entries".
                if (_asusDriverResult != null)
                {
                    if (_asusDriverResult.Result != null)
                    {
                        if (_asusDriverResult.Result.Obj != null)
                        {
                            foreach (DriverCategory _driverCategory in _asusDriverResult.Result.Obj)
                            {
                                if (_driverCategory.Files != null)
                                {
                                    foreach (DriverFile _driverFile in _driverCategory.Files)
                                    {
                                        // Each non-null file becomes one entry of its category;
                                        // ReleaseDate is parsed with the fixed layout yyyy/MM/dd,
                                        // so "2024/03/15" gives 15 March 2024.
                                        if (_driverFile != null)
                                        {

                                            // fill up update object
                                            DeviceDriverUpdate _driverUpdate = new DeviceDriverUpdate()
                                            {
                                                UpdateCategory = _driverCategory.Name,
                                                UpdateName = _driverFile.Title,
                                                UpdateDescription = _driverFile.Description,
                                                UpdateDownloadUrl = _driverFile.DownloadUrl,
                                                UpdateVersion = _driverFile.Version,
                                                UpdateReleaseDate = DateTime.ParseExact(_driverFile.ReleaseDate, "yyyy/MM/dd", CultureInfo.InvariantCulture),
                                                UpdateType = DeviceUpdateType.ASUS,
                                                IsBiosUpdate = false,
                                                UpdateInfoUrl = ""
                                            };

                                            // Driver entries are flagged with IsBiosUpdate false,
                                            // which separates them from the BIOS entries added by
                                            // the second loop.
                                            _driverUpdates.Add(_driverUpdate);
                                        }

                                    }
                                }


                            }
                        }
                    }

                }



                // BIOS updates
                if (_asusBiosResult != null)
                {
                    // Same null chain as for drivers; a failed BIOS request adds nothing but keeps
                    // any driver entries already collected.
                    if (_asusBiosResult.Result != null)
                    {
                        if (_asusBiosResult.Result.Obj != null)
                        {
                            foreach (DriverCategory _driverCategory in _asusBiosResult.Result.Obj)
                            {
                                if (_driverCategory.Files != null)
                                {
                                    foreach (DriverFile _driverFile in _driverCategory.Files)
                                    {
                                        if (_driverFile != null)
                                        {
                                            // check title and description if contains the model name
                                            if (_driverFile.Title != null)
                                            {
                                                // The BIOS list is filtered by a case-insensitive
                                                // substring test on title and description; for model
                                                // "NUC 13 Pro" a title "BIOS for nuc 13 pro kit"
                                                // matches and is kept. Files whose Title is null
                                                // skip this test and are always added.
                                                String titelLower = _driverFile.Title.ToLower();
                                                String descriptionLower = _driverFile.Description.ToLower();
                                                // The file is dropped only when neither title nor
                                                // description contains the lowered model name.
                                                if (!titelLower.Contains(_model.ToLower()) &&
                                                    !descriptionLower.Contains(_model.ToLower()))
                                                {
                                                    continue;
                                                }
                                            }

                                            // Built like the driver entries but with IsBiosUpdate
                                            // true.
                                            DeviceDriverUpdate _driverUpdate = new DeviceDriverUpdate()
                                            {
                                                UpdateCategory = _driverCategory.Name,
                                                UpdateName = _driverFile.Title,
                                                UpdateDescription = _driverFile.Description,
                                                UpdateDownloadUrl = _driverFile.DownloadUrl,
                                                UpdateVersion = _driverFile.Version,
                                                UpdateReleaseDate = DateTime.ParseExact(_driverFile.ReleaseDate, "yyyy/MM/dd", CultureInfo.InvariantCulture),
                                                UpdateType = DeviceUpdateType.ASUS,
                                                IsBiosUpdate = true,
                                                UpdateInfoUrl = ""

                                            };

                                            _driverUpdates.Add(_driverUpdate);

                                        }

                                    }
                                }


                            }
                        }
                    }
                }


                // An empty list is turned into null, so a non-null return always holds at least
                // one entry.
                if (_driverUpdates.Count > 0)
                {

                    return _driverUpdates;
                }
                else
                {
                    return null;
                }

            }
            // Reached only when _model is null; no request is made in that case.
            return null;

        }

        /// <summary>
        /// With a caller-supplied client, its DefaultRequestHeaders are changed in place, so the
        /// headers set below also apply to the caller's other requests through that client.
        /// </summary>
        public AsusDriverController(HttpClient? http = null, string? userAgent = null)
        {
            // The default client follows redirects and gives up after 30 seconds; a timeout
            // surfaces as an exception that GetAsync catches.
            _http = http ?? new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(30) };
            // ParseAdd appends to the existing User-Agent values, so passing a client that already
            // has one leaves both in the header.
            _http.DefaultRequestHeaders.UserAgent.ParseAdd(
                userAgent ?? "Mozilla/5.0 AsusApiClient/1.0 (.NET 9)");
            // Every request carries this fixed Referer header and asks for JSON through the Accept
            // header added next.
            _http.DefaultRequestHeaders.Referrer = new Uri("https://www.asus.com/support/");
            _http.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        }

        // OS-ID laut ASUS (Windows 10 x64 = 52; Windows 10 x32 = 45; Windows 11 x64 = 64, Windows 11 x32 = 57)
        public Task<AsusApiResponse<AsusResult<DriverCategory>>> GetDriversAsync(
            string model, int osId, string website = "de", CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(model)) return null;
            // Model and website are URL-escaped; model "NUC 13 Pro", osId 52 and website "de" give
            // the query ?model=NUC%2013%20Pro&osid=52&website=de.
            var url = $"{DriversUrl}?model={Uri.EscapeDataString(model)}&osid={osId}&website={Uri.EscapeDataString(website)}";
            return GetAsync<AsusApiResponse<AsusResult<DriverCategory>>>(url, ct);
        }

        public Task<AsusApiResponse<AsusResult<DriverCategory>>> GetBiosAsync(
            string model, string website = "de", CancellationToken ct = default)
        {
            // Unlike GetDriversAsync, a blank model is rejected with an exception here, before any
            // request is made.
            if (string.IsNullOrWhiteSpace(model)) throw new ArgumentException("model empty", nameof(model));
            // The BIOS query takes no OS id, only model and website.
            var url = $"{BiosUrl}?model={Uri.EscapeDataString(model)}&website={Uri.EscapeDataString(website)}";
            return GetAsync<AsusApiResponse<AsusResult<DriverCategory>>>(url, ct);
        }

        /// <summary>
        /// Shared by every GetAsync call. Case-insensitive names let JSON keys such as "ID" and
        /// "DownloadURL" bind to Id and DownloadUrl. Because the converter is a
        /// JsonConverter&lt;string&gt;, it handles every string property of the response types, not
        /// only the download URL.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters =
            {
                new AsusDownloadUrlConverter()
            }
        };

        /// <summary>
        /// Any failure — network error, timeout, non-success status, bad JSON or cancellation — is
        /// logged and turned into new T(), so callers never see an exception from here and must
        /// test the returned object's contents instead.
        /// </summary>
        private async Task<T> GetAsync<T>(string url, CancellationToken ct)
            where T : new()
        {
            try
            {
                // The response is disposed when the method leaves, after the body has been read
                // and deserialized.
                using var resp = await _http.GetAsync(url, ct);
                // A non-2xx status throws here and ends in the catch block below, giving the same
                // empty result as a network failure.
                resp.EnsureSuccessStatusCode();

                var stream = await resp.Content.ReadAsStreamAsync(ct);
                try
                {
                    // A JSON body of the literal null deserializes to null, which is also replaced
                    // by an empty T.
                    return await JsonSerializer.DeserializeAsync<T>(stream, JsonOpts, ct) ?? new T();
                }
                finally
                {
                    // The content stream is disposed explicitly even when deserialization throws,
                    // before the outer catch runs.
                    if (stream is IAsyncDisposable ad) await ad.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller gets an empty object and cannot
                // tell a failure from an empty answer.
                GlobalData.logger.LogError("AsusDriverController GetAsync EX: " + ex.Message);
                return new T();
            }
        }


        /// <summary>
        /// Returns only the bare file name, not the full path, or an empty string when anything
        /// fails; the file is written into GlobalData.PATH_AGENT_DEPLOYMENTS, so the caller must
        /// combine that folder with the returned name to find it.
        /// </summary>
        public static async Task<string> DownloadAsusUpdate(string downloadUrl)
        {
            string fileName = string.Empty;
            try
            {

                GlobalData.logger.LogInformation("download URL " + downloadUrl);

                // The file name is the last segment of the URL with any query string removed:
                // ".../pkg/Setup_1.2.zip?model=x" gives "Setup_1.2.zip".
                string[] filenameSplitted = downloadUrl.Split("/");
                if (filenameSplitted != null)
                {
                    if (filenameSplitted.Length > 0)
                    {
                        fileName = filenameSplitted.Last();
                        if (fileName.Contains("?"))
                        {
                            fileName = fileName.Split("?")[0];
                        }
                    }
                }

                GlobalData.logger.LogInformation("download filename " + fileName);

                // An invalid URL throws here and ends in the catch, which returns an empty string.
                Uri uri = new Uri(downloadUrl);
                WebClient _client = new WebClient();

                // DownloadFile blocks until the whole file is written and replaces a file of the
                // same name that is already there.
                _client.DownloadFile(uri, Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, fileName));

                // wait for 1 sec.

                await Task.Delay(1000);

                _client.Dispose();



            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("DownloadIntelUpdate: " + e);
                return string.Empty;
            }
            // The returned name is the one computed above, even though the download wrote the full
            // path.
            return fileName;

        }


        /// <summary>
        /// Starts the downloaded ASUS update setup using '-s' parameter.
        /// </summary>
        /// <param name="localPath">Path to local EXE, MSI or ZIP file which contains update files</param>
        /// <returns></returns>
        public static Task<bool?> StartInstallation(string localPath)
        {
            // The bool? result is true when the installer ran with an accepted exit code or when
            // msiexec was launched, and null in every other case, including a missing file, an
            // unknown extension, a failed start or an error exit code.
            if (File.Exists(localPath))
            {
                // Polls every two seconds until the file can be opened exclusively; there is no
                // upper limit, so a file that stays locked blocks this thread indefinitely.
                while (IsFileLocked(localPath))
                {
                    System.Threading.Thread.Sleep(2000);
                }

                // execute exe file
                if (localPath.Contains(".exe"))
                {
                    // The file type is chosen by substring tests on the whole path in the order
                    // .exe, .msi, .zip, so a path containing ".exe" anywhere takes this branch
                    // first. A path with "bios" in it, in any case, gets /Q instead of -s.
                    string parameter = "-s";
                    if (localPath.ToLower().Contains("bios"))
                    {
                        parameter = "/Q";
                    }

                    // The file name is wrapped in quotes so a path with spaces is passed as one
                    // name.
                    var startInfo = new ProcessStartInfo();
                    startInfo.UseShellExecute = false;
                    startInfo.Arguments = parameter;
                    startInfo.FileName = "\"" + localPath + "\"";
                    startInfo.Verb = "runas";
                    startInfo.CreateNoWindow = true;

                    GlobalData.logger.LogInformation("ProcessStartInfo " + startInfo.FileName + " " + startInfo.Arguments);

                    using (var process = new Process())
                    {
                        process.StartInfo = startInfo;
                        process.EnableRaisingEvents = true;
                        try
                        {
                            process.Start();
                            process.WaitForExit(TimeSpan.FromMinutes(10));

                            // Exit code 0 means success, and 3010 is the common Windows installer
                            // code for success with a reboot still pending; both count as
                            // installed.
                            int exitCode = process.ExitCode;
                            if (exitCode != 0 && exitCode != 3010)
                            {
                                process.Close();
                                return Task.FromResult<bool?>(null);
                            }
                            process.Close();
                            return Task.FromResult<bool?>(true);
                        }
                        catch (Exception e)
                        {
                            GlobalData.logger.LogError("Install IntelUpdate " + localPath);
                            process.Close();

                            return Task.FromResult<bool?>(null);
                        }

                    }

                }
                else
                {
                    // execute msi file
                    if (localPath.Contains(".msi"))
                    {
                        // Command blocks until msiexec exits, and its standard output is only
                        // logged; the branch returns true whatever msiexec reports.
                        string _command = Command("msiexec", "/i \"" + localPath + "\" /quiet /norestart /l*v intel_msi_log_file.txt", "", "", "");
                        GlobalData.logger.LogInformation("MSIexec result: " + _command);

                        return Task.FromResult<bool?>(true);
                    }
                    else
                    {
                        // extract zip file
                        if (localPath.Contains(".zip"))
                        {
                            // extract zip next to the archive. The installer will be started from this folder

                            try
                            {
                                // The archive is unpacked into a folder named after it without its
                                // last four characters, so "C:\dl\pkg.zip" extracts into
                                // "C:\dl\pkg".
                                string _extractPath = localPath.Substring(0, localPath.Length - 4);

                                ZipFile.ExtractToDirectory(localPath, _extractPath);

                                GlobalData.logger.LogInformation(localPath + " extracted to " + _extractPath);

                                // FindFirstInstaller prefers an EXE over an MSI within the same
                                // folder and searches subfolders only when the current folder has
                                // neither.
                                string foundExecutableFile = FindFirstInstaller(_extractPath);

                                GlobalData.logger.LogInformation("foundExecutableFile = " + foundExecutableFile);

                                // When no installer is found, control falls through to the final
                                // null return.
                                if (!string.IsNullOrEmpty(foundExecutableFile))
                                {
                                    // execute msi file
                                    if (foundExecutableFile.Contains(".msi"))
                                    {


                                        string _command = Command("msiexec", "/i \"" + foundExecutableFile + "\" /quiet /norestart /l*v asus_msi_log_file.txt", "", "", "");
                                        GlobalData.logger.LogInformation("MSIexec result: " + _command);
                                        return Task.FromResult<bool?>(true);

                                    }
                                    else
                                    {
                                        // execute exe file
                                        if (foundExecutableFile.Contains(".exe"))
                                        {
                                            GlobalData.logger.LogInformation("Found exe to run " + foundExecutableFile);

                                            // Unlike the top-level EXE branch, an EXE found inside
                                            // a ZIP always gets -s and is waited for without a
                                            // time limit.
                                            var startInfo = new ProcessStartInfo();
                                            startInfo.UseShellExecute = false;
                                            startInfo.Arguments = "-s";
                                            startInfo.FileName = "\"" + foundExecutableFile + "\"";
                                            startInfo.Verb = "runas";
                                            startInfo.CreateNoWindow = true;

                                            GlobalData.logger.LogInformation("ProcessStartInfo " + startInfo.FileName + " " + startInfo.Arguments);

                                            using (var process = new Process())
                                            {
                                                process.StartInfo = startInfo;
                                                process.EnableRaisingEvents = true;
                                                try
                                                {
                                                    process.Start();
                                                    process.WaitForExit();

                                                    GlobalData.logger.LogInformation($"ExitCode {process.ExitCode}");
                                                    // Same success rule as the top-level EXE: 0 or 3010.
                                                    int exitCode = process.ExitCode;
                                                    if (exitCode != 0 && exitCode != 3010)
                                                    {
                                                        process.Close();
                                                        return Task.FromResult<bool?>(null);
                                                    }
                                                    process.Close();
                                                    return Task.FromResult<bool?>(true);
                                                }
                                                catch (Exception e)
                                                {
                                                    GlobalData.logger.LogError("Install IntelUpdate " + localPath);
                                                    process.Close();

                                                    return Task.FromResult<bool?>(null);
                                                }
                                            }

                                        }
                                    }

                                }



                            }
                            catch
                            {
                                return Task.FromResult<bool?>(null);
                            }

                        }


                    }

                }

                // Reached for an unknown extension or a ZIP without any installer.
                return Task.FromResult<bool?>(null);


            }
            else
            {
                GlobalData.logger.LogDebug("Intel Update File not found: " + localPath);
            }
            // Reached only when the file does not exist.
            return Task.FromResult<bool?>(null);

        }

        /// <summary>
        /// Search for first found executable file in the temp folder.
        /// If not found recursive search in subdirectories.
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public static string FindFirstInstaller(string rootPath)
        {
            // Throws for a blank path or a missing folder; StartInstallation's ZIP branch catches
            // both through its general catch.
            if (string.IsNullOrWhiteSpace(rootPath))
                throw new ArgumentException("Pfad darf nicht leer sein.", nameof(rootPath));

            var root = new DirectoryInfo(rootPath);
            if (!root.Exists)
                throw new DirectoryNotFoundException($"Ordner nicht gefunden: {root.FullName}");

            // An explicit stack gives a depth-first walk without recursion; subfolders pushed last
            // are visited first.
            var stack = new Stack<DirectoryInfo>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                // Each folder is checked on its own, so an EXE in a deeper folder is never
                // preferred over an MSI in a folder visited earlier.
                var dir = stack.Pop();

                FileInfo first = null;
                FileInfo secondFile = null;

                try
                {
                    // Only the first EXE and the first MSI in enumeration order are kept; the
                    // order of the file system decides between several candidates.
                    foreach (var f in dir.EnumerateFiles())
                    {
                        if (first == null && f.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                            first = f;
                        else if (secondFile == null && f.Extension.Equals(".msi", StringComparison.OrdinalIgnoreCase))
                            secondFile = f;
                    }
                }
                catch
                {
                    // Zugriff verweigert oder Datei im Lock – überspringen
                }

                // A folder's EXE wins over its MSI, and either ends the search before any
                // subfolder is examined.
                if (first != null)
                    return first.FullName; // 1. Treffer reicht

                if (secondFile != null)
                    return secondFile.FullName;

                // Unterordner ins Stack legen (DFS)
                try
                {
                    // Subfolders are pushed only after the current folder had no installer.
                    foreach (var sub in dir.EnumerateDirectories())
                    {
                        // Symlinks/Junctions auslassen, um Endlosschleifen zu vermeiden
                        if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                            stack.Push(sub);
                    }
                }
                catch
                {
                    // Zugriff verweigert – überspringen
                }
            }

            return null; // nichts gefunden
        }


        /// <summary>
        /// Returns true only when opening the file without sharing raises an IOException; other
        /// exceptions, such as missing access rights, are not caught here and reach the caller.
        /// </summary>
        protected static bool IsFileLocked(string localPath)
        {
            // FileShare.None fails with an IOException whenever any other handle is open on the
            // file, which is how a file still being written is detected.
            try
            {
                // Datei exklusiv zum Lesen öffnen
                using (FileStream stream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Kein Exception → Datei ist nicht gesperrt und zugänglich
                    stream.Close();
                }
            }
            catch (IOException)
            {
                // IOException deutet darauf hin, dass die Datei gesperrt ist
                return true;
            }
            // An unlocked file still costs a one-second pause before returning false.
            System.Threading.Thread.Sleep(1000);

            // Wenn keine Exception auftritt, ist die Datei nicht gesperrt
            return false;
        }

        /// <summary>
        /// Runs a program synchronously and returns everything it wrote to standard output, one
        /// line per output line, each ending in "\n". Blank domain, user name or password are left
        /// unset, so the process then runs as the current user.
        /// </summary>
        public static string Command(string command, string arguments, string domain = "", string username = "", string password = "")
        {
            var startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.Arguments = arguments;
            startInfo.FileName = command;
            if (!string.IsNullOrWhiteSpace(domain)) startInfo.Domain = domain;
            if (!string.IsNullOrWhiteSpace(username)) startInfo.UserName = username;
            // The password is copied character by character into a SecureString because
            // ProcessStartInfo.Password takes only that type.
            if (!string.IsNullOrWhiteSpace(password))
            {
                var secure = new SecureString();
                for (int i = 0; i < password.Length; i++) secure.AppendChar(password[i]);
                startInfo.Password = secure;
            }

            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();

                string _result = string.Empty;
                // Standard output is read until end of stream before waiting, so a child that
                // fills the output pipe cannot block while this method waits for it to exit.
                while (!process.StandardOutput.EndOfStream)
                {
                    _result = _result + process.StandardOutput.ReadLine() + "\n";
                }

                // The wait follows reading, so the returned text is complete; the exit code is not
                // checked or returned.
                process.WaitForExit();
                process.Close();
                return _result;
            }

        }

        /// <summary>
        /// Extrahiert ein BIOS-ZIP und führt das Update aus.
        /// Reihenfolge: 1) EXE mit EBU/bios/update im Namen, 2) sonst das gefundene Bild (*.cap/*.bin) mit einem Flash-Tool aus dem Paket.
        /// </summary>
        public static async Task<bool> UpdateBiosFromTntZipAsync(
        string zipPath,
        string? silentArgs = null,   // z.B. WINFLASH-Flags, falls EXE kein .EBU.exe ist
        CancellationToken ct = default)
        {
            // A blank path or a missing file returns false before any folder is created.
            if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath)) return false;

            // 1) Ziel im TEMP anlegen
            var tempDir = Path.Combine(Path.GetTempPath(),
                "NUC_BIOS_UPDATE_" + Guid.NewGuid().ToString("N"));
            // A GUID in "N" format (32 hex digits, no hyphens) makes the folder name unique for
            // each call, so archives from earlier runs cannot collide with this one.
            Directory.CreateDirectory(tempDir);

            try
            {
                // 2) ZIP entpacken
                ZipFile.ExtractToDirectory(zipPath, tempDir);

                // 3) Suche nach *.EBU.exe
                var ebu = Directory
                    .EnumerateFiles(tempDir, "*.exe", SearchOption.AllDirectories)
                    .FirstOrDefault(p =>
                    {
                        // Only the file name is tested, not the folder path; since any name
                        // containing "EBU", "bios" or "update" qualifies, the first such EXE in
                        // the recursive enumeration is taken.
                        var name = Path.GetFileName(p);
                        return name.EndsWith(".EBU.exe", StringComparison.OrdinalIgnoreCase)
                               || name.Contains("EBU", StringComparison.OrdinalIgnoreCase)
                               || name.Contains("bios", StringComparison.OrdinalIgnoreCase)
                               || name.Contains("update", StringComparison.OrdinalIgnoreCase);
                    });

                // When such an EXE exists, only it is run and the image fallback below is skipped;
                // success means exit code 0.
                if (ebu != null)
                {
                    // Without silentArgs the tool starts with no arguments.
                    var args = silentArgs ?? string.Empty;
                    var code = await RunProcessAsync(ebu, args, Path.GetDirectoryName(ebu)!, ct)
                        .ConfigureAwait(false);
                    return code == 0;
                }

                // 4) Fallback: Firmware-Image + Flash-Tool suchen
                var image = Directory
                    .EnumerateFiles(tempDir, "*.*", SearchOption.AllDirectories)
                    .FirstOrDefault(p => Regex.IsMatch(p, @"\.(cap|bin)$", RegexOptions.IgnoreCase));

                // The pattern runs on the full path, so the first file anywhere in the tree ending
                // in .cap or .bin, in any case, is taken as the firmware image.
                if (image != null)
                {
                    // typische WINFLASH-Dateinamen (AFUWINx64.exe, iflash*.exe, winflash*.exe, fptw*.exe)
                    var flasher = Directory
                        .EnumerateFiles(tempDir, "*.exe", SearchOption.AllDirectories)
                        .FirstOrDefault(p => Regex.IsMatch(Path.GetFileName(p),
                                                           @"(iflash|afuwin|winflash|fptw|flash).*\.exe",
                                                           RegexOptions.IgnoreCase));

                    // The flasher pattern also accepts any EXE whose name contains "flash"
                    // followed by more characters and ".exe".
                    if (flasher == null)
                    {
                        // Kein bekanntes Flash-Tool – nur Hinweis protokollieren
                        GlobalData.logger.LogInformation("BIOS-Image gefunden, aber kein Flash-Tool im Paket.");
                    }

                    // WINFLASH Silent-Switches
                    var args = string.IsNullOrWhiteSpace(silentArgs)
                        ? $"\"{image}\""
                        : $"{silentArgs} \"{image}\"";

                    var code = await RunProcessAsync(flasher!, args, Path.GetDirectoryName(flasher!)!, ct)
                        .ConfigureAwait(false);
                    return code == 0;
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("UpdateBiosFromTntZipAsync" + e);
            }

            // Reached when neither an update EXE nor an image was found, or when any step above
            // threw.
            return false;
        }

        /// <summary>
        /// Startet den Prozess im Arbeitsverzeichnis, wartet auf das Ende und schreibt die Ausgabe in den Protokollierer.
        /// </summary>
        private static async Task<int> RunProcessAsync(string fileName, string arguments, string workingDir, CancellationToken ct)
        {
            // Both output streams are redirected so they can be read asynchronously and logged
            // line by line.
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments ?? string.Empty,
                WorkingDirectory = workingDir,
                UseShellExecute = false,
                CreateNoWindow = false,           // bewusst sichtbar lassen (manche BIOS-Tools brauchen die Session),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // EnableRaisingEvents is needed for the Exited event, which is the only thing that
            // completes the task below.
            using var proc = new Process { StartInfo = psi, EnableRaisingEvents = true };
            // RunContinuationsAsynchronously keeps the awaiting code from running inside the
            // Exited event handler on the process-monitor thread.
            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Both streams go to the information log; a null Data marks the end of that stream and
            // is skipped.
            proc.OutputDataReceived += (_, e) => { if (e.Data != null) GlobalData.logger.LogInformation(e.Data); };
            proc.ErrorDataReceived += (_, e) => { if (e.Data != null) GlobalData.logger.LogInformation(e.Data); };
            // The exit code becomes the task's result; TrySetResult makes a later cancellation
            // attempt a no-op.
            proc.Exited += (_, __) => tcs.TrySetResult(proc.ExitCode);

            if (!proc.Start()) GlobalData.logger.LogInformation("Prozess konnte nicht gestartet werden.");

            // Asynchronous reading can only begin after Start, because the redirected streams
            // exist only once the process runs.
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();

            // Cancelling the token kills the process and all its children and cancels the task, so
            // the await below throws OperationCanceledException. Disposing the registration after
            // the await stops a later cancellation from touching the disposed process.
            using (ct.Register(() =>
            {
                try { if (!proc.HasExited) proc.Kill(entireProcessTree: true); } catch { }
                tcs.TrySetCanceled(ct);
            }))
            {
                // Completes through the Exited handler or the cancellation callback, whichever
                // comes first.
                return await tcs.Task.ConfigureAwait(false);
            }
        }

    }

    /// <summary>
    /// Top-level response shape; when GetAsync fails it is returned freshly constructed, with
    /// Result left at its default of null.
    /// </summary>
    public class AsusApiResponse<T>
    {
        [JsonPropertyName("Result")] public T Result { get; set; }
        public string? Status { get; set; }
        public string? Message { get; set; }
    }


    /// <summary>
    /// Obj starts as an empty list, but an explicit JSON null replaces it with null, which is why
    /// callers check it.
    /// </summary>
    public class AsusResult<T>
    {

        public int Count { get; set; }
        public List<T> Obj { get; set; } = new();
    }


    /// <summary>
    /// One named group of downloads; its Name becomes UpdateCategory of every entry built from its
    /// Files.
    /// </summary>
    public class DriverCategory
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<DriverFile> Files { get; set; } = new();
    }

    /// <summary>
    /// All string properties pass through AsusDownloadUrlConverter during deserialization, so a
    /// string field that arrives as a number or boolean becomes null.
    /// </summary>
    public class DriverFile
    {
        public string? Id { get; set; }                 // "ID" im JSON
        public string? Version { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? DownloadUrl { get; set; }        // "DownloadURL"
        public string? FileSize { get; set; }
        /// <summary>
        /// Kept as text and parsed later by UpdateDriverStatus with the yyyy/MM/dd layout.
        /// </summary>
        public string ReleaseDate { get; set; }
        public string? SWID { get; set; }
        public string? Reboot { get; set; }
        public string? Ac_power { get; set; }
        public string? Usefor { get; set; }
        public string? Severity { get; set; }
        public string? sha256 { get; set; }
    }

    /// <summary>
    /// Lets a string property accept either a plain JSON string or an object that holds
    /// region-specific strings, reducing the object to a single string.
    /// </summary>
    public class AsusDownloadUrlConverter : JsonConverter<string>
    {
        public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A plain string is returned unchanged, so ordinary string fields are not affected.
            if (reader.TokenType == JsonTokenType.String)
                return reader.GetString();

            // ParseValue reads the whole object and moves the reader past it, which the serializer
            // requires before continuing with the next property.
            if (reader.TokenType == JsonTokenType.StartObject)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                // "Global" is preferred; {"Global":"a","China":"b"} yields "a", and only when
                // "Global" is missing or not a string is "China" used.
                if (doc.RootElement.TryGetProperty("Global", out var g) && g.ValueKind == JsonValueKind.String)
                    return g.GetString();
                if (doc.RootElement.TryGetProperty("China", out var c) && c.ValueKind == JsonValueKind.String)
                    return c.GetString();
                return null; // "ONLY IN CHINA"-Fälle
            }

            // Any other token type, such as a number, true/false or an array, reads as null rather
            // than failing.
            return null;
        }

        /// <summary>
        /// Serialization writes the string as is, or JSON null, so a written value is read back
        /// unchanged by Read.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
        {
            if (value == null)
                writer.WriteNullValue();
            else
                writer.WriteStringValue(value);
        }
    }

}
