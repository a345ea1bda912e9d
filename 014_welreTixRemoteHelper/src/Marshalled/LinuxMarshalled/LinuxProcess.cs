using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection.Emit;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    public class LinuxProcess
    {
        public static string GetPath(string name)
        {
            return name;
        }

        public bool? GetInfo(string info)
        {

            DirectoryInfo userDir = new DirectoryInfo("/home");
            DirectoryInfo[] usersArray = userDir.GetDirectories();
            usersArray.FirstOrDefault(y => y.FullName.Contains(info));

            return null;
        }

        public static void KillUserSession(string username)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "/bin/bash",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                startInfo.ArgumentList.Add("-c");
                // The user name goes in as $1, not spliced into the script, so shell characters in
                // it are not run as commands.
                startInfo.ArgumentList.Add("pkill -KILL -u \"$1\"");
                // This argument becomes $0 for the script; the user name follows as $1.
                startInfo.ArgumentList.Add("bash");
                startInfo.ArgumentList.Add(username ?? string.Empty);

                using (Process process = Process.Start(startInfo))
                {
                    // Stdout is read to the end before stderr; a child that fills the stderr pipe
                    // first would block both sides.
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    Console.WriteLine("Output: " + result);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        Console.WriteLine("Error: " + error);
                    }
                    Console.WriteLine($"User {username} logged out (session killed).");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error logging out user: " + ex.Message);
            }
        }

        public static string GetUserDisplay(string user)
        {
            // Query the system for processes running with the DISPLAY environment variable set.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add("-c");
            // Takes the first DISPLAY= line found in any of the user's process environments;
            // processes whose environ cannot be read are skipped without error.
            startInfo.ArgumentList.Add("ps -u \"$1\" -o pid= | xargs -I{} cat /proc/{}/environ 2>/dev/null | tr '\\0' '\\n' | grep DISPLAY= | head -1");
            startInfo.ArgumentList.Add("bash");
            startInfo.ArgumentList.Add(user ?? string.Empty);

            using (Process process = Process.Start(startInfo))
            {
                string result = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();

                // Parse the result to get the DISPLAY variable.
                if (!string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(result))
                {
                    // Only the part after the first '=' is returned; a value with a further '='
                    // would be cut.
                    string[] parts = result.Split('=');
                    if (parts.Length > 1)
                    {
                        return parts[1]; // This should be the DISPLAY value (e.g., ":0").
                    }
                    else
                    {
                        return null; // No DISPLAY found for the user.
                    }
                }
                else
                {
                    return null; // No processes with DISPLAY found.
                }
            }

        }

        /// <summary>
        /// Succeeds only when PAM accepts the password and the user already has a login listed by
        /// who; url is not used.
        /// </summary>
        public static bool CanAuth(string url, string uname, string pwd)
        {
            if (PemLib.Authenticate(uname, pwd))
            {
                if (HasUser(uname))
                {
                    return true; //Already logged in as the current user, user call X11 connection
                }
                else
                {
                    //Not currently in session. - this is a limitation of X11 itself ...
                    return false;
                }
            }
            else
            {
                //username or password is incorrect, fail.
                return false;
            }
        }

        public static bool HasUser(string uname)
        {
            // Run the 'who' command and capture its output
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"who | awk '{{print $1}}' | sort | uniq\"",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            using (Process process = Process.Start(startInfo))
            {
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (!string.IsNullOrEmpty(result))
                {
                    string[] lines = result.Split('\n');
                    foreach (string line in lines)
                    {
                        // The who output is lowercased but uname is not, so a name containing
                        // capitals never matches.
                        if (line.ToLower() == uname)
                        {
                            return true; //logged in correct user ...
                        }
                    }
                }


                return false;
            }
        }

        /// <summary>
        /// Returns true when the display manager is running; otherwise tries to enable and start
        /// it, installing xorg first when the status does not say inactive or failed, then checks the status
        /// again.
        /// </summary>
        public static bool X11Exist()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"systemctl status display-manager\"", //graphical.target ...
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // Apart from a missing unit, any stderr output counts as failure, even when stdout shows the
                    // service running.
                    bool unitMissing = string.IsNullOrWhiteSpace(result) && error.Contains("could not be found");
                    if ((string.IsNullOrWhiteSpace(error) && !string.IsNullOrEmpty(result)) || unitMissing)
                    {
                        if (result.Contains("active (running)")) 
                        {
                            return true;
                        }
                        // When the status output has neither "inactive" nor "failed", the unit is taken as missing
                        // and installed before being enabled and started.
                        bool stopped = result.Contains("inactive") || result.Contains("failed");
                        if ((stopped && TryToEnable() && TryToStart()) || (!stopped && TryToInstall() && TryToEnable() && TryToStart()))
                        {                           
                            ProcessStartInfo startInfoV = new ProcessStartInfo()
                            {
                                FileName = "/bin/bash",
                                Arguments = $"-c \"systemctl status display-manager\"", //graphical.target ...
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };
                            using (Process process1 = Process.Start(startInfoV))
                            {
                                result = process1.StandardOutput.ReadToEnd();
                                error = process1.StandardError.ReadToEnd();
                                process1.WaitForExit();
                                if (string.IsNullOrWhiteSpace(error) && !string.IsNullOrEmpty(result))
                                {
                                    if (result.Contains("active (running)"))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }                       
                    }
                } 
                return false; //always fallback to false
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private static bool TryToInstall()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"sudo apt update && sudo apt upgrade -y && sudo apt install xorg -y\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // apt often writes warnings to stderr, so the install is judged by the
                    // exit code instead.
                    if (process.ExitCode != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private static bool TryToEnable()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"sudo systemctl enable display-manager\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                // Reports success whatever the command's output or exit code, and even when it
                // throws.
                using (Process process = Process.Start(startInfo))
                {
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        private static bool TryToStart()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"sudo systemctl start display-manager\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (string.IsNullOrWhiteSpace(error))
                    {
                        return true;
                    }
                }
                return false; //always fallback to false
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// True for graphical.target, false for multi-user.target, null for any other default,
        /// stderr output or error.
        /// </summary>
        internal static bool? ISGraphical()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"systemctl get-default\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string result = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (string.IsNullOrWhiteSpace(error) && !string.IsNullOrEmpty(result))
                    {
                        if (result.Contains("graphical.target"))
                        {
                            return true;
                        }
                        else if (result.Contains("multi-user.target"))
                        {
                            return false;
                        }
                        else
                            return null;

                    }
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
