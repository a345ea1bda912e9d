/*
 * Builds in-memory lookup tables that map TLS fingerprint hashes to descriptive names. The
 * constructor reads three sources once: JSON-like text whose lines carry desc and ja3_hash pairs,
 * CSV text whose rows map a first column to a fourth, and an XML document loaded from the given
 * location. JSON hashes and XML sslsig values share one table, which IsMatch reads, while CSV rows
 * fill a separate table, which IsMatchAbuse reads. Each table keeps the first value seen for a
 * key, so the JSON source wins over XML on a shared hash. Because the struct holds dictionary and
 * array references, copies of it share the same tables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;



using Microsoft.Win32;


using static System.Formats.Asn1.AsnWriter;
using static System.Net.WebRequestMethods;
using System.Threading.Tasks.Dataflow;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    internal struct SSlFingerPrinter 
    {

        /// <summary>
        /// Hash-to-name table filled first from the JSON rows and then from the XML sslsig values;
        /// IsMatch reads it.
        /// </summary>
        private Dictionary<string, string> enp;

        internal Dictionary<string, string> Services
        {
            readonly get
            {
                return enp;
            }
            set
            {
                enp = value;
            }
        }
        

        /// <summary>
        /// Table filled from the CSV rows, keyed by the first column with the fourth column as
        /// value; IsMatchAbuse reads it.
        /// </summary>
        private Dictionary<string, string> enq;

        internal Dictionary<string, string> AbuseServices
        {
            readonly get
            {
                return enq;
            }
            set
            {
               enq = value;
            }
        }

        /// <summary>
        /// Host fragments for IsMatchHost; the constructor leaves it empty, so only the setter
        /// supplies entries.
        /// </summary>
        private Memory<string> enr;
        internal Memory<string> AbuseHosts
        {
            readonly get
            {
                return enr;
            }
            set
            {
                enr = value;
            }
        }

        /// <summary>
        /// The five Guid identifiers start as Guid.Empty and are not read by any lookup method in
        /// this struct.
        /// </summary>
        private Guid ens;
        internal Guid NameId
        {
            readonly get
            {
                return ens;
            }
            set
            {
                ens = value;
            }
        }

        private Guid ent;
        internal Guid DeviceNameId
        {
            readonly get
            {
                return ent;
            }
            set
            {
                ent = value;
            }
        }


        private Guid enu;
        internal Guid DeviceGroupId
        {
            readonly get
            {
                return enu;
            }
            set
            {
               enu = value;
            }
        }

        private Guid env;
        internal Guid OsDeviceId
        {
            readonly get
            {
                return env;
            }
            set
            {
                env = value;
            }
        }

        private Guid enw;
        internal Guid OsDeviceGroupId
        {
            readonly get
            {
                return enw;
            }
            set
            {
                enw = value;
            }
        }

        internal SSlFingerPrinter(string fromjson, string fromCsv, string fromXml)
        {
            ens = Guid.Empty;
            ent = Guid.Empty;
            enu = Guid.Empty;
            env = Guid.Empty;
            enw = Guid.Empty;

            Services = new Dictionary<string, string>();
            AbuseServices = new Dictionary<string, string>();
            AbuseHosts = new Memory<string>(new string[0]);
            if (!String.IsNullOrEmpty(fromjson))
            {
                // A line matches only when desc comes immediately before ja3_hash, with no spaces
                // around the colons or the comma. For example, a row containing
                // "desc":"X","ja3_hash":"h1" adds Services["h1"] = "X"; lines in any other layout
                // are ignored.
                Regex regex = new Regex($"\"desc\":\"(?<desc>[^\"]*)\",\"ja3_hash\":\"(?<hash>[^\"]*)\"", RegexOptions.Compiled);
                ReadOnlyMemory<char> str = fromjson.AsMemory();
                var rows = MemoryUtil.ExtractString(str, '\n');
                foreach (ReadOnlyMemory<char> row in rows)
                {
                    Match match = regex.Match(row.ToString());
                    if (match.Success)
                    {
                        string hash = match.Groups["hash"].Value;
                        // A repeated hash keeps its first description instead of making
                        // Dictionary.Add throw.
                        if (!Services.ContainsKey(hash))
                            Services.Add(hash, match.Groups["desc"].Value);
                    }
                }
            }

            if (!String.IsNullOrEmpty(fromCsv))
            {

                ReadOnlyMemory<char> str = fromCsv.AsMemory();
                var rows = MemoryUtil.ExtractString(str, '\n');
                foreach (ReadOnlyMemory<char> row in rows)
                {
                    // Lines starting with '#' are comments. Empty rows are skipped,
                    // and a row with fewer than four columns would fail on cols[3].
                    if (row.Length > 0 && row.Span[0] != '#')
                    {
                        ReadOnlyMemory<char>[] cols = MemoryUtil.ExtractString(row, ',').ToArray();
                        // For example, the row h1,a,b,Name stores AbuseServices["h1"] = "Name"; a
                        // later row with the same first column is ignored.
                        if (!AbuseServices.Keys.Contains(cols[0].ToString()))
                        {
                            AbuseServices.Add(cols[0].ToString(), cols[3].ToString());
                        }
                    }
                }

            }
            if (!String.IsNullOrEmpty(fromXml))
            {
                XmlDocument fingerPrintDocument = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the
                // document references.
                fingerPrintDocument.XmlResolver = null;
                try
                {
                    // Load treats fromXml as a file path or URI, not as XML text; load errors are
                    // discarded here.
                    fingerPrintDocument.Load(fromXml);
                }
                catch
                {

                }
                // Only fingerprint elements directly under the first child of the root element are
                // read; other children of the root are not searched.
                foreach (XPathNavigator item in fingerPrintDocument.DocumentElement.FirstChild.CreateNavigator().Select("fingerprint"))
                {
                    string name = item.GetAttribute("name", "");
                    // Entries without a name attribute contribute no signatures.
                    if (!String.IsNullOrEmpty(name))
                    {

                        foreach (XPathNavigator node in item.Select("ssl_tests/test/@sslsig"))
                        {
                            // The test's sslsig attribute is selected directly. Only the
                            // first sslsig on each test is used, mapped to the entry's name.
                            do
                            {
                                if (node.Name == "sslsig")
                                {
                                    if (!Services.ContainsKey(node.Value))
                                        Services.Add(node.Value, name);
                                    break;
                                }
                            }
                            while (node.MoveToNextAttribute());
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Matches when either string contains the other, so host "abc" matches a stored "b", and a
        /// stored "abcd" matches host "bc". With no hosts stored it returns false.
        /// </summary>
        internal bool IsMatchHost(string host)
        {
            for (int i = 0; i < AbuseHosts.Length; i++)
            {
                if (host.Contains(AbuseHosts.Span[i]) || AbuseHosts.Span[i].Contains(host))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the CSV fourth-column value for the hash, or null when no row has it. The loop
        /// repeats the same lookup, so the result equals a single TryGetValue, and an empty table
        /// goes straight to null.
        /// </summary>
        internal string IsMatchAbuse(string hash)
        {
            for (int i = 0; i < AbuseServices.Count; i++)
            {
                if (AbuseServices.TryGetValue(hash, out var service))
                {
                    return service;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up JSON ja3 hashes and XML sslsig values alike; null means neither source listed
        /// the hash.
        /// </summary>
        internal string IsMatch(string hash)
        {
            if (Services.TryGetValue(hash, out var service))
            {
                return service;
            }
            return null;
        }
    }
}
