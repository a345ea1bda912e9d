/*
 * Builds a JSON array of installed programs from the machine-wide uninstall registry keys.
 * GetReportJson reads the Wow6432Node key and then the native key through GetReportsInterim, which
 * turns each subkey with a display name into a SoftwareReportBase. The two lists are concatenated
 * and serialised with Newtonsoft.Json, so a key that is missing or unreadable just contributes
 * nothing, and the result may be "[]".
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Linq;

using welreTix.netcore.DeviceInfo.Reports.JsonClasses;
using welreTix.netcore.Interfaces;


using Newtonsoft.Json;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class SoftwareWindowsReport : IReport
    {
        public string GetReportJson()
        {

            List<SoftwareReportBase> report = new List<SoftwareReportBase>();
            List<SoftwareReportBase> reports = new List<SoftwareReportBase>();
            List<SoftwareReportBase> reports11 = new List<SoftwareReportBase>();
            string ReportsUrl = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            // Entries from this key are tagged Isx64 false; a null result becomes an empty list.
            reports = GetReportsInterim(ReportsUrl, false) ?? new List<SoftwareReportBase>();
            if (reports.Count > 0)
            {


                // Distinct uses reference equality here because SoftwareReportBase does not
                // override Equals, so entries with identical fields are all kept.
                report.AddRange(reports.Distinct().ToList());
            }
            ReportsUrl = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            // Native-key entries are tagged Isx64 true only when the Wow6432Node key gave at least
            // one entry; otherwise they are tagged false and replace the empty reports list.
            if (reports.Count > 0)
            {
                reports11 = GetReportsInterim(ReportsUrl, true) ?? new List<SoftwareReportBase>();
                report.AddRange(reports11.Distinct().ToList());
            }
            else
            {
                reports = GetReportsInterim(ReportsUrl, false) ?? new List<SoftwareReportBase>();
                report.AddRange(reports.Distinct().ToList());
            }
            var rep = reports11.Distinct().ToList();
            var rep1 = reports.Distinct().ToList();
            if (rep.Count != reports11.Count)
            {
                var tt = reports11.Except(rep).ToList();
            }

            if (rep1.Count != reports.Count)
            {
                var tt = reports.Except(rep1).ToList();
            }
            // Wow6432Node entries come first, then native ones, each in the order GetSubKeyNames
            // returned them.
            var test = JsonConvert.SerializeObject(report);



            return test;


        }

        /// <summary>
        /// Reads one uninstall key under HKEY_LOCAL_MACHINE and returns one report per subkey with
        /// a non-empty DisplayName, tagged with isx64. Returns null when opening throws, logged at
        /// debug level, or when the key does not exist.
        /// </summary>
        private List<SoftwareReportBase> GetReportsInterim(string reportsUrl, bool isx64)
        {
            RegistryKey rk = null;

            try
            {
                rk = Registry.LocalMachine.OpenSubKey(reportsUrl);

            }
            catch (Exception ex)
            {
                GlobalData.logger.LogDebug("GetReportJson ex opensubkey" + ex.Message);
                return null;
            }
            if (rk != null)
            {
                List<SoftwareReportBase> reports = new List<SoftwareReportBase>();
                string[] subKeys = rk.GetSubKeyNames();
                for (int i = 0; i < subKeys.Length; i++)
                {
                    SoftwareReportBase report = new SoftwareReportBase();
                    report.Isx64 = isx64;
                    // Each subkey is handled inside its own try, so a value of an unexpected type,
                    // such as a non-string DisplayName failing the cast, drops only that entry and
                    // the loop goes on.
                    RegistryKey sk1 = rk.OpenSubKey(subKeys[i]);
                    try
                    {
                        if (sk1 != null && !string.IsNullOrEmpty((string)sk1.GetValue("DisplayName")))
                        {
                            // Optional values are read with "as string", so a value stored as
                            // another registry type reads as null and stays unset.
                            if (!string.IsNullOrEmpty(sk1.GetValue("Publisher") as string))
                            {
                                // Embedded NUL characters are replaced with spaces, leaving the
                                // length unchanged.
                                report.Publisher = sk1.GetValue("Publisher").ToString().Replace("\0", " ");
                            }
                            if (!string.IsNullOrEmpty(sk1.GetValue("DisplayVersion") as string))
                            {
                                report.Version = sk1.GetValue("DisplayVersion") as string;
                            }
                            if (!string.IsNullOrEmpty(sk1.GetValue("InstallDate") as string))
                            {
                                var date = sk1.GetValue("InstallDate") as string;
                                // InstallDate must be exactly eight digits, e.g. "20230115"; any
                                // other format leaves the install date unset.
                                if (DateTimeOffset.TryParseExact(date, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var parsedDate))
                                {
                                    report.InstallDate = parsedDate;
                                }
                            }
                            if (!string.IsNullOrEmpty(sk1.GetValue("QuietUninstallString") as string))
                            {
                                report.SilentUninstallPath = sk1.GetValue("QuietUninstallString") as string;
                            }
                            report.Name = (string)sk1.GetValue("DisplayName");
                        }

                        // Only subkeys that passed the DisplayName check reach here with a Name;
                        // all others are dropped.
                        if (!string.IsNullOrEmpty(report.Name))
                        {
                            reports.Add(report);
                        }
                    }
                    catch
                    {
                    }
                }

                return reports;
            }
            return null;

        }
    }
}
