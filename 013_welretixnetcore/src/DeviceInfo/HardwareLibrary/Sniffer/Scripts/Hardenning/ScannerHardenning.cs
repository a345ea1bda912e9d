/*
 * Collects Windows security settings once and checks a list of rule definitions against them,
 * producing findings grouped by category. Init runs secedit, auditpol, net accounts and PowerShell
 * one after another and caches their output in instance fields. Each stage runs only if the one
 * before it produced data, and Init returns true only when the whole chain completes. Run must
 * follow a successful Init. It groups CheckHeader entries by FileName and dispatches each on its
 * Method string to a helper that reads either the cached output or a live source such as the
 * registry, WMI, services or a fresh PowerShell call. Most helpers hand the comparison to
 * Switchop, which returns null when the actual value satisfies the recommended value under the
 * operator, and otherwise a short explanation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using welreTix.netcore.Controller.VulnerabilityCheckSOLLALOR.Utilities;
using System.Management;
using System.Linq;

using System.Security.Principal;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{

    /// <summary>
    /// Keeps the tool outputs as mutable instance state, so one instance covers one Init/Run
    /// sequence; calling Init again overwrites only the fields that the stages it reaches assign.
    /// </summary>
    public class ScannerHardenning
    {

        /// <summary>
        /// Only Stop touches this source, and its token is not passed to any operation in this
        /// class.
        /// </summary>
        CancellationTokenSource _source = new CancellationTokenSource();
        /// <summary>
        /// Lines of the auditpol backup CSV without its header row. GetAuditPol reads the seventh
        /// comma-separated column of a matching line.
        /// </summary>
        private string[] _audit;
        /// <summary>
        /// Output lines of "net accounts", kept in their original order because GetAccountPolicy
        /// picks a line by a fixed index.
        /// </summary>
        private string[] _acc;
        /// <summary>
        /// Lines of the secedit USER_RIGHTS export. GetAccessChk reads the text after '=' on
        /// matching lines.
        /// </summary>
        private string[] _acceFiles;
        /// <summary>
        /// Sections parsed from the SECURITYPOLICY export by GetINIContent, searched by GetSecEdit.
        /// </summary>
        private List<IniFile> _SecEdit;
        /// <summary>
        /// Output lines of Get-WindowsOptionalFeature. This stays unassigned when that command
        /// returns nothing, and GetFeature then reports every feature as missing.
        /// </summary>
        private string[] _wFeatures;
        /// <summary>
        /// Output lines of Get-MpPreference, read by the MpPreference, MpPreferenceAsr and
        /// MpPreferenceExclusion checks.
        /// </summary>
        private string[] _mpData;

        /// <summary>
        /// Runs the collection chain. Any process that fails to start, or any required output that
        /// is missing, makes the method return false. The same temp file name is reused for all
        /// three exports, and each file is deleted after it is read so that the next tool writes
        /// into a fresh file.
        /// </summary>
        public bool Init()
        {
            var secEditName = Environment.SystemDirectory + "\\secedit.exe";
            var arg = "SECURITYPOLICY";
            var path = System.IO.Path.GetTempPath() + "txt.ini";
            // ProcStart reports only that the process started and its stdout ended; it does not
            // look at the exit code, so the file's existence is checked separately later.
            if (ProcStart("/export /cfg " + path + " /areas " + arg, secEditName))
            {

                var content = String.Empty;
                try
                {
                    // If the read fails, content stays empty and GetINIContent returns an empty,
                    // non-null list, so the chain still continues to auditpol.
                    content = System.IO.File.ReadAllText(path);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // Cleared before auditpol writes its backup to the same path.
                    System.IO.File.Delete(path);
                }
                catch
                {

                }
                _SecEdit = GetINIContent(content);
                // auditpol /backup writes its settings to the path as CSV with a header line.
                if (_SecEdit != null && ProcStart("/backup /file:" + path, System.Environment.SystemDirectory + "\\auditpol.exe"))
                {
                    if (System.IO.File.Exists(path))
                    {
                        try
                        {
                            // Skip(1) drops the CSV header row. If the read throws, _audit is left
                            // as it was and the length check below decides whether to go on.
                            _audit = File.ReadAllLines(path).Skip(1).ToArray();
                        }
                        catch
                        {

                        }
                        if (_audit != null && _audit.Length > 0)
                        {
                            try
                            {
                                File.Delete(path);
                            }
                            catch
                            {

                            }
                            // "net accounts" prints its policy lines to stdout, so the output is
                            // captured through a pipe rather than through a file.
                            var pr = new Process();
                            pr.StartInfo = new ProcessStartInfo()
                            {
                                FileName = System.Environment.SystemDirectory + "\\net.exe",
                                Arguments = "accounts",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            };
                            using (var proc = pr)
                            {
                                try
                                {
                                    proc.Start();
                                }
                                catch (Exception ex)
                                {
                                    return false;
                                }
                                StringBuilder stringBuilder = new StringBuilder();
                                // Lines are rejoined with Environment.NewLine so that the split
                                // below restores them at the same indexes GetAccountPolicy
                                // expects.
                                while (!proc.StandardOutput.EndOfStream)
                                {
                                    try
                                    {
                                        stringBuilder.Append(proc.StandardOutput.ReadLine());
                                        stringBuilder.Append(Environment.NewLine);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                                var content1 = stringBuilder.ToString();
                                if (!String.IsNullOrEmpty(content1))
                                {
                                    // Uses the string overload of Split, so a CRLF pair separates
                                    // lines and a trailing newline adds one empty final element.
                                    _acc = content1.Split(Environment.NewLine);
                                    secEditName = Environment.SystemDirectory + "\\secedit.exe";
                                    path = System.IO.Path.GetTempPath() + "txt.ini";
                                    // Second secedit export, restricted to user rights, into the
                                    // same temp path that was deleted earlier.
                                    if (ProcStart("/export /cfg " + path + "  /areas USER_RIGHTS", secEditName))
                                    {
                                        if (System.IO.File.Exists(path))
                                        {
                                            try
                                            {
                                                _acceFiles = System.IO.File.ReadAllLines(path).ToArray();
                                            }
                                            catch
                                            {

                                            }
                                            // Feature and Defender data are gathered only when the
                                            // user-rights export produced at least one line.
                                            if (_acceFiles.Length > 0)
                                            {
                                                try
                                                {
                                                    System.IO.File.Delete(path);
                                                }
                                                catch
                                                {

                                                }

                                                // An empty feature listing is tolerated: _wFeatures
                                                // is simply not replaced.
                                                var featureData = GetAnswerPWS("Get-WindowsOptionalFeature -Online");
                                                if (!String.IsNullOrEmpty(featureData))
                                                {
                                                    _wFeatures = featureData.Split(Environment.NewLine);
                                                }
                                                // Not checked for emptiness. If PowerShell fails to
                                                // start, GetAnswerPWS returns an empty string and
                                                // the split yields one empty element, so later
                                                // lookups find nothing rather than throwing.
                                                _mpData = GetAnswerPWS("Get-MpPreference").Split(Environment.NewLine);
                                                // This is the only success exit; every other path
                                                // reaches a false return.
                                                return true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the SECURITYPOLICY export or the auditpol backup fails, when its file
            // or lines are missing, or when the USER_RIGHTS file is absent or empty.
            return false;
        }

        /// <summary>
        /// Marked async but contains no await, so the scan runs synchronously on the caller's
        /// thread and the returned task is already complete.
        /// </summary>
        public async Task<List<CheckReport>> Run(List<CheckHeader> infos)
        {

            List<CheckReport> reportInfo = new List<CheckReport>();

            // Each distinct FileName becomes one CheckReport.
            var categories = infos.Select(y => y.FileName).Distinct();

            foreach (var name in categories.Distinct())
            {

                CheckReport report = new CheckReport();
                report.Category = name;

                // The inner filter scans the whole input once per category.
                foreach (var fileInfo in infos.Where(y => y.FileName == name).ToList())
                {
                    string message = null;
                    // A Method value that matches no case leaves message null, so that check
                    // contributes nothing.
                    switch (fileInfo.Method)
                    {
                        case "Registry":
                            message = GetRegistry(fileInfo);
                            break;
                        case "secedit":
                            message = GetSecEdit(fileInfo);
                            break;
                        case "RegistryList":
                            message = GetRegistryList(fileInfo);
                            break;
                        case "auditpol":
                            message = GetAuditPol(fileInfo);
                            break;
                        case "accountpolicy":
                            message = GetAccountPolicy(fileInfo);
                            break;
                        case "localaccount":
                            message = GetLocalAccount(fileInfo);
                            break;
                        case "accesschk":
                            message = GetAccessChk(fileInfo);
                            break;
                        case "WindowsOptionalFeature":
                            message = GetFeature(fileInfo);
                            break;
                        case "CimInstance":
                            message = GetCimInstaner(fileInfo);
                            break;
                        case "BitLockerVolume":
                            message = BitLockerVolume(fileInfo);
                            break;
                        case "LanguageMode":
                            message = GetLAngMode(fileInfo);
                            break;
                        case "MpPreference":
                            message = GetMpPreference(fileInfo);
                            break;
                        case "MpPreferenceAsr":
                            message = GetMpAsr(fileInfo);
                            break;
                        case "MpPreferenceExclusion":

                            // The line is located by the method argument. Whatever follows the
                            // colon becomes the message, so any line that is found yields a report
                            // entry.
                            var dataEx = _mpData.FirstOrDefault(y => y.Contains(fileInfo.MethodArgument));
                            if (dataEx != null)
                            {
                                message = dataEx.Split(":")[1];
                            }
                            break;
                        case "Processmitigation":
                            message = GetProcessMigration(fileInfo);
                            break;
                        case "ProcessmitigationApplication":
                            message = GetProcessmitigationApplication(fileInfo);
                            break;
                        case "service":
                            message = GetService(fileInfo);
                            break;
                    }

                    // Helpers return null when a check passes or cannot apply; only non-null
                    // messages become report entries.
                    if (message != null)
                    {
                        // The marker strings "0" and "Manual check required" are logged with High
                        // severity instead of the check's own severity, and the manual marker is
                        // renamed "Error". Other text, including an "Error" string returned by
                        // GetService, takes the first branch.
                        if (message != "0" && message != "Manual check required")
                        {
                            // Enum.Parse throws when Severity is not the name of a ValnEnum
                            // member, which ends the whole Run.
                            report.Data.Add(new ReportData() { Category = fileInfo.Category, Description = message, Name = fileInfo.Name, Method = fileInfo.Method, Severity = (ValnEnum)System.Enum.Parse(typeof(ValnEnum), fileInfo.Severity) });
                        }
                        else
                        {
                            report.Data.Add(new ReportData() { Category = fileInfo.Category, Description = message != "Manual check required" ? message : "Error", Name = fileInfo.Name, Method = fileInfo.Method, Severity = ValnEnum.High });
                        }
                    }
                }
                // Categories with no findings are left out of the result.
                if (report.Data.Count > 0)
                {
                    reportInfo.Add(report);
                }
            }


            return reportInfo;
        }

        /// <summary>
        /// Looks up a service by exact ServiceName and compares the name of its start-type enum
        /// value, such as "Disabled", with RecommendedValue. A missing service yields "Error".
        /// </summary>
        private string GetService(CheckHeader fileInfo)
        {
            // The cast to a nullable type lets FirstOrDefault return null when nothing matches,
            // instead of the enum's zero value, which would look like a real start type.
            var serv = ServiceController.GetServices().Where(y => y.ServiceName == fileInfo.MethodArgument).Select(y => (ServiceStartMode?)y.StartType).FirstOrDefault();
            if (serv != null)
            {
                // For a non-numeric RecommendedValue, Switchop compares strings case-sensitively,
                // so the recommended text must match the enum member name exactly.
                if (Switchop(serv.ToString(), fileInfo.RecommendedValue, fileInfo.Operator) != null)
                {
                    return "For " + fileInfo.MethodArgument + " starting type must be " + fileInfo.RecommendedValue;
                }
            }
            else
            {
                return "Error";
            }
            return null;
        }

        /// <summary>
        /// MethodArgument is split on '/' into an application name, a section line and a property
        /// line of the Get-ProcessMitigation output.
        /// </summary>
        private string GetProcessmitigationApplication(CheckHeader fileInfo)
        {
            var dta = fileInfo.MethodArgument.Split('/');
            // Single quotes are doubled so the name stays inside one PowerShell single-quoted
            // string literal.
            var args = "Get-Processmitigation -Name '" + dta[0].Replace("'", "''") + "'";
            var data = GetAnswerPWS(args);
            if (!String.IsNullOrEmpty(data))
            {

                var mData = data.Split(Environment.NewLine);
                for (int i = 0; i < mData.Length; i++)
                {
                    // The section header must equal the second segment exactly.
                    if (mData[i] == dta[1])
                    {
                        // The inner loop advances the same index as the outer one. After the first
                        // header match, the search runs to the end of the output, and if it fails
                        // the outer loop does not resume.
                        for (i = i + 1; i < mData.Length; i++)
                        {
                            // An exact match against the third segment is required, so that
                            // segment has to hold the whole output line, including its colon and
                            // value.
                            if (mData[i] == dta[2])
                            {
                                var val = mData[i].Split(":")[1].Trim();
                                if (!String.IsNullOrEmpty(val))
                                {
                                    // RecommendedValue "on" is compared as "enabled" and anything
                                    // else as "disabled", against the lowercased value after the
                                    // colon.
                                    var res = Switchop(val.ToLower(), fileInfo.RecommendedValue.ToLower() == "on" ? "enabled" : "disabled", fileInfo.Operator);
                                    if (res != null)
                                    {
                                        return "For Class " + fileInfo.MethodArgument.Split(".")[0] + " exist no property " + fileInfo.MethodArgument.Split(".")[1] + res;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An application, section or property that is not found produces no finding.
            return null;

        }

        /// <summary>
        /// Checks system-wide mitigations. MethodArgument has the form "Section.Property", and both
        /// parts are matched as case-insensitive substrings.
        /// </summary>
        private string GetProcessMigration(CheckHeader fileInfo)
        {
            var args = "Get-Processmitigation -System";
            var data = GetAnswerPWS(args);
            if (!String.IsNullOrEmpty(data))
            {

                var mData = data.Split(Environment.NewLine);
                var head = fileInfo.MethodArgument.Split(".");
                for (int i = 0; i < mData.Length; i++)
                {
                    if (mData[i].ToLower().Contains(head[0].ToLower()))
                    {
                        // The first later line containing the property name wins, even if it lies
                        // past the section that matched.
                        for (int j = i + 1; j < mData.Length; j++)
                        {
                            if (mData[j].ToLower().Contains(head[1].ToLower()))
                            {
                                var val = mData[j].Split(":")[1].Trim();
                                // A line with an empty value does not end the search; later
                                // matching lines are still tried.
                                if (!String.IsNullOrEmpty(val))
                                {
                                    var res = Switchop(val.ToLower(), fileInfo.RecommendedValue.ToLower() == "on" ? "enabled" : "disabled", fileInfo.Operator);
                                    if (res != null)
                                    {
                                        return "For Class " + fileInfo.MethodArgument.Split(".")[0] + " exist no property value " + fileInfo.MethodArgument.Split(".")[1] + res;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // Unlike the per-application check, a section or property that is not found is
            // reported as a finding.
            return "For Class " + fileInfo.MethodArgument.Split(".")[0] + " exist no property " + fileInfo.MethodArgument.Split(".")[1];
        }

        /// <summary>
        /// Pairs the attack surface reduction rule IDs with their actions by position: the i-th ID
        /// takes the i-th action.
        /// </summary>
        private string GetMpAsr(CheckHeader fileInfo)
        {
            var IDs = _mpData.FirstOrDefault(y => y.Contains("AttackSurfaceReductionRules_Ids"));
            var actions = _mpData.FirstOrDefault(y => y.Contains("AttackSurfaceReductionRules_Actions"));
            if (actions != null && IDs != null)
            {
                // For the lines "Ids : {A, B}" and "Actions : {1, 2}", the ID parts are "{A" and "
                // B}" and the action parts are "{1" and " 2}". Checking B gives " 2}", which
                // becomes " 2" once the brace is removed.
                var ids = IDs.Split(":")[1].Trim().Split(',');
                var actionsV = actions.Split(":")[1].Trim().Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    // Contains tolerates the braces and spaces left on each ID.
                    if (ids[i].Contains(fileInfo.MethodArgument))
                    {
                        var value = actionsV[i];
                        if (value.Contains('{'))
                        {
                            value = value.Replace("{", "");
                        }
                        if (value.Contains('}'))
                        {
                            value = value.Replace("}", "");
                        }
                        // The leading space in a value such as " 2" does not prevent numeric
                        // parsing, so it compares as 2.
                        if (!String.IsNullOrEmpty(Switchop(value, fileInfo.RecommendedValue, fileInfo.Operator)))
                        {
                            return "For " + fileInfo.MethodArgument + " data must be." + fileInfo.RecommendedValue;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            // No rule line, or no matching ID, produces no finding.
            return null;
        }

        /// <summary>
        /// The first Defender line whose text contains the argument wins, so an argument that is
        /// part of a longer property name can match that property if it comes first.
        /// </summary>
        private string GetMpPreference(CheckHeader fileInfo)
        {
            var data = _mpData.FirstOrDefault(y => y.Contains(fileInfo.MethodArgument));
            if (data != null)
            {
                // Only the text between the first and second colon is kept, lowercased;
                // RecommendedValue is not lowercased here.
                var m = data.Split(":")[1].Trim().ToLower();
                if (!String.IsNullOrEmpty(m))
                {
                    if (!String.IsNullOrEmpty(Switchop(m, fileInfo.RecommendedValue, fileInfo.Operator)))
                    {
                        return "For " + fileInfo.MethodArgument + " data must be." + fileInfo.RecommendedValue;
                    }
                }
                else
                {
                    // A property that is present but has no value is reported, while an absent
                    // property produces nothing.
                    return "For " + fileInfo.MethodArgument + " data not exist.";
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a separate PowerShell process to read its language mode. Either RecommendedValue
        /// or DefaultValue is accepted, compared without regard to case.
        /// </summary>
        private string GetLAngMode(CheckHeader fileInfo)
        {
            var data = GetAnswerPWS("$ExecutionContext.SessionState.LanguageMode");
            if (!String.IsNullOrEmpty(data))
            {
                if (data.Trim().ToLower() == fileInfo.RecommendedValue.ToLower() || data.Trim().ToLower() == fileInfo.DefaultValue.ToLower())
                {
                    return null;
                }
                else
                {
                    return "For " + fileInfo.MethodArgument + " value must be " + fileInfo.RecommendedValue + " or " + fileInfo.DefaultValue;
                }
            }
            else
            {
                // Empty output, including a PowerShell start failure, becomes the marker that Run
                // records as a High "Error".
                return "Manual check required";
            }
        }

        /// <summary>
        /// Reads the BitLocker properties of drive C as "Name : Value" lines.
        /// </summary>
        private string BitLockerVolume(CheckHeader fileInfo)
        {

            var values = GetAnswerPWS("Get-BitLockerVolume -MountPoint C | Format-List");
            if (values != null)
            {
                // Output without the text "OperatingSystem" is treated as unusable and sent to
                // manual review.
                if (values.Contains("OperatingSystem"))
                {
                    // The first line containing the property name is used, compared
                    // case-insensitively with RecommendedValue.
                    var val = values.Split(Environment.NewLine).FirstOrDefault(y => y.Contains(fileInfo.MethodArgument));
                    if (val != null && val.Contains(":"))
                    {
                        var dt = val.Split(":")[1].Trim();
                        if (dt.ToLower() != fileInfo.RecommendedValue.ToLower())
                        {
                            return "For Property " + fileInfo.MethodArgument + " value must be " + fileInfo.RecommendedValue + ",but current value is " + dt.ToLower();
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return "For " + fileInfo.MethodArgument + " value not exist";
                    }
                }
                else
                {
                    return "Manual check required";
                }
            }
            else
            {
                return "Manual check required";
            }
        }

        /// <summary>
        /// Queries every instance of ClassName in Namespace through WMI. The first instance that
        /// carries the property decides the result.
        /// </summary>
        private string GetCimInstaner(CheckHeader fileInfo)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(fileInfo.Namespace, "Select * FROM " + fileInfo.ClassName))
                {
                    using (ManagementObjectCollection objs = searcher.Get())
                    {

                        foreach (var ob in objs)
                        {

                            foreach (var q in ob.Properties)
                            {
                                if (q.Name == fileInfo.Property)
                                {
                                    string dt = Convert.ToString(ob.Properties[fileInfo.Property].Value);
                                    // Convert.ToString on a UInt32[] gives its type name, which
                                    // contains "Int32[]". The array is then joined instead, so {1,
                                    // 2} becomes "1,2".
                                    if (dt.Contains("Int32[]"))
                                    {
                                        dt = string.Join(",", (ob.Properties[fileInfo.Property].Value as UInt32[]));
                                    }
                                    // A substring test, not equality. A recommended "2" passes for
                                    // "1,2" and also for "12".
                                    if (dt != null && dt.Contains(fileInfo.RecommendedValue))
                                    {
                                        return null;
                                    }
                                    else
                                    {
                                        return "For Namespace " + fileInfo.Namespace + " Class " + fileInfo.ClassName + " property " + fileInfo.Property + "- value must be like" + fileInfo.RecommendedValue + " not current: " + dt;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when the query returns no instances or none of them has the property.
                return "For Namespace " + fileInfo.Namespace + " Class " + fileInfo.ClassName + "has't property " + fileInfo.Property;
            }
            catch
            {
                // Any WMI failure, such as an unknown namespace or class, is reported as the
                // namespace or class not existing.
                return "Namespace " + fileInfo.Namespace + " Class " + fileInfo.ClassName + " not exist.";
            }
        }

        /// <summary>
        /// Walks the feature listing for a line whose lowercased text after the colon equals
        /// MethodArgument, so the argument has to be given in lower case.
        /// </summary>
        private string GetFeature(CheckHeader fileInfo)
        {
            for (int i = 0; _wFeatures != null && i < _wFeatures.Length; i++)
            {
                if (_wFeatures[i].ToLower().Contains(fileInfo.MethodArgument) && _wFeatures[i].ToLower().Split(":")[1].Trim() == fileInfo.MethodArgument)
                {
                    // The line right after the match is taken as the state and compared with "="
                    // regardless of Operator. It is not lowercased, so the comparison is
                    // case-sensitive.
                    if (!String.IsNullOrEmpty(Switchop(_wFeatures[++i].Split(":")[1].Trim(), fileInfo.RecommendedValue, "=")))
                    {
                        return "Feature " + fileInfo.MethodArgument + " must be " + fileInfo.RecommendedValue;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // Also returned when _wFeatures was never filled.
            return "Feature " + fileInfo.MethodArgument + " not exist";
        }

        /// <summary>
        /// Checks which accounts hold a user right: every export line that mentions MethodArgument
        /// and has an '=' contributes its right-hand side.
        /// </summary>
        private string GetAccessChk(CheckHeader fileInfo)
        {
            var data = _acceFiles.Where(y => y.Contains(fileInfo.MethodArgument)).ToArray();
            if (data != null)
            {
                if (data.Any(y => y.Contains("=")))
                {
                    var p = new List<string>();
                    foreach (var s in data.Where(y => y.Contains("=")))
                    {
                        p.Add(s.Split('=')[1].Trim());
                    }
                    // A null RecommendedValue means nothing is required, so a right that is
                    // assigned passes.
                    if (fileInfo.RecommendedValue == null)
                    {
                        return null;
                    }
                    // TransformCheck returns the names of required accounts that appear in none of
                    // the values.
                    var result = TransformCheck(fileInfo.RecommendedValue, p);
                    if (!String.IsNullOrEmpty(result))
                    {
                        return "For " + fileInfo.MethodArgument + " must exist " + result;
                    }
                    else return null;
                }
            }
            // A right absent from the export passes only when nothing is recommended; otherwise
            // the message below lists the recommended text with '=' turned into spaces.
            if (data == null || data.Length == 0)
            {
                if (fileInfo.RecommendedValue == null)
                {
                    return null;
                }
            }
            return "For " + fileInfo.MethodArgument + " must exist " + fileInfo.RecommendedValue.Replace("=", " ");
        }

        /// <summary>
        /// recommendedValue is a ';'-separated list of account names, which are mapped to SIDs;
        /// names missing from GetAccName are dropped.
        /// </summary>
        private string TransformCheck(string recommendedValue, IEnumerable<string> enumerable)
        {
            var p = recommendedValue.Split(";").Select(x => GetAccName(x)).Where(x => x != null).ToList();
            foreach (var value in enumerable)
            {
                // A single value holding every SID still outstanding ends the check as passed.
                if (p.All(y => value.Contains(y)))
                {
                    return null;
                }
                else
                {
                    // Otherwise the SIDs it does hold are removed. For example,
                    // "BUILTIN\\Administrators;Everyone" against "*S-1-5-32-544,*S-1-5-32-545"
                    // leaves only "S-1-1-0", which is reported as "Everyone".
                    foreach (var remove in p.Where(y => value.Contains(y)).ToList())
                    {
                        p.Remove(remove);
                    }
                }
            }
            // With no known names at all the list is empty, so the first value passes, and with no
            // values the result is null.
            if (p.Count > 0)
            {
                return string.Join(" ", p.Select(x => GetNameFrom(x)).Where(x => x != null));
            }
            return null;
        }

        /// <summary>
        /// Resolves the local "administrator" account to a SID, then looks up in Win32_UserAccount
        /// the account whose SID is that SID followed by "-" and MethodArgument. Any lookup failure
        /// produces no finding.
        /// </summary>
        private string GetLocalAccount(CheckHeader fileInfo)
        {
            NTAccount f = null;
            try
            {
                f = new NTAccount(Environment.MachineName, "administrator");
            }
            catch
            {
                return null;
            }
            if (f == null)
            {
                string dom = null;
                try
                {
                    dom = IPGlobalProperties.GetIPGlobalProperties()?.DomainName;
                }
                catch
                {
                    return null;
                }

                if (dom != null)
                {
                    f = new NTAccount(dom, "administrator");
                }
                if (f == null)
                {
                    return null;
                }
            }

            SecurityIdentifier? securityId = null;
            try
            {
                // Translate throws when the name cannot be mapped; that case ends the check with
                // no finding.
                securityId = (SecurityIdentifier)f.Translate(typeof(SecurityIdentifier));
            }
            catch
            {
                return null;
            }
            var result = (string)null;
            if (securityId != null)
            {
                if (fileInfo.Name.Contains("account status"))
                {
                    // The result means "enabled": "false" when Disabled is true and "true"
                    // otherwise, including when no account matches and GetAccStatus returns null.
                    result = GetAccStatus(securityId?.ToString() + "-" + fileInfo.MethodArgument, "Disabled") == "true" ? "false" : "true";
                }
                else if (fileInfo.Name.Contains("Rename"))
                {
                    // "false" while the account is still named "administrator", and "true" for any
                    // other name or no match.
                    result = GetAccStatus(securityId?.ToString() + "-" + fileInfo.MethodArgument, "Name") == "administrator" ? "false" : "true";
                }
            }

            // A Name that mentions neither status nor renaming leaves the result null and produces
            // no finding.
            if (!String.IsNullOrEmpty(result))
            {
                var res = Switchop(result, fileInfo.RecommendedValue.ToLower(), fileInfo.Operator);
                if (res != null)
                {
                    return "For " + securityId + " - " + fileInfo.MethodArgument + " Property: " + fileInfo.Name + " " + res;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a policy name to a line index in the net accounts output. Names not listed,
        /// including the two force-logoff entries, keep index 0 and read the first line.
        /// </summary>
        private string GetAccountPolicy(CheckHeader fileInfo)
        {
            var pos = 0;
            switch (fileInfo.Name)
            {
                case "Minimum password age":
                    pos = 1;
                    break;
                case "Maximum password age":
                    pos = 2;
                    break;
                case "Minimum password length":
                    pos = 3;
                    break;
                case "Length of password history maintained":
                    pos = 4;
                    break;
                case "Account lockout threshold":
                    pos = 5;
                    break;
                case "Account lockout duration":
                    pos = 6;
                    break;
                case "Reset account lockout counter":
                    pos = 7;
                    break;
                case "Force user logoff how long after time expires":

                    break;
                case "Network security: Force logoff when logon hours expires":

                    break;
            }
            string a = null;
            if (_acc.Length > pos)
            {
                if (_acc[pos].Contains(":"))
                {
                    // Only the text between the first and second colon is compared, trimmed. A
                    // non-numeric text such as "Never" against a numeric RecommendedValue yields a
                    // "value must exist" message.
                    var data = _acc[pos].Split(':');
                    a = Switchop(data[1].Trim(), fileInfo.RecommendedValue, fileInfo.Operator);
                }
                else
                {
                    // A line without a colon, or an index past the end, is compared as an empty
                    // value.
                    a = Switchop(null, fileInfo.RecommendedValue, fileInfo.Operator);
                }
            }
            else
            {
                a = Switchop(null, fileInfo.RecommendedValue, fileInfo.Operator);
            }
            if (!String.IsNullOrEmpty(a))
            {
                return "For " + fileInfo.Name + " " + a;
            }
            return null;
        }

        /// <summary>
        /// Uses the first backup line containing both Name and MethodArgument and reads the code in
        /// column index 6.
        /// </summary>
        private string GetAuditPol(CheckHeader fileInfo)
        {
            var auditValue = (string)null;
            var data = _audit.FirstOrDefault(y => y.Contains(fileInfo.Name) && y.Contains(fileInfo.MethodArgument));

            if (data != null)
            {
                // A plain comma split: a quoted field that contains a comma would shift the
                // column.
                var mData = data.Split(",");
                if (mData.Length > 6)
                {
                    // Codes 0 to 3 become auditpol's wording. Any other code, a short line or a
                    // missing line leaves auditValue null, which Switchop compares as an empty
                    // string.
                    switch (mData[6])
                    {
                        case "0":
                            auditValue = "No Auditing";
                            break;
                        case "1":
                            auditValue = "Success";
                            break;
                        case "2":
                            auditValue = "Failure";
                            break;
                        case "3":
                            auditValue = "Success and Failure";
                            break;
                    }
                }
            }
            var res = Switchop(auditValue, fileInfo.RecommendedValue, fileInfo.Operator);
            if (!String.IsNullOrEmpty(res))
            {
                return "For " + fileInfo.MethodArgument + " " + res;
            }
            return null;
        }

        /// <summary>
        /// RegistryPath has the form "part:part"; RegistryUtils receives the two parts and returns
        /// name/value pairs.
        /// </summary>
        private string GetRegistryList(CheckHeader fileInfo)
        {
            if (fileInfo.RegistryPath != null)
            {
                var dt = fileInfo.RegistryPath.Split(":");

                var vals = RegistryUtils.GetRegValues(dt[0], dt[1]);
                string result = null;
                if (vals != null)
                {
                    // The cast to the nullable type makes a miss come back as null rather than as
                    // a default pair.
                    KeyValuePair<string, object>? ff = vals.Where(y => y.Key == fileInfo.Name).Select(y => (KeyValuePair<string, object>?)y).FirstOrDefault();
                    if (ff.HasValue)
                    {
                        // The value is cast to string, so this path expects string-typed registry
                        // data.
                        result = Switchop(ff.Value.Value == null ? null : (string)ff.Value.Value, fileInfo.RecommendedValue, fileInfo.Operator);
                    }
                    else
                    {
                        // When the full name misses and contains a backslash, only the text after
                        // the first backslash is tried.
                        if (fileInfo.Name.Contains("\\"))
                        {
                            // There is no nullable cast here, so a miss yields a default pair
                            // whose Value is null. HasValue is still true, and the comparison runs
                            // against an empty string, the same as a missing value.
                            ff = vals.FirstOrDefault(y => y.Key == fileInfo.Name.Split("\\")[1]);
                            if (ff.HasValue)
                            {
                                result = Switchop(ff.Value.Value == null ? null : (string)ff.Value.Value, fileInfo.RecommendedValue, fileInfo.Operator);
                            }
                        }
                        else
                        {
                            // A value that is absent is compared as empty, so operators such as
                            // "=|0" or "!=" can still pass.
                            result = Switchop(null, fileInfo.RecommendedValue, fileInfo.Operator);
                        }
                    }
                }
                else
                {
                    result = Switchop(null, fileInfo.RecommendedValue, fileInfo.Operator);
                }
                if (!String.IsNullOrEmpty(result))
                {
                    return "For " + fileInfo.RegistryPath + " Name: " + fileInfo.Name + " " + result;
                }
            }
            return null;
        }

        /// <summary>
        /// MethodArgument has the form "Section\\Property". The section is matched by substring
        /// against Category, which still includes its brackets, so "System Access" finds "[System
        /// Access]".
        /// </summary>
        private string GetSecEdit(CheckHeader fileInfo)
        {
            var pth = fileInfo.MethodArgument.Split("\\");
            var fl = _SecEdit.FirstOrDefault(y => y.Category.Contains(pth[0]));
            if (fl != null)
            {
                // Property names must match exactly. A missing section or property produces no
                // finding, while a present property with a null value is compared as empty.
                var strin = fl.Properties.FirstOrDefault(y => y.Name == pth[1]);
                if (strin != null)
                {
                    var a = Switchop(strin.Value != null ? strin.Value : "", fileInfo.RecommendedValue, fileInfo.Operator);
                    if (!String.IsNullOrEmpty(a))
                    {
                        return "For Cathegory:" + pth[0] + " and Property:" + pth[1] + " " + a;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one value through RegistryUtils, with RegistryPath split on ':' and an empty third
        /// argument, and compares it directly.
        /// </summary>
        private string GetRegistry(CheckHeader fileInfo)
        {
            if (fileInfo.RegistryPath != null)
            {
                var dref = "";
                var data = fileInfo.RegistryPath.Split(":");
                var value = RegistryUtils.GetRegValue(data[0], data[1], dref);
                var result = Switchop(value, fileInfo.RecommendedValue, fileInfo.Operator);
                if (!String.IsNullOrEmpty(result))
                {
                    return "For " + fileInfo.RegistryPath + " " + result;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the INI text into sections, keeping key lines and ';' comment lines under the
        /// section that precedes them, so such lines must come after a section header.
        /// </summary>
        private List<IniFile> GetINIContent(string data)
        {
            var comment = new System.Text.RegularExpressions.Regex(@"^(;.*)$");
            var expList = new System.Text.RegularExpressions.Regex(@"^\[(.+)\]");
            // The pattern needs one whitespace character, then optional spaces, before '=' and
            // exactly one space after it. "MinimumPasswordAge = 1" matches, while "Key=1" does
            // not.
            var variable = new System.Text.RegularExpressions.Regex(@"(.+?)\s *= (.*)");
            var iniFiles = new List<IniFile>();
            IniFile ini = null;
            foreach (var line in data.Split(Environment.NewLine))
            {
                var a = expList.Match(line);
                if (a.Success)
                {
                    if (ini != null)
                    {
                        // A section is added only when the next header appears; the last one is
                        // added after the loop.
                        iniFiles.Add(ini);
                    }
                    ini = new IniFile();
                    // The whole match is stored, brackets included.
                    ini.Category = a.Value;
                }
                else
                {
                    a = variable.Match(line);
                    if (a.Success)
                    {
                        // Splitting on every '=' keeps only the text up to a second '=', so a
                        // value containing '=' is cut short.
                        var dt1 = a.Value.Split("=");
                        ini.Properties.Add(new IniProperty { Name = dt1[0].Trim(), Value = dt1[1].Trim() });
                    }
                    else
                    {
                        a = comment.Match(line);
                        if (a.Success)
                        {
                            ini.Comments.Add(line);
                        }
                    }
                }
            }
            if (ini != null)
            {
                iniFiles.Add(ini);
            }

            return iniFiles;

        }

        /// <summary>
        /// Reverse of GetAccName. TransformCheck uses it to turn outstanding SIDs back into names,
        /// dropping any SID that returns null.
        /// </summary>
        private static string GetNameFrom(string acc)
        {
            switch (acc)
            {
                case "S-1-5-32-548":
                    return "BUILTIN\\Account Operators";
                case "S-1-5-32-544":
                    return "BUILTIN\\Administrators";
                case "S-1-5-32-551":
                    return "BUILTIN\\Backup Operators";
                case "S-1-5-32-546":
                    return "BUILTIN\\Guests";
                case "S-1-5-32-547":
                    return "BUILTIN\\Power Users";
                case "S-1-5-32-550":
                    return "BUILTIN\\Print Operators";
                case "S-1-5-32-555":
                    return "BUILTIN\\Remote Desktop Users";
                case "S-1-5-32-549":
                    return "BUILTIN\\Server Operators";
                case "S-1-5-32-545":
                    return "BUILTIN\\Users";
                case "S-1-1-0":
                    return "Everyone";
                case "S-1-5-7":
                    return "NT AUTHORITY\\ANONYMOUS LOGON";
                case "S-1-5-11":
                    return "NT AUTHORITY\\Authenticated Users";
                case "S-1-5-9":
                    return "NT AUTHORITY\\ENTERPRISE DOMAIN CONTROLLERS";
                case "S-1-5-17":
                    return "NT AUTHORITY\\IUSR";
                case "S-1-5-114":
                    return "NT AUTHORITY\\Local account and member of Administrators group";
                case "S-1-5-113":
                    return "NT AUTHORITY\\Local account";
                case "S-1-5-19":
                    return "NT AUTHORITY\\LOCAL SERVICE";
                case "S-1-5-20":
                    return "NT AUTHORITY\\NETWORK SERVICE";
                case "S-1-5-6":
                    return "NT AUTHORITY\\SERVICE";
                case "S-1-5-18":
                    return "NT AUTHORITY\\SYSTEM";
                case "S-1-5-80-3139157870-2983391045-3678747466-658725712-1809340420":
                    return "NT SERVICE\\WdiServiceHost";
                case "S-1-5-83-0":
                    return "NT VIRTUAL MACHINE\\Virtual Machines";
                case "S-1-5-90-0":
                    return "Window Manager\\Window Manager Group";
            }
            return null;
        }

        /// <summary>
        /// Maps an account name to a SID by exact, case-sensitive match; unknown names return null.
        /// </summary>
        private static string GetAccName(string acc)
        {

            switch (acc)
            {
                case "BUILTIN\\Account Operators":
                    return "S-1-5-32-548";
                case "BUILTIN\\Administrators":
                    return "S-1-5-32-544";
                case "BUILTIN\\Backup Operators":
                    return "S-1-5-32-551";
                case "BUILTIN\\Guests":
                    return "S-1-5-32-546";
                case "BUILTIN\\Power Users":
                    return "S-1-5-32-547";
                case "BUILTIN\\Print Operators":
                    return "S-1-5-32-550";
                case "BUILTIN\\Remote Desktop Users":
                    return "S-1-5-32-555";
                case "BUILTIN\\Server Operators":
                    return "S-1-5-32-549";
                case "BUILTIN\\Users":
                    return "S-1-5-32-545";
                case "Everyone":
                    return "S-1-1-0";
                case "NT AUTHORITY\\ANONYMOUS LOGON":
                    return "S-1-5-7";
                case "NT AUTHORITY\\Authenticated Users":
                    return "S-1-5-11";
                case "NT AUTHORITY\\ENTERPRISE DOMAIN CONTROLLERS":
                    return "S-1-5-9";
                case "NT AUTHORITY\\IUSR":
                    return "S-1-5-17";
                case "NT AUTHORITY\\Local account and member of Administrators group":
                    return "S-1-5-114";
                case "NT AUTHORITY\\Local account":
                    return "S-1-5-113";
                case "NT AUTHORITY\\LOCAL SERVICE":
                    return "S-1-5-19";
                case "NT AUTHORITY\\NETWORK SERVICE":
                    return "S-1-5-20";
                case "NT AUTHORITY\\SERVICE":
                    return "S-1-5-6";
                case "NT AUTHORITY\\SYSTEM":
                    return "S-1-5-18";
                case "NT SERVICE\\WdiServiceHost":
                    return "S-1-5-80-3139157870-2983391045-3678747466-658725712-1809340420";
                case "NT VIRTUAL MACHINE\\Virtual Machines":
                    return "S-1-5-83-0";
                case "Window Manager\\Window Manager Group":
                    return "S-1-5-90-0";
            }
            return null;
        }

        /// <summary>
        /// Starts a tool and echoes its stdout to the console until the stream closes. Reading
        /// stdout keeps the child from blocking on a full pipe. It returns false only when the
        /// start throws.
        /// </summary>
        private bool ProcStart(string args, string name)
        {
            var pr = new Process();
            pr.StartInfo = new ProcessStartInfo()
            {
                FileName = name,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                Arguments = args,
            };
            using (var proc = pr)
            {
                try
                {
                    proc.Start();
                }
                catch (Exception ex)
                {
                    return false;
                }
                while (!proc.StandardOutput.EndOfStream)
                {
                    Console.WriteLine(proc.StandardOutput.ReadLine());
                }
                return true;
            }
        }

        /// <summary>
        /// Compares an actual value with a recommended one. It returns null when the rule holds and
        /// a message otherwise, and a null value is treated as "".
        /// </summary>
        private string Switchop(string val, string recommendedValue, string @operator)
        {
            val = val != null ? val : "";
            double dVal = 0;

            double rValue = 0;

            long lop = 0;
            long nval = 0;

            // A RecommendedValue that parses as an integer or a double switches the comparison to
            // numbers; otherwise an ordinal, case-sensitive string rule applies.
            if (Int64.TryParse(recommendedValue, out lop))
            {
                rValue = lop;
            }
            else if (!Double.TryParse(recommendedValue, out rValue))
            {
                bool res = false;
                if (@operator == "=")
                {
                    res = val.Equals(recommendedValue);
                }
                else if (@operator == "contains")
                {
                    res = val.Contains(recommendedValue);
                }
                else if (@operator == "=|0")
                {
                    res = val.Equals(recommendedValue) || val.Length == 0;
                }
                else
                {
                    // Any operator other than "=", "contains" and "=|0" is treated as "not equal".
                    res = !val.Equals(recommendedValue);
                }
                if (res)
                {
                    return null;
                }
                else
                {
                    // For example, "Enabled" with "=" against "" returns "Enabled not = ".
                    return recommendedValue + " not " + @operator + " " + val;
                }
            }

            if (Int64.TryParse(val, out nval))
            {
                dVal = nval;
            }
            else if (!double.TryParse(val, out dVal))
            {
                // A numeric rule with a value that does not parse fails at once, whatever the
                // operator.
                return "value must exist and" + @operator + recommendedValue;
            }


            // For example, value "5", recommended "14" and ">=" fails and returns "value must >=
            // 14".
            if (WrapOp(dVal, rValue, @operator))
            {
                return null;
            }
            else
            {
                return "value must " + @operator + " " + recommendedValue;
            }
        }

        /// <summary>
        /// Runs powershell.exe with args as its command line and returns its whole stdout. A start
        /// failure returns an empty string. Stderr is redirected, so error text does not appear in
        /// the returned string.
        /// </summary>
        private string GetAnswerPWS(string args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var proc = new Process())
            {
                proc.StartInfo = startInfo;
                try
                {
                    proc.Start();
                }
                catch (Exception ex)
                {
                    return String.Empty;
                }
                if (proc != null)
                    return proc.StandardOutput.ReadToEnd();
            }
            return null;
        }

        /// <summary>
        /// Scans every Win32_UserAccount instance for a SID equal to v1, ignoring case, and returns
        /// property v2 as lowercased text, or null when none matches.
        /// </summary>
        private string GetAccStatus(string v1, string v2)
        {
            using (var home = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount")))
            {
                using (var coll = home.Get())
                {
                    foreach (ManagementObject obj in coll)
                    {
                        if (obj.Properties["SID"].Value.ToString().ToLower() == v1.ToLower())
                        {
                            return Convert.ToString(obj.Properties[v2].Value)?.ToLower();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Numeric comparison for Switchop. "=" and "!=" use exact double equality, and an unknown
        /// operator returns false.
        /// </summary>
        private bool WrapOp(double dVal, double rValue, string op)
        {
            switch (op)
            {

                case "=":
                    return dVal.Equals(rValue);
                case "!=":
                    return !dVal.Equals(rValue);

                case "<=":
                    return dVal <= rValue;
                // "<=!0" and ">=!0" reject a value of 0 outright. For example, 0 with ">=!0"
                // fails, while 30 with "<=!0" against 60 passes.
                case "<=!0":
                    if (dVal != 0)
                        return dVal <= rValue;
                    else
                        break;
                case ">=":
                    return dVal >= rValue;

                case ">=!0":
                    if (dVal == 0)
                    {
                        break;
                    }
                    else
                        return dVal >= rValue;
            }
            return false;
        }

        /// <summary>
        /// Cancels the shared token source; Init and Run do not observe it.
        /// </summary>
        public void Stop()
        {
            _source.Cancel();

        }
    }
}
