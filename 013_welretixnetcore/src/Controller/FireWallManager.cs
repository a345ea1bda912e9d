/*
 * Manages local Windows accounts and firewall rules through static helpers that report failure as
 * a return value instead of throwing. AddUser creates a local account with
 * System.DirectoryServices.AccountManagement and logs each failure. The rule methods all use the
 * shared FirewallManagerWindows.Instance and first require it to be non-null with writable Rules.
 * AddRulePort and RemoveRuleAndPort build the same rule name, so a removal finds what an add
 * created, while AddAppRule and RemoveAppRule match rules by full application path.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.FireWall.Objects;
using Microsoft.Extensions.Logging;
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace welreTix.netcore.Controller
{
    public static class FireWallManager
    {
        /// <summary>
        /// Returns true only once the account is saved; opening the machine context, setting the
        /// password and saving each return false on an exception and log its message, so nothing is
        /// rethrown.
        /// </summary>
        public static bool AddUser(string userId, string password)
        {



            PrincipalContext Con;
            try
            {

                Con = new PrincipalContext(ContextType.Machine);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("Firewall manager get principal ex:" + ex.Message);
                return false;
            }
            if (Con != null)
            {
                UserPrincipal UserPrin = new UserPrincipal(Con);
                UserPrin.Name = userId;

                try
                {
                    UserPrin.SetPassword(password);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Firewall manager set password ex:" + ex.Message);
                    return false;
                }
               
                try
                {
                    UserPrin.Save();
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Firewall manager set password ex:" + ex.Message);
                    return false;
                }
                


            }
            else { return false; }


        }

        /// <summary>
        /// Returns true when a matching enabled rule already exists or a new one is created, and
        /// false when the firewall is missing or read-only, a Public profile is active, or anything
        /// throws.
        /// </summary>
        public static bool AddRulePort(int port, bool isUdp, bool isAllow = true)
        {
            
            IFirewall fw = FirewallManagerWindows.Instance;
            if (fw != null && !fw.Rules.IsReadOnly)
            {

                // The rule is created only when no active profile has type Public; otherwise the
                // call falls through to false.
                if (!fw.Profiles.Any(x => x.IsActive && x.Type == FirewallProfiles.Public))
                {
                    IFirewallRule portRule = null;
                    try
                    {
                        // An existing enabled rule for the same port, protocol and action counts as
                        // success, so repeated calls do not add duplicates.
                        if (fw.Rules.Any(x => x.RemotePorts.Contains((ushort)port) && x.Protocol == (isUdp ? FirewallProtocol.UDP : FirewallProtocol.TCP) && x.IsEnable && x.Action == (isAllow ? FirewallAction.Allow : FirewallAction.Block)))
                        {
                            return true;
                        }
                        // For port 8080 with isUdp false and isAllow true this gives "Allow tcp
                        // 8080", the same name RemoveRuleAndPort builds.
                        string ruleName = (isAllow ? "Allow" : "Deny") + (isUdp ? " udp " : " tcp ") + port.ToString();

                        try
                        {
                            portRule = fw.CreatePortRule(FirewallProfiles.Public, ruleName, isAllow ? FirewallAction.Allow : FirewallAction.Block, (ushort)port, isUdp ? FirewallProtocol.UDP : FirewallProtocol.TCP);
                        }
                        catch { return false; }

                        return portRule != null;
                    }

                    catch
                    {

                        return false;
                    }

                }
                return false;
            }
            return false;

        }
        /// <summary>
        /// Returns true only when a matching rule is found and Rules.Remove reports success; unlike
        /// AddRulePort, it checks neither IsEnable nor the active profiles.
        /// </summary>
        public static bool RemoveRuleAndPort(int port, bool isUdp, bool isAllow = true)
        {
            IFirewall fw = FirewallManagerWindows.Instance;
            if (fw != null && !fw.Rules.IsReadOnly)
            {
                IFirewallRule portRule = null;
                string ruleName = (isAllow ? "Allow" : "Deny") + (isUdp ? " udp " : " tcp ") + port.ToString();

                try
                {
                    // Removal needs the exact generated name as well as port, protocol and action,
                    // so rules created under another name are left alone.
                    portRule = fw.Rules.FirstOrDefault(x => x.Name == ruleName && x.RemotePorts.Contains((ushort)port) && x.Protocol == (isUdp ? FirewallProtocol.UDP : FirewallProtocol.TCP) && x.Action == (isAllow ? FirewallAction.Allow : FirewallAction.Block));
                }
                catch { return false; }
                if (portRule != null)
                {
                    if (!fw.Rules.Remove(portRule))
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when a rule is created and null when an enabled rule for the same path
        /// already exists, whatever its action. It returns false when the firewall is missing or
        /// read-only, no profile is active, or creation fails.
        /// </summary>
        public static bool? AddAppRule(string appRule, bool isAllow = true)
        {
            IFirewall fw = FirewallManagerWindows.Instance;
            if (fw != null && !fw.Rules.IsReadOnly)
            {
                if (fw.Profiles.Any(x => x.IsActive))
                {
                    if (!fw.Rules.Any(x => x.IsEnable && x.ApplicationName == appRule))
                    {
                        IFirewallRule programRule = null;
                        try
                        {
                            // The rule takes its name from the last backslash segment of the path,
                            // so "C:\Tools\app.exe" gives "app.exe", and the full path is passed
                            // as the application.
                            programRule = fw.CreateApplicationRule(FirewallProfiles.Public, appRule.Split('\\').LastOrDefault(), isAllow ? FirewallAction.Allow : FirewallAction.Block, appRule);
                        }
                        catch { return false; }

                        return programRule != null;
                    }
                    return null;

                }
            }
            return false;
        }
        /// <summary>
        /// Here null means the firewall is missing, read-only or has no active profile. True means
        /// every enabled rule for the path was removed, including when none matched, and false
        /// means a Remove failed or threw.
        /// </summary>
        public static bool? RemoveAppRule(string appRule)
        {
            IFirewall fw = FirewallManagerWindows.Instance;
            if (fw != null && !fw.Rules.IsReadOnly)
            {
                if (fw.Profiles.Any(x => x.IsActive))
                {
                    // ToList copies the matches first, so removing from fw.Rules does not alter
                    // the sequence being looped over.
                    var rules = fw.Rules.Where(x => x.ApplicationName == appRule && x.IsEnable)?.ToList();
                    if (rules != null)
                    {
                        try
                        {
                            foreach (var rule in rules)
                            {
                                // The loop stops at the first failed removal, and rules removed
                                // before it stay removed.
                                if (!fw.Rules.Remove(rule))
                                {
                                    return false;
                                }
                            }
                            return true;

                        }

                        catch { return false; }


                    }
                    else { return true; }
                }
            }
            return null;
        }
        /// <summary>
        /// ToList builds a new list at call time, so later rule changes do not appear in it;
        /// GetProfiles works the same way.
        /// </summary>
        public static System.Collections.Generic.List<IFirewallRule> GetRules()
        {
            return FirewallManagerWindows.Instance.Rules.ToList();
        }
        public static System.Collections.Generic.List<IFirewallProfile> GetProfiles()
        {
            return FirewallManagerWindows.Instance.Profiles.ToList();
        }
        public static IFirewall GetRulesAndProfiles()
        {
            return FirewallManagerWindows.Instance;
        }

        /// <summary>
        /// Compares names case-insensitively by lowering both sides and returns the first match, or
        /// null.
        /// </summary>
        private static IFirewallRule GetFirewallRule(string name) => FirewallManagerWindows.Instance.Rules.FirstOrDefault(x => x.Name.ToLower() == name.ToLower());

    }
}
