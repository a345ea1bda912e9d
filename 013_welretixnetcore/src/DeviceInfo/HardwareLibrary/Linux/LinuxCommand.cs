using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Enum;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;


namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    /// <summary>
    /// Starts and watches the helper program for the local desktop on Linux. It can also rewrite
    /// the GDM configuration to force an Xorg session, and it activates, unlocks, creates and ends
    /// login sessions through loginctl. Most steps shell out to system tools and block the calling
    /// thread until they finish.
    /// </summary>
    public class LinuxCommand : IRemoteCommand
    {
        private bool _test = true;
        CancellationTokenSource cancelationToken = new CancellationTokenSource();
        private string _pwd;
        /// <summary>
        /// Fixed runtime path used by the console (tty) launch paths. The graphical RunAs path
        /// passes plain "dotnet" instead and relies on the PATH it sets.
        /// </summary>
        private string Dotnet = "/usr/bin/dotnet";
        private event Func<string, Task> Canceled;

        private string _userName;
        private Process _currProccess;
        private bool _sessionLocked;
        private bool _isRemote;
        private uint? _sess;
        public string CreateNewVisibleSession(string uname, string domainnme, string pwd, string option)
        {
            return null;
        }
        private string GetUserDisplay(string username)
        {
            // Get one GNOME session PID
            var psi = new ProcessStartInfo
            {
                FileName = "bash",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            psi.ArgumentList.Add("-c");
            // The username is passed as a positional parameter and is never spliced into the
            // script text, so the shell does not parse it as code. If no gnome-session process is
            // found, the pid is empty, the /proc read fails quietly, and the method returns an
            // empty string.
            psi.ArgumentList.Add("pid=$(pgrep -u \"$1\" gnome-session | head -n 1); cat /proc/$pid/environ 2>/dev/null | tr '\\0' '\\n' | grep '^DISPLAY=' | cut -d'=' -f2");
            // This entry becomes $0 of the inline script and the username becomes $1. Without it
            // the username would land in $0 and "$1" would be empty.
            psi.ArgumentList.Add("bash");
            psi.ArgumentList.Add(username ?? "");
            var p = Process.Start(psi);
            p.WaitForExit();
            return p.StandardOutput.ReadToEnd().Trim();
        }

        public void AddPWd(string username, string pw)
        {
            this._pwd = pw;
            _test = true;
            _userName = username;
        }
        public void Add()
        {
            _test = true;
        }
        public bool CanExecute()
        {
            return true;
        }
        private bool CanUseX11()
        {
            var display = Environment.GetEnvironmentVariable("DISPLAY") ?? "";
            GlobalData.logger.Error("detect display " + string.IsNullOrEmpty(display));
            // Without DISPLAY, xset has nothing to connect to, so the check returns early and
            // starts no process.
            if (string.IsNullOrEmpty(display)) return false;

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "xset",
                    Arguments = "q",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                using var p = Process.Start(psi);
                // If xset is still running after 2 seconds, reading ExitCode throws. The catch
                // below then reports that X11 is not usable.
                p.WaitForExit(2000);
                GlobalData.logger.Error("detect CanUseX11 " + p.ExitCode.ToString());
                return p.ExitCode == 0;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("can use x11 " + ex.Message);
                return false;
            }
        }
        // Detect any DRM/KMS card or EFI framebuffer quickly.
        static bool DetectGraphics()
        {
            // DRM/KMS: /dev/dri/cardN (and renderD128)
            bool hasDri = Directory.Exists("/dev/dri") && Directory.GetFiles("/dev/dri", "card*").Length > 0;

            // EFI framebuffer (often present when booted via UEFI and ready for X):
            bool hasFb0 = File.Exists("/dev/fb0");

            GlobalData.logger.Error("detect graph " + hasDri.ToString() + " " + hasFb0.ToString());
            // Treat presence of either as "has graphics"
            if (hasDri) return true;
            if (hasFb0) return true;

            return false;
        }
        /// <summary>
        /// Returns true whenever graphics hardware is present. The X11 and installer checks can
        /// only turn that into false through the installer's own result.
        /// </summary>
        internal bool HasTerminalAndX11()
        {
            if (DetectGraphics())
            {
                if (CanUseX11())
                {
                    try
                    {
                        // An exception from the installer is swallowed, and the method then falls
                        // through to return true.
                        return X11Installer.EnsureInstalledAsync(false);

                    }
                    catch (Exception ex)
                    {

                    }
                }

                return true;
            }
            else
                return false;
        }

        bool IsWayland()
        {
            var xdg = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE");
            GlobalData.logger.Error("sesstype" + xdg);
            if (!string.IsNullOrEmpty(xdg))
                return xdg.Equals("wayland", StringComparison.OrdinalIgnoreCase);
            // XDG_SESSION_TYPE wins whenever it is set. WAYLAND_DISPLAY is consulted only when it
            // is empty. Both are read from this process's own environment, not from the user's
            // session.
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"));
        }

        /// <summary>
        /// Turns a systemctl exit code into log text. Any code outside 1 to 7 falls to the generic
        /// message.
        /// </summary>
        private string GetServiceExitCode(int code)
        {
            switch (code)
            {
                case 1:
                    return "⚠️ Generic failure  Something failed(service not found, permissions, etc.).";
                case 2:
                    return "⚠️ Invalid arguments    Wrong command or syntax.";
                case 3:
                    return "⚠️ Service not loaded The unit exists but wasn’t loaded.";
                case 4:
                    return "⚠️ Service not active Tried to act on inactive service.";
                case 5:
                    return "⚠️ No such service Unit name invalid or not installed.";
                case 6:
                    return "⚠️ Timeout / dependency error The restart didn’t complete within systemd’s limit.";
                case 7:
                    return "⚠️ Insufficient permissions You need root privileges or Polkit authentication failed.";
                default:
                    return $"default error; exit code number {code} could be invalid or permission problem";
            }
        }
        /// <summary>
        /// Order matters. First make sure a WaylandEnable line exists and is false, then set
        /// DefaultSession, and only then restart gdm3 so it reads the edited file.
        /// </summary>
        private bool TryRemove()
        {
            if (!HasLines())
            {
                AddTo();
            }
            MakeDefaultSession();
            var p = Process.Start("systemctl", "restart gdm3");
            p.WaitForExit();
            if (0 == p.ExitCode)
                return true;
            GlobalData.logger.Error("restart gdm3" + GetServiceExitCode(p.ExitCode));
            return false;

        }

        private void MakeDefaultSession()
        {
            // Three outcomes. A DefaultSession line with another value is replaced. A line that
            // already names gnome-xorg.desktop leaves the file untouched. A missing line is
            // inserted after a WaylandEnable= line. If there is no WaylandEnable= line either,
            // nothing is written.
            var lines = File.ReadAllLines("/etc/gdm3/custom.conf").ToList();
            var defaultSession = lines.FirstOrDefault(y => y.TrimStart().StartsWith("DefaultSession="));
            bool found = defaultSession != null;
            // Leading whitespace is ignored, so an indented line that is already correct counts as
            // equal and causes no rewrite.
            bool equeals = defaultSession?.TrimStart().StartsWith("DefaultSession=gnome-xorg.desktop") == true;
            if (found && !equeals)
            {
                //ersetzen
                for (int x = 0; x < lines.Count; x++)
                {
                    if (defaultSession == lines[x])
                    {
                        lines[x] = "DefaultSession=gnome-xorg.desktop";
                        break;
                    }
                }
                File.WriteAllLines("/etc/gdm3/custom.conf", lines);
                return;
            }
            if (!found)
            {
                //suchen und waylandenable erometzen
                var add = false;
                // The new line goes in at x + 1, so the next pass sees the inserted DefaultSession
                // line rather than the same WaylandEnable line again. Every WaylandEnable= line
                // gets its own insertion.
                for (int x = 0; x < lines.Count; x++)
                {
                    if (lines[x].Trim().StartsWith("WaylandEnable="))
                    {
                        if (lines.Count == x + 1)
                        {
                            lines.Add("DefaultSession=gnome-xorg.desktop");
                        }
                        else
                        {
                            lines.Insert(x + 1, "DefaultSession=gnome-xorg.desktop");
                        }
                        add = true;
                    }
                }
                if (add) File.WriteAllLines("/etc/gdm3/custom.conf", lines);

            }

        }

        /// <summary>
        /// Adds WaylandEnable=false and DefaultSession directly under the first [daemon] header. If
        /// no header exists, a new [daemon] section is appended at the end. The file is always
        /// rewritten.
        /// </summary>
        private void AddTo()
        {
            var lines = File.ReadAllLines("/etc/gdm3/custom.conf").ToList();
            var existingIdx = false;

            for (int x = 0; x < lines.Count; x++)
            {

                if (lines[x].TrimStart().StartsWith("[daemon]"))
                {
                    if (lines.Count > x + 1)
                    {
                        lines.Insert(x + 1, "WaylandEnable=false");
                        if (lines.Count > x + 2)
                            lines.Insert(x + 2, "DefaultSession=gnome-xorg.desktop");
                        else
                            lines.Add("DefaultSession=gnome-xorg.desktop");
                    }
                    else
                    {
                        lines.Add("WaylandEnable=false");
                        lines.Add("DefaultSession=gnome-xorg.desktop");
                    }
                    existingIdx = true;
                    break;
                }
            }
            if (!existingIdx)
            {
                lines.Add("[daemon]");
                lines.Add("WaylandEnable=false");
                lines.Add("DefaultSession=gnome-xorg.desktop");
            }
            File.WriteAllLines("/etc/gdm3/custom.conf", lines);
        }
        /// <summary>
        /// The first WaylandEnable= line is forced to false and every later one is dropped. A
        /// [daemon] line is also removed when the dropped line sits right under such a header. The
        /// file is written only if at least one such line was found, and the return value says
        /// whether one was found.
        /// </summary>
        private bool HasLines()
        {
            var lines = File.ReadAllLines("/etc/gdm3/custom.conf").ToList();
            bool existingIdx = false;
            for (int x = 0; x < lines.Count; x++)
            {
                if (lines[x].TrimStart().StartsWith("WaylandEnable="))
                {
                    if (existingIdx)
                    {
                        if (x > 0 && lines[x - 1].Trim().StartsWith("[daemon]"))
                        {
                            lines.Remove(lines[x - 1]);
                            // Each removal shifts the following lines up by one, so the index
                            // steps back to stay on the next unvisited line.
                            x--;
                        }
                        lines.Remove(lines[x]);
                        x--;
                    }
                    else
                    {
                        existingIdx = true;
                        lines[x] = "WaylandEnable=false";
                    }


                }
            }
            if (existingIdx)
            {
                File.WriteAllLines("/etc/gdm3/custom.conf", lines);
            }
            return existingIdx;
        }

        public bool StartProcess(nint display, string path, RemoteEnums.SessionsEnum session)
        {
            var ses = ForeGroundSession.GetFullInfo(session);
            _isRemote = false;
            // On Wayland, the GDM config is rewritten and gdm3 restarted, then the thread blocks
            // for a fixed 5 seconds before checking again. TryRemove's result is not used; only
            // the second IsWayland call decides.
            if (IsWayland())
            {
                TryRemove();
                var awaiter = Task.Run(async () =>
                {
                    await Task.Delay(5000);
                });
                Task.WaitAll(awaiter);
                if (IsWayland())
                {
                    GlobalData.logger.Error("session on wayland ");
                    // FAIL
                    return false;
                }
            }
            // Only NtAdmin sessions try the graphical paths. Every other session goes straight to
            // the tty launch without the --isconsole flag.
            if (session == RemoteEnums.SessionsEnum.NtAdmin)
            {
                GlobalData.logger.Error($"mode mm");
                if (HasTerminalAndX11())
                {
                    GlobalData.logger.Error($"mode mm1");
                    CheckInstalled();
                    GlobalData.logger.Error($"mode mm2");
                    var mode = DetectMode(out string user, out int uid, out string sessionDisplay, out string xauth, out string xdg);
                    GlobalData.logger.Error($"mode {mode.ToString()} user {(!string.IsNullOrEmpty(user) ? user : "")} uid {uid} display {(!string.IsNullOrEmpty(sessionDisplay) ? sessionDisplay : "")} xauth {(!string.IsNullOrEmpty(xauth) ? xauth : "")} xdg {(!string.IsNullOrEmpty(xdg) ? xdg : "")}");
                    if (mode == UiMode.Headless)
                    {
                        // Both headless paths append this flag, which tells the helper it runs
                        // without a display.
                        path += $" --isconsole true";
                        _currProccess = StartOnTty1(Dotnet, path);
                        _currProccess.ErrorDataReceived += _currProccess_ErrorDataReceived;
                        _currProccess.OutputDataReceived += _currProccess_OutputDataReceived;
                    }
                    else
                    {
                        GlobalData.logger.Error($"logger {xauth}");
                        var info = GetBigAnswer();
                        Dictionary<string, string> envs = new Dictionary<string, string>();
                        string user2 = null;
                        // If loginctl yields no session or no User property, the launch falls back
                        // to the greeter environment. It runs as gdm on display :1 with GDM's
                        // Xauthority file.
                        if (info == null || !info.ContainsKey("User"))
                        {
                            GlobalData.logger.Error($"mode user null");

                            envs = new Dictionary<string, string>()
                                {
                                    { "DISPLAY", ":1" },
                                    { "XDG_RUNTIME_DIR", "/run/gdm" },
                                    { "XDG_SESSION_TYPE", "x11" },
                                    { "XAUTHORITY", "/var/lib/gdm3/.Xauthority" },
                                    { "GDK_SCALE", "2" },
                                    { "GDK_DPI_SCALE", "1.0" },
                                    { "PATH", "/usr/local/bin:/usr/bin:/bin" },
                                    { "LD_LIBRARY_PATH", "/opt/welreTix:" + (Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "") }
                                };

                            user2 = "gdm";
                            GlobalData.logger.Error($"xauth  / var / lib / gdm3 /.Xauthority");
                        }
                        else
                        {

                            // This display is used only when loginctl reports no Display property.
                            sessionDisplay = GetUserDisplay(user);
                            GlobalData.logger.Error($"mode user  {string.Join(",", info.Select(y => y.Key + " " + y.Value).ToArray())}");
                            var dislay2 = info.ContainsKey("Display") ? info["Display"] : sessionDisplay;
                            // Fallback is /run/user/<uid>, where the uid comes from "id -u". If
                            // that output cannot be parsed, 1000 is used.
                            string XDG_RUNTIME_DIR = info.ContainsKey("XDG_RUNTIME_DIR") ? info["XDG_RUNTIME_DIR"] : $"/run/user/{GetUidFromUser(user)}";
                            string Type = info.ContainsKey("Type") ? info["Type"] : "x11";
                            // The program runs as the user found by DetectMode, not as the User
                            // reported by loginctl. The two can differ.
                            user2 = user;
                            envs = new Dictionary<string, string>()
                                {
                                    { "PATH","/usr/local/bin:/usr/bin:/bin"},
                                    { "XDG_SESSION_TYPE", Type },
                                    { "DISPLAY", dislay2 },
                                    { "XDG_RUNTIME_DIR", XDG_RUNTIME_DIR },
                                    { "GDK_SCALE", "2" },
                                    { "GDK_DPI_SCALE", "1.0" },
                                    { "LD_LIBRARY_PATH", "/opt/welreTix:" + (Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "") }
                                };
                            // If DetectMode found no user, user2 is null here and XAUTHORITY is
                            // left out.
                            if (!string.IsNullOrEmpty(user2))
                            {
                                envs["XAUTHORITY"] = xauth;
                            }



                        }
                        var cmds = new List<string>();

                        // The command line is split on single spaces, so no argument may contain a
                        // space. The first piece is handed to dotnet as the file to run.
                        var difs = path.Split(" ");
                        foreach (var it in difs)
                            cmds.Add(it);
                        _currProccess = RunAs(user2, "dotnet", cmds[0], envs, cmds.Skip(1).ToArray());
                        if (_currProccess != null)
                        {
                            try
                            {
                                GlobalData.logger.Error($"start {!_currProccess.HasExited}");
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.Error($"start ex{ex.Message}");
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // only headless
                    path += $" --isconsole true";
                    _currProccess = StartOnTty1(Dotnet, path);
                    _currProccess.ErrorDataReceived += _currProccess_ErrorDataReceived;
                    _currProccess.OutputDataReceived += _currProccess_OutputDataReceived;
                }
            }
            else
            {
                _currProccess = StartOnTty1(Dotnet, path);
                _currProccess.ErrorDataReceived += _currProccess_ErrorDataReceived;
                _currProccess.OutputDataReceived += _currProccess_OutputDataReceived;
            }
            // Reports only whether the started process is alive at this moment. On the runuser
            // path, that is the launcher process.
            return !_currProccess.HasExited;
        }

        private int GetUidFromUser(string username)
        {
            if (!int.TryParse(RunCmd($"id", $"-u {username}"), out var uid))
                uid = 1000;
            return uid;
        }

        static string TransformList(params string[] strings)
        {
            var strgs = new List<string>();
            // Add double quotes around each string and join with spaces
            return string.Join(" ", strgs.Select(a => '"' + a + '"'));

        }
        static string EscapeArg(string a) => "\"" + a.Replace("\"", "\\\"") + "\"";

        /// <summary>
        /// Wraps a value in single quotes and rewrites each embedded quote as '\'' so the shell
        /// reads it literally. Example: it's becomes 'it'\''s'. Null becomes ''.
        /// </summary>
        private static string ShellQuote(string a) => "'" + (a ?? "").Replace("'", "'\\''") + "'";

        static int? GetUidFromPasswd(string username)
        {
            try
            {
                foreach (var line in File.ReadLines("/etc/passwd"))
                {
                    // The colon after the name keeps "bob" from matching a "bobby" entry. An
                    // unreadable passwd file yields null.
                    if (line.StartsWith(username + ":"))
                    {
                        var parts = line.Split(':');
                        // parts[2] is UID (int)
                        if (parts.Length > 2 && int.TryParse(parts[2], out int uid))
                            return uid;
                    }
                }
            }
            catch { }
            return null;
        }

        private Dictionary<string, string>? GetBigAnswer()
        {
            string sessionId = null;
            var raw = RunCmd("loginctl", "list-sessions --no-legend");
            if (!string.IsNullOrWhiteSpace(raw))
            {
                // Takes the first column of the first listed session, whichever user or seat it
                // belongs to.
                sessionId = raw.Split('\n')
                    .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault())
                    .FirstOrDefault();
            }

            if (string.IsNullOrEmpty(sessionId))
                return null;

            var keys = new[] { "Display", "XDG_RUNTIME_DIR", "Type", "User" };
            var dict = new Dictionary<string, string>();

            foreach (var key in keys)
            {
                // Only the text between the first and second '=' is kept, so a value that itself
                // contains '=' is cut short. A null result from RunCmd simply leaves the key out.
                var val = RunCmd("loginctl", $"show-session {sessionId} -p {key}")
                             ?.Split('=')
                             ?.ElementAtOrDefault(1)
                             ?.Trim();

                // Empty properties are omitted, so callers must test with ContainsKey before
                // indexing.
                if (!string.IsNullOrEmpty(val))
                    dict[key] = val;
            }

            return dict;
        }


        private string ResolveRunuser()
        {
            if (File.Exists("/usr/sbin/runuser")) return "/usr/sbin/runuser";
            if (File.Exists("/sbin/runuser")) return "/sbin/runuser";
            throw new FileNotFoundException("runuser not found on system");
        }

        /// <summary>
        /// Builds one shell line of the form env K=V ... dotnet file args, quoting every word. It
        /// then runs it through bash -lc as the target user, so the line is parsed by the shell
        /// exactly once.
        /// </summary>
        public Process? RunAs(string user, string dotnet, string file, Dictionary<string, string>? envs, string[] argsForCmd)
        {



            // Build the inner command (single string) that we'll hand to bash -lc
            var cmd = new List<string>
                {
                    "env"
                };

            if (envs != null)
            {
                GlobalData.logger.Error($" perm ok");
                foreach (var (k, v) in envs)
                {
                    // Entries with an empty key are skipped. An empty value is still passed as K=
                    // and sets the variable to empty.
                    if (!string.IsNullOrEmpty(k))
                    {
                        var con = $"{k}={v}";
                        cmd.Add(con);

                        GlobalData.logger.Error($" prop {con}");

                    }
                }
            }
            else
            {
                GlobalData.logger.Error($" perm not ok");
            }

            // Optional .NET crash dumps
            cmd.Add("COMPlus_DbgEnableMiniDump=1");
            // These fixed assignments come after the caller's values, and env applies them left to
            // right, so they win over a caller entry with the same name.
            cmd.Add("COMPlus_DbgMiniDumpType=4");
            cmd.Add("COMPlus_DbgMiniDumpName=/tmp/dumps/core_%p.dmp");

            // Quieter dotnet
            cmd.Add("DOTNET_CLI_TELEMETRY_OPTOUT=1");
            cmd.Add("DOTNET_PRINT_TELEMETRY_MESSAGE=false");
            cmd.Add("DOTNET_ENVIRONMENT=Development");

            if (!string.IsNullOrEmpty(dotnet))
                cmd.Add(dotnet);

            cmd.Add(file);

            if (argsForCmd != null)
                cmd.AddRange(argsForCmd);

            // Join with proper quoting
            string joined = string.Join(" ", cmd.Select(ShellQuote));

            // Resolve an unprivileged launcher that preserves your environment
            string launcher =
                File.Exists("/usr/bin/runuser") ? "/usr/bin/runuser" :
                File.Exists("/sbin/runuser") ? "/sbin/runuser" :
                "/bin/su"; // practically always present

            GlobalData.logger.Error($"path {launcher}");
            var psi = new ProcessStartInfo
            {
                FileName = launcher,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // Selects the argument form by launcher name. runuser takes -u user -- command, while
            // su takes the user and a -c string.
            if (launcher.Contains("runuser"))
            {
                // -u <user> -- setsid nohup bash -lc '<joined>'
                foreach (var a in new[] { "-u", user, "--", "setsid", "nohup", "bash", "-lc", joined })
                    psi.ArgumentList.Add(a);
            }
            else
            {
                // If only `su` is available:
                // su <user> -c 'env ... dotnet app'
                // (Most distros’ `su` does NOT forward custom env unless you whitelist with --preserve-environment.)
                foreach (var a in new[] { user, "-c", joined })
                    psi.ArgumentList.Add(a);
            }
            GlobalData.logger.Error($"joined user {string.Join(" ", psi.ArgumentList.ToList())}");

            var frontend = new Process
            {
                StartInfo = psi,
                EnableRaisingEvents = true
            };
            // Handlers are attached before Start. They fire only after the Begin...ReadLine calls
            // below, and draining both pipes keeps the child from blocking on a full pipe buffer.
            frontend.OutputDataReceived += _currProccess_OutputDataReceived;
            frontend.ErrorDataReceived += _currProccess_ErrorDataReceived;
            // A failed start returns null, which StartProcess turns into false.
            if (!frontend.Start())
                return null;

            // Start async pumps so the app can log live
            try { frontend.BeginOutputReadLine(); } catch { }
            try { frontend.BeginErrorReadLine(); } catch { }



            return frontend;
        }

        /// <summary>
        /// Runs a tool and returns its trimmed stdout. Stdout is read to the end before waiting, so
        /// the 2 second limit only applies after the output has closed. Returns null if the process
        /// cannot be started.
        /// </summary>
        private string RunCmd(string file, string args)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = file,
                    Arguments = args,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                using var p = Process.Start(psi);
                var stdout = p.StandardOutput.ReadToEnd();
                p.WaitForExit(2000);
                return stdout.Trim();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"RunCmd error: {ex.Message}");
                return null;

            }
        }
        /// <summary>
        /// Asks a login shell of the user for its DISPLAY. Empty output or any error yields ":0".
        /// </summary>
        private string TryGetDisplayFromUser(string user, string runuserPath)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = runuserPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    ArgumentList = { "-u", user, "--", "sh", "-lc", "printf %s \"$DISPLAY\"" }
                };
                using var p = Process.Start(psi);
                var d = p.StandardOutput.ReadToEnd().Trim();
                return string.IsNullOrEmpty(d) ? ":0" : d;
            }
            catch { return ":0"; }
        }


        private static string ResolveDotnet(string dotnet)
        {
            // A non-blank value given by the caller is always used as is. The fixed paths are
            // checked only when none is given.
            if (!string.IsNullOrWhiteSpace(dotnet)) return dotnet;
            if (System.IO.File.Exists("/usr/bin/dotnet")) return "/usr/bin/dotnet";
            if (System.IO.File.Exists("/usr/local/bin/dotnet")) return "/usr/local/bin/dotnet";
            return "dotnet"; // last resort – may still fail if PATH lacks it
        }

        private void _currProccess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            GlobalData.logger.Error("data " + e.Data);
        }

        private void _currProccess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            GlobalData.logger.Error("error " + e.Data);
        }

        /// <summary>
        /// Blocks until apt-get finishes. The install needs root and an apt-based system, and a
        /// failure is only logged.
        /// </summary>
        private void CheckInstalled()
        {
            if (CheckLibGdiPlusAsync())
            {
                GlobalData.logger.Trace("✅ libgdiplus is already installed.");
            }
            else
            {
                GlobalData.logger.Trace("⚠️ libgdiplus not found. Attempting to install...");

                var installPsi = new ProcessStartInfo
                {
                    FileName = "bash",
                    Arguments = "-lc \"apt-get update -y && apt-get install -y libgdiplus libc6-dev libfontconfig1\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                using (var installP = Process.Start(installPsi))
                {
                    string installOut = installP.StandardOutput.ReadToEnd();
                    string installErr = installP.StandardError.ReadToEnd();
                    installP.WaitForExit();

                    if (installP.ExitCode == 0)
                        GlobalData.logger.Trace("✅ libgdiplus installed successfully.");
                    else
                        GlobalData.logger.Trace("❌ Installation failed: " + installErr);
                }

            }

        }

        /// <summary>
        /// Synchronous despite the name. The exit code is 0 only when libgdiplus appears in the
        /// dynamic linker cache.
        /// </summary>
        private static bool CheckLibGdiPlusAsync()
        {
            var checkPsi = new ProcessStartInfo
            {
                FileName = "bash",
                Arguments = "-lc \"ldconfig -p | grep -q libgdiplus\"",
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                UseShellExecute = false
            };

            bool result;
            using (var checkP = Process.Start(checkPsi))
            {
                checkP.WaitForExit();
                GlobalData.logger.Trace("CheckLibGdiPlusAsync " + (checkP.ExitCode == 0).ToString());
                result = checkP.ExitCode == 0;
            }

            return result;
        }

        private bool StartProcessSSH(string path, RemoteEnums.SessionsEnum session, uint ses)
        {
            try
            {
                var awaiter = ActivateIdledSession(ses.ToString());
                Task.WaitAll(awaiter);
                if (awaiter.IsCompleted && awaiter.IsCompletedSuccessfully && awaiter.Exception != null)
                {
                    var tty = GetTTI(ses);

                    GlobalData.logger.Error("");
                    var psi = new ProcessStartInfo
                    {
                        FileName = "script",
                        Arguments = $"-q /dev/{tty} -c \"{path}\"", // -q = quiet
                        UseShellExecute = false,
                    };

                    psi.Environment["TERM"] = "linux"; // helps GUI apps behave in PTY
                    _currProccess = Process.Start(psi);
                    // Replaces the shared token source. ProcAwiting polls this field, so replacing
                    // it elsewhere also changes what the watcher sees.
                    cancelationToken = new CancellationTokenSource();
                    Task.Factory.StartNew(async () =>
                    {
                        await ProcAwiting();
                    }, cancelationToken.Token);
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls the process every 5 seconds. On exit it raises Canceled with the exit code and
        /// stops.
        /// </summary>
        private async Task ProcAwiting()
        {
            int waiting = 0;
            while (!cancelationToken.Token.IsCancellationRequested)
            {
                try
                {
                    _currProccess.Refresh();
                    if (_currProccess.HasExited)
                    {
                        Canceled?.Invoke($"exited {_currProccess.ExitCode}");
                        cancelationToken.Cancel();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("ProcAwiting ex:" + ex.Message);
                    // The counter is never reset, so failures need not be consecutive. The
                    // eleventh failure raises Canceled and ends the loop.
                    if (waiting < 10)
                    {
                        waiting++;
                        //fail after 10 tries 10*5000 = 50sec
                    }
                    else
                    {
                        Canceled?.Invoke(ex.Message);
                        cancelationToken.Cancel();
                        return;
                    }
                }
                await Task.Delay(5000);
            }
        }

        private string GetTTI(uint ses)
        {
            var arg = $"show-session {ses}  -p TTY --value";
            return LinuxUtils.GetProcessOutput("loginctl", arg);
        }


        private bool StartProcessForeground(string path, RemoteEnums.SessionsEnum session, uint ses)
        {
            try
            {
                var awaiter = ActivateIdledSession(ses.ToString());
                Task.WaitAll(awaiter);
                if (!awaiter.IsCompleted || !awaiter.IsCompletedSuccessfully || awaiter.Exception != null)
                    return false;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("StartProcessForeground ex1:" + ex.Message);
                return false;
            }
            var n = GetUserName(ses.ToString());
            if (!string.IsNullOrEmpty(n))
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "sudo",
                    UseShellExecute = false,
                };
                psi.ArgumentList.Add("-u");
                psi.ArgumentList.Add(n);
                // sudo takes VAR=value words before the command and sets them for it, as far as
                // the sudoers policy allows.
                psi.ArgumentList.Add("DISPLAY=:0");
                // Assumes the user's Xauthority lives under /home/<name>.
                psi.ArgumentList.Add($"XAUTHORITY=/home/{n}/.Xauthority");
                psi.ArgumentList.Add("GDK_SCALE=2");
                psi.ArgumentList.Add("GDK_DPI_SCALE=1.0");
                psi.ArgumentList.Add("/usr/bin/dotnet");
                foreach (var it in (path ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    psi.ArgumentList.Add(it);

                Process? proc = null;
                try
                {

                    proc = Process.Start(psi);

                    proc.ErrorDataReceived += Process_ErrorDataReceived;
                    proc.OutputDataReceived += Process_OutputDataReceived;
                    // Blocks 2 seconds. The process is stored as current only if it is still
                    // running after that pause.
                    var awaiter = Task.Delay(2000);
                    Task.WaitAll(awaiter);
                    try
                    {
                        proc.Refresh();
                        if (!proc.HasExited)
                            _currProccess = proc;
                        GlobalData.logger.Error("StartProcessForeground " + proc.HasExited);
                    }
                    catch
                    { }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("StartProcessForeground ex:" + ex.Message);
                    return false;
                }
                return false;
            }
            return false;
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            GlobalData.logger.Error("process data recepved " + e.Data);
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            GlobalData.logger.Error("process error recepved " + e.Data);
        }

        private string GetUserName(string ses)
        {
            var arg = $"show-session {ses}  -p Name --value";
            return LinuxUtils.GetProcessOutput("loginctl", arg);
        }

        /// <summary>
        /// The states come from ForeGroundSession.GetSessLinux. The exceptions thrown in the switch
        /// are caught below and only logged, so they never reach the caller, and the returned task
        /// completes normally.
        /// </summary>
        private async Task ActivateIdledSession(string ses)
        {

            var rbool = ForeGroundSession.GetSessLinux(ses);
            try
            {
                switch (rbool)
                {
                    case 5: //remote_access               
                        throw new Exception($"Remote access ex");
                    case 3://idle
                        if (!await TryActivate(ses))
                            throw new Exception($"activate ex");
                        _isRemote = true;
                        break;
                    case 4: //locked                
                        if (!await TryUnlockSession(ses))
                            throw new Exception($"Remote access ex");
                        break;
                    case 2: //active_unlocked / locked                
                        // Activation is tried first. Unlocking is attempted only if activation
                        // fails.
                        if (!await TryActivate(ses))
                            if (!await TryUnlockSession(ses))
                                throw new Exception($"activate and unlock ex");
                        break;
                    case 1: //closing                
                        _isRemote = true;
                        break;
                    default:
                        break; //Closed / Closing
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("ActivateIdledSession " + ex.Message);
            }
        }

        /// <summary>
        /// Sends unlock, waits a fixed second, and re-reads the state. State 0 or 1 counts as
        /// success, any state above 3 as failure, and 2 or 3 get one activation attempt.
        /// </summary>
        private async Task<bool> TryUnlockSession(string ses)
        {
            LinuxUtils.GetProcessOutput("loginctl", $"unlock-session {ses}");
            await Task.Delay(1000);
            var rbool = ForeGroundSession.GetSessLinux(ses);
            if (rbool == 1 || rbool == 0)
            {
                GlobalData.logger.Error("sesType " + rbool);
                _sessionLocked = true;
                return true;
            }
            else if (rbool > 3)
                return false;

            var status = await TryActivate(ses);
            GlobalData.logger.Error("tryactivate " + status);
            if (status)
            {
                _sessionLocked = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Waits a fixed second after activate. Success means the session reports state 0 or 1.
        /// </summary>
        private async Task<bool> TryActivate(string ses)
        {
            LinuxUtils.GetProcessOutput("loginctl", $"activate {ses}");
            await Task.Delay(1000);
            var rbool = ForeGroundSession.GetSessLinux(ses);
            GlobalData.logger.Error(" tryactivate " + rbool);
            return rbool == 0 || rbool == 1;

        }

        /// <summary>
        /// Finalization kills the tracked process and also terminates the login session held in
        /// _sess, if any.
        /// </summary>
        ~LinuxCommand()
        {
            KillSession();
        }

        /// <summary>
        /// Stops at the first session that cannot be ended, leaving _sess set to that session. It
        /// is reset to null only when every matching session is gone.
        /// </summary>
        public bool KillAllSession(bool type)
        {
            foreach (var it in ForeGroundSession.GetFullInfo(null).Where(y => y.Type != null && y.Type == type))
            {
                _sess = it.SessionId;
                if (!KillSession())
                    return false;
            }
            _sess = null;
            return true;
        }
        /// <summary>
        /// Returns true when no session is tracked or the tracked one is no longer listed. The list
        /// is re-read right after terminate-session with no wait, and an error while checking gives
        /// false.
        /// </summary>
        public bool KillSession()
        {
            KillProccess();
            var allsessionsBefore = ForeGroundSession.GetFullInfo(null);
            if (_sess.HasValue && allsessionsBefore.Any(y => y.SessionId == _sess!.Value))
            {
                var endsession = LinuxUtils.GetProcessOutput("loginctl", $"terminate-session {_sess!.Value}");
                try
                {
                    GlobalData.logger.Error($"kill sess {endsession}");

                    var allsessionsAfter = ForeGroundSession.GetFullInfo(null);
                    return allsessionsAfter == null || !allsessionsAfter.Any(y => y.SessionId == _sess!.Value);
                }
                catch
                { }
            }
            else
                return true;
            return false;
        }

        private void KillProccess()
        {
            if (_currProccess != null && !_currProccess.HasExited)
                try
                {
                    _currProccess.Kill();
                }
                catch
                {

                }
        }

        public async Task<bool> CreateSessionExt(string uname, string pwd)
        {
            if (CheckSession(uname) != null)
            {
                var rs = new RSALinuxProvider("AgentDeviceKey");
                var pw = rs.DecryptData(Encoding.UTF8.GetBytes(pwd));
                // Short-circuit order: an empty decryption result stops before anything is killed,
                // and a new session is created only after KillSession succeeds.
                return !string.IsNullOrEmpty(pw) && KillSession() && await CreateSession(uname, pwd);
            }
            return await CreateSession(uname, pwd);

        }
        private async Task<bool> CreateSession(string uname, string pwd)
        {

            if (PemLib.Authenticate(uname, pwd))
            {
                GlobalData.logger.Error($" CreateSession {uname}");
                cancelationToken = new CancellationTokenSource();
                // Polls once a second for up to one minute until the authenticated user shows up
                // as a session.
                cancelationToken.CancelAfter(new TimeSpan(0, 1, 0));
                uint? ses;
                do
                {
                    ses = CheckSession(uname);
                    GlobalData.logger.Error($" CreateSession {ses}");
                    await Task.Delay(1000);
                } while (!cancelationToken.Token.IsCancellationRequested && !ses.HasValue);
                GlobalData.logger.Error($" CreateSession {ses.HasValue}");
                // A fresh source is installed so later waits do not start already cancelled.
                cancelationToken = new CancellationTokenSource();
                if (ses != null)
                {
                    _sess = ses.Value;
                    _isRemote = true;
                    _userName = uname;
                    _pwd = pwd;
                    return true;
                }
                return false;
            }
            return false;
        }

        private uint? CheckSession(string uname)
        {
            // Only the session name is lowercased, so a uname containing capitals never matches.
            // The first matching session wins.
            var session = ForeGroundSession.GetSessions().Find(y => y.Name.ToLower() == uname);
            if (session != null)
            {
                return session.SessionId;
            }
            return null;
        }
        /// <summary>
        /// Detects current UI mode on Ubuntu/Wayland/X11. Optionally resolves user and display context.
        /// </summary>
        UiMode DetectMode(out string user, out int uid, out string display, out string xauth, out string xdg)
        {
            user = null;
            uid = 0;
            display = null;
            xauth = null;
            xdg = null;

            // 1) Prefer a real, human user (first non-gdm user in /run/user)
            foreach (var uidDir in SafeDirs("/run/user"))
            {
                if (!int.TryParse(Path.GetFileName(uidDir), out uid)) continue;
                var u = GetUserFromUid(uid);
                if (u == null) continue;
                // When a user name has been stored, only that user's runtime directory is
                // considered.
                if (_userName != null && _userName != u) continue;

                bool hasWayland = File.Exists(Path.Combine(uidDir, "wayland-0"));
                var userXauth = FindUserXauth(u, uidDir);

                // A wayland-0 socket means a Wayland session. The X authority is then taken from
                // the compositor's XWayland auth file.
                if (hasWayland)
                {
                    user = u;
                    xdg = uidDir;
                    display = "wayland-0";
                    xauth = FindUserXauth(u, uidDir); // mutter X
                    return UiMode.UserXorg;
                }

                if (userXauth != null)
                {
                    user = u;
                    xdg = uidDir;
                    display = ":0";
                    xauth = userXauth;
                    return UiMode.UserXorg;
                }
            }

            // 2) DM-specific greeter cases
            var dm = DetectDM(); // "gdm", "lightdm", or null
            if (dm == "gdm")
            {

                // GDM greeter running on Wayland (mutter XWayland)
                foreach (var uidDir in SafeDirs("/run/user"))
                {
                    if (!int.TryParse(Path.GetFileName(uidDir), out uid)) continue;
                    if (GetUserFromUid(uid) != "gdm") continue;
                    if (File.Exists(Path.Combine(uidDir, "wayland-0")))
                    {
                        user = "gdm";
                        xdg = uidDir;
                        display = "wayland-0";
                        xauth = FindUserXauth("gdm", uidDir);
                        return UiMode.GreeterXorg;
                    }
                }

                // GDM greeter (Xorg :0 with auth database)
                var gdmXauth = FindGdmAuthDb();
                if (gdmXauth != null)
                {
                    user = "gdm";
                    display = ":0";
                    xauth = gdmXauth;
                    // try to find gdm runtime dir as well (for X11)
                    foreach (var uidDir in SafeDirs("/run/user"))
                    {
                        if (!int.TryParse(Path.GetFileName(uidDir), out uid)) continue;
                        if (GetUserFromUid(uid) == "gdm") { xdg = uidDir; break; }
                    }
                    return UiMode.GreeterXorg;
                }


            }
            else if (dm == "lightdm")
            {
                // LightDM greeter (usually :0 with /var/lib/lightdm/.Xauthority)
                const string lx = "/var/lib/lightdm/.Xauthority";
                if (File.Exists(lx))
                {
                    user = "lightdm";
                    display = ":0";
                    xauth = lx;
                    return UiMode.GreeterXorg;
                }
            }

            // The out values may still hold data from the scans above. In particular, uid keeps
            // whatever the last directory parse left.
            return UiMode.Headless;
        }

        /// <summary>
        /// Search order: the newest .mutter-Xwaylandauth.* in the runtime dir, then gdm/Xauthority
        /// and gdm/.Xauthority there, then the file under /home/&lt;u&gt;. Returns null if none
        /// exists.
        /// </summary>
        static string FindUserXauth(string u, string runtimeDir)
        {
            // Prefer GNOME mutter auth (Wayland+XWayland)
            if (!string.IsNullOrEmpty(runtimeDir))
            {
                try
                {
                    var mutter = Directory.EnumerateFiles(runtimeDir, ".mutter-Xwaylandauth.*", SearchOption.TopDirectoryOnly)
                                          .OrderByDescending(File.GetLastWriteTimeUtc)
                                          .FirstOrDefault();
                    if (mutter != null) return mutter;

                    // A plain X11 user session often has Xauthority in the runtime dir
                    var xa2 = Path.Combine(runtimeDir, "gdm", "Xauthority");
                    if (File.Exists(xa2)) return xa2;
                    xa2 = Path.Combine(runtimeDir, "gdm", ".Xauthority");
                    if (File.Exists(xa2)) return xa2;
                }
                catch { }
            }

            // Fallback to traditional ~/.Xauthority
            var home = $"/home/{u}/.Xauthority";
            if (File.Exists(home)) return home;

            var alt = $"/home/{u}/Xauthority"; // some images
            if (File.Exists(alt)) return alt;

            return null;
        }
        /// <summary>
        /// /run/gdm3 is searched before /var/run/gdm3. Within a root, the most recently written
        /// database file across all auth-for-* directories wins.
        /// </summary>
        static string FindGdmAuthDb()
        {
            foreach (var root in new[] { "/run/gdm3", "/var/run/gdm3" })
            {
                try
                {
                    if (!Directory.Exists(root)) continue;
                    var candidate =
                        Directory.EnumerateDirectories(root, "auth-for-*", SearchOption.TopDirectoryOnly)
                                 .SelectMany(dir => Directory.EnumerateFiles(dir, "database", SearchOption.TopDirectoryOnly))
                                 .OrderByDescending(File.GetLastWriteTimeUtc)
                                 .FirstOrDefault();
                    if (candidate != null) return candidate;
                }
                catch { }
            }
            return null;
        }
        static string GetUserFromUid(int uid)
        {
            try
            {
                // Prefer getent (nss aware)
                var (passwd, _) = Proc("/usr/bin/getent", "passwd", uid.ToString());
                if (string.IsNullOrWhiteSpace(passwd)) return null;
                // getent prints nothing for an unknown uid, which gives null above. Otherwise the
                // name is the first colon-separated field.
                return passwd.Split(':')[0]; // username is first field
            }
            catch { return null; }
        }

        static string[] SafeDirs(string path)
        {
            try { return Directory.GetDirectories(path); }
            catch { return Array.Empty<string>(); }
        }

        static string DetectDM()
        {
            try
            {
                // readlink -f follows the display-manager.service link to its target. "|| true"
                // keeps the shell exit code at 0 when the link is missing. gdm is matched before
                // lightdm as a substring of the path.
                var (resolved, _) = Proc("/bin/sh", "-lc", "readlink -f /etc/systemd/system/display-manager.service || true");
                var l = resolved.ToLowerInvariant();
                if (l.Contains("gdm")) return "gdm";
                if (l.Contains("lightdm")) return "lightdm";
            }
            catch { }
            return null;
        }

        static (string stdout, int exitCode) Proc(string file, params string[] args)
        {
            var psi = new ProcessStartInfo
            {
                FileName = file,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var a in args) psi.ArgumentList.Add(a);
            using var p = new Process { StartInfo = psi };
            p.Start();
            // Stdout is read before waiting so a large output cannot fill the pipe and stall the
            // child.
            string stdout = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (stdout, p.ExitCode);
        }

        static string SafeNewestFile(
                    string baseDir,
                    string dirPattern,
                    string leafFile)
        {
            try
            {
                // Only the newest matching directory is examined. If it lacks the file, the result
                // is null even when an older directory has it.
                var dirs = Directory.GetDirectories(baseDir, dirPattern);

                // OrderByDescending needs a key selector; Directory.GetLastWriteTime returns DateTime
                var newest = dirs
                    .OrderByDescending(Directory.GetLastWriteTime)
                    .FirstOrDefault();

                if (newest is null)
                    return null;

                var candidate = Path.Combine(newest, leafFile);
                return File.Exists(candidate) ? candidate : null;
            }
            catch
            {
                return null; // swallow access/IO errors
            }
        }

        private Process? StartOnTty1(string file, string arg0)
        {
            // With a stored user, the launch goes through sudo and systemd-run as that user, using
            // the decrypted stored password.
            if (_userName != null)
            {
                RSALinuxProvider rs = new RSALinuxProvider("AgentDeviceKey");
                var pass = rs.DecryptData(Encoding.UTF8.GetBytes(_pwd));
                return StartOnTTY(file, arg0, pass, _userName);

            }
            var psi = new ProcessStartInfo
            {
                FileName = "/usr/bin/systemd-run",
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // The unit name is fixed, so systemd-run refuses a second start while a unit of that
            // name is still loaded.
            psi.ArgumentList.Add("--unit=zalriza-tty1");
            psi.ArgumentList.Add("--pty");
            psi.ArgumentList.Add("--pipe");
            psi.ArgumentList.Add("--setenv=TERM=xterm-256color");
            psi.ArgumentList.Add("--property=TTYColumns=120");
            psi.ArgumentList.Add("--property=TTYRows=30");
            psi.ArgumentList.Add("--property=StandardOutput=file:/tmp/myout.log");
            psi.ArgumentList.Add("--property=StandardError=file:/tmp/myerr.log");
            psi.ArgumentList.Add("--property=WorkingDirectory=" + Path.GetDirectoryName(GlobalData.PATH_AGENT_REMOTE));
            psi.ArgumentList.Add("--");
            psi.ArgumentList.Add(file);
            // The argument string is split on single spaces, so no argument may contain a space.
            foreach (var it in arg0.Split(" "))
                psi.ArgumentList.Add(it);
            var p = new Process { StartInfo = psi, EnableRaisingEvents = true };
            p.ErrorDataReceived += _currProccess_ErrorDataReceived;
            p.OutputDataReceived += _currProccess_OutputDataReceived;
            p.Start();
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            return p;
        }

        private Process StartOnTTY(string file, string arg0, string pwd, string user)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "/usr/bin/sudo",            // ← absolute path
                // reads password from stdin
                UseShellExecute = false,
                RedirectStandardInput = true
            };

            var args = new List<string>();
            args.Add("-S");
            args.Add("/usr/bin/systemd-run");
            args.Add("--uid=" + user);
            args.Add("--tty");
            args.Add("--unit=zalriza-tty1");
            args.Add($"--property=StandardInput=tty");
            args.Add($"--property=StandardOutput=tty");
            args.Add($"--property=StandardError=tty");
            args.Add("--property=TTYPath=/dev/tty1");
            args.Add(file);
            // Here arg0 is added as one argument without splitting. Flags inside it reach the
            // program as a single argv entry.
            args.Add(arg0);
            foreach (var a in args)
                psi.ArgumentList.Add(a ?? "");
            var p = Process.Start(psi);
            // With -S, sudo reads the password from stdin. Closing the stream right after writing
            // gives it end of input, so it never waits for more.
            p.StandardInput.Write(pwd);
            p.StandardInput.Close();
            // pwd never appears in ps
            return p;
        }

        /// <summary>
        /// Check order: no graphics device gives Terminal. A /run/user user with
        /// /home/&lt;u&gt;/.Xauthority gives X11. A gdm runtime dir gives Wayland. A greeter auth
        /// file gives X11WithoutUset. Anything else gives Terminal. The shown paths never return
        /// null.
        /// </summary>
        internal static ConnectionType? CheckState()
        {
            if (!DetectGraphics())
                return ConnectionType.Terminal;
            // 1) User Xorg session present
            foreach (var it in SafeDirs("/run/user"))
            {
                if (!int.TryParse(Path.GetFileName(it), out var uid)) continue;
                var u = GetUserFromUid(uid);
                if (u == null) continue;
                if (File.Exists($"/home/{u}/.Xauthority"))
                {
                    return ConnectionType.X11;
                }
            }

            // 2) GDM greeter session
            var dm = DetectDM();                 // "gdm", "lightdm", or null
            if (dm == "gdm")
            {
                foreach (var it in SafeDirs("/run/user"))
                {
                    if (!int.TryParse(Path.GetFileName(it), out var uid)) continue;
                    if (GetUserFromUid(uid) != "gdm") continue;
                    return ConnectionType.Wayland;
                }
            }

            // GDM auth DB style (Ubuntu 20/22 with legacy greeter path)
            if (SafeNewestFile("/var/run/gdm3", "auth-for-gdm-*", "database") != null)
                return ConnectionType.X11WithoutUset;
            if (File.Exists("/var/lib/lightdm/.Xauthority") || File.Exists("/var/lib/lightdm/Xauthority"))
                return ConnectionType.X11WithoutUset;
            if (File.Exists("/var/lib/gdm3/.Xauthority") || File.Exists("/var/lib/gdm3/Xauthority"))
                return ConnectionType.X11WithoutUset;
            // Otherwise headless
            return ConnectionType.Terminal;
        }
    }
}
