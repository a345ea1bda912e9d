/*
 * Manages local Linux accounts by running useradd, userdel and usermod through
 * LinuxUtils.GetSudoPorocess, and reads login and group data from last, groups and whoami.
 * Existing users are taken to be the directory names under /home. An account that last -w shows as
 * still logged in is neither removed nor changed. Each value placed on a sudo command line goes
 * through ShellQuote first, and a command counts as successful when it prints nothing but
 * whitespace.
 */
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public static class UserUtils
    {

        /// <summary>
        /// True both after a successful userdel and when the name is not under /home. False when
        /// the user is logged in or userdel prints anything.
        /// </summary>
        public static bool RemoveUser(string uName)
        {
            if (GetUsers().Contains(uName))
            {
                if (!FindLoggedUsersStates(uName))
                {
                    var removedError = LinuxUtils.GetSudoPorocess("userdel", ShellQuote(uName));
                    return string.IsNullOrEmpty(removedError) || removedError == Environment.NewLine || string.IsNullOrWhiteSpace(removedError);
                }
                else
                {
                    //you can not remove currently logged user
                    return false;
                }
            }
            //no user removed
            return true;

        }

        public static bool CreateUser(string uName, string pwd, bool isSudo)
        {
            // The password is hashed by openssl passwd -6 inside a $(...) substitution, which only
            // expands if a shell interprets the command line. The sudo group is added only after a
            // successful useradd.
            var createUser = LinuxUtils.GetSudoPorocess("useradd -m -p", "$(openssl passwd -6 " + ShellQuote(pwd) + ") " + ShellQuote(uName));
            var res = string.IsNullOrEmpty(createUser) || createUser == Environment.NewLine || string.IsNullOrWhiteSpace(createUser);
            if (res && isSudo)
            {
                return SetSudoUsers(uName);
            }
            else
            {
                return res;
            }

        }

        public static bool SetSudoUsers(string uName)
        {
            // False covers a failed groups lookup, a user already in sudo and a usermod failure
            // alike, so callers cannot tell them apart.
            var sudo = CheckSudo(uName);
            if (sudo.HasValue)
            {
                if (!sudo.Value)
                {
                    var sudoError = LinuxUtils.GetSudoPorocess("usermod -aG sudo", ShellQuote(uName));
                    return string.IsNullOrEmpty(sudoError) || sudoError == Environment.NewLine || string.IsNullOrWhiteSpace(sudoError);
                }
                else
                {
                    //user already is sudo one
                    return false;
                }

            }
            return false;
        }

        private static bool? CheckSudo(string uName)
        {
            var outp = LinuxUtils.GetProcessOutput("groups", uName);
            if (!string.IsNullOrEmpty(outp))
            {
                // A substring match, so any group name containing "sudo" counts.
                return outp.Contains("sudo");
            }
            return null;
        }

        /// <summary>
        /// Null when no directory under /home has the name, false when the user is logged in,
        /// otherwise the result of setting the new hashed password.
        /// </summary>
        public static bool? UpdateUser(string uName, string pwd)
        {
            if (GetUsers().Contains(uName))
            {
                if (!FindLoggedUsersStates(uName))
                {
                    var changedError = LinuxUtils.GetSudoPorocess("usermod --password", "$(openssl passwd -6 " + ShellQuote(pwd) + ") " + ShellQuote(uName));
                    return string.IsNullOrEmpty(changedError) || changedError == Environment.NewLine || string.IsNullOrWhiteSpace(changedError);
                }
                else
                {
                    //logged user can't changed
                    return false;
                }

            }
            //no such user
            return null;
        }

        /// <summary>
        /// Returns a whole line of last -w output, not just a name. It is the first session still
        /// logged in, or else the first non-reboot line with a duration in parentheses, and null
        /// when none matches.
        /// </summary>
        public static string GetLastLoggedUser()
        {
            var sessions = LinuxUtils.GetProcessOutput("last", "-w").Split(Environment.NewLine);
            var logged = sessions.FirstOrDefault(y => y.Contains("still logged in"));
            if (logged != null)
            {
                return logged;
            }

            return sessions.FirstOrDefault(y => !y.Contains("reboot") && y.Contains("(") && y.Contains(")"));
        }

        public static List<string> GetLocalUser()
        {
            var users = new List<string>();
            var sessions = ForeGroundSession.GetSessions();
            foreach (var session in sessions)
            {
                users.Add(GetAdminRights(session.Name));
            }
            return users;
        }

        /// <summary>
        /// Tags the name by substrings of its groups output: " | DA" when both "domain" and "admin"
        /// appear, otherwise " | LA" for "localadmin" or "root", otherwise " | ". For output "u1 :
        /// u1 sudo" the result is "u1 | ".
        /// </summary>
        internal static string GetAdminRights(string name)
        {
            var groups = LinuxUtils.GetProcessOutput("groups", name);
            if (!string.IsNullOrEmpty(groups))
            {
                if (groups.Contains("domain") && groups.Contains("admin"))
                {
                    return name + " | DA";
                }
            }
            if (!string.IsNullOrEmpty(groups))
            {
                if (groups.Contains("localadmin") || groups.Contains("root"))
                {
                    return name + " | LA";
                }
            }
            return name + " | ";
        }




        private static bool FindLoggedUsersStates(string users)
        {
            // The name is matched as a substring anywhere in a line, so a session line of another
            // account that contains it also counts.
            var sessions = LinuxUtils.GetProcessOutput("last", "-w").Split(Environment.NewLine);
            var user = from session in sessions
                       where session.Contains(users)
                       select session;
            foreach (var item in user)
            {
                if (item.Contains("still logged in"))
                {
                    return true;
                }
            }

            return false;
        }

        private static List<string> GetUsers()
        {
            var userArr = new List<string>();
            // Only directory names are used, so an account without a home under /home is not seen.
            var dirs = Directory.EnumerateDirectories("/home");
            foreach(var dir in dirs)
            {
                if(dir!=null && !string.IsNullOrEmpty(dir))
                {
                    try
                    {
                        userArr.Add(Path.GetFileName(dir));
                    }
                    catch { }
                }
            }
            return userArr;
        }

        internal static string GetCurrentUser()
        {
            return LinuxUtils.GetProcessOutput("whoami", null);
        }

        private static string ShellQuote(string value)
        {
            // Wraps the value in single quotes and turns each inner quote into '\'' so the shell
            // reads it literally. "it's" becomes 'it'\''s', and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
