/*
 * Parses one fingerprint test value into a list of conditions, one for each '|'-separated
 * alternative. Each FingerPrintValueGather gets a Type of Higher for '>', Lower for '<', From for
 * '-' and Is otherwise, and keeps its bound text in Value. Get runs GetGatherer on each
 * alternative and drops any it rejects. FingerPrintPacketResponse pairs a test name with the
 * resulting list.
 */
using System.Text.RegularExpressions;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public class FingerPrintValueGather
    {
        public ValType Type { get; set; }
        public bool IsUlong { get; set; }


        /// <summary>
        /// Returns null only for null input. An empty segment, as in 'A||B', is not dropped: it
        /// becomes an Is item with an empty Value[0].
        /// </summary>
        public static List<FingerPrintValueGather> Get(string val)
        {
            if (val != null)
            {
                List<FingerPrintValueGather> list = new List<FingerPrintValueGather>();

                if (val.Contains("|"))
                {
                    string[] values = val.Split("|");
                    foreach (string s in values)
                    {
                        var item = GetGatherer(s);
                        if (item != null)
                        {
                            list.Add(item);
                        }
                    }
                }
                else
                {
                    var item = GetGatherer(val);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// The first of '&gt;', '&lt;' and '-' that the text contains, tested in that order,
        /// decides the Type, so '&gt;5-6' is Higher. Examples: '&gt;1A' gives Higher with Value[0]
        /// '1A', and '5-A' gives From with bounds '5' and 'A'.
        /// </summary>
        private static FingerPrintValueGather GetGatherer(string valPeak)
        {
            FingerPrintValueGather gatherer = new FingerPrintValueGather();
            if (valPeak.Contains('>'))
            {
                gatherer.Type = ValType.Higher;
                string[] strs = valPeak.Split(">", StringSplitOptions.RemoveEmptyEntries);
                // Two or more non-empty pieces around the sign, as in '1>2', reject the whole
                // alternative. A bare '>' gives an empty bound.
                if (strs.Length > 1)
                {
                    Console.WriteLine(strs.Length);
                    return null;
                }
                else if (strs.Length == 1)
                {
                    gatherer.IsUlong = ISValues(strs[0]);
                    gatherer.Value[0] = strs[0];
                }
                else
                {
                    gatherer.Value[0] = string.Empty;
                }
                return gatherer;
            }
            else if (valPeak.Contains('<'))
            {
                gatherer.Type = ValType.Lower;

                string[] strs = valPeak.Split("<", StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 1)
                {
                    Console.WriteLine(strs.Length);
                    return null;
                }
                else if (strs.Length == 1)
                {
                    gatherer.IsUlong = ISValues(strs[0]);
                    gatherer.Value[0] = strs[0];
                }
                else
                {
                    gatherer.Value[0] = string.Empty;
                }
                return gatherer;
            }
            else if (valPeak.Contains('-'))
            {
                gatherer.Type = ValType.From;

                // A leading dash means only an upper bound, so '-20' gives Value[0] empty and
                // Value[1] '20'. A trailing dash gives only a lower bound.
                if (valPeak.StartsWith("-"))
                {
                    string newVal = valPeak.Substring(1);
                    gatherer.IsUlong = ISValues(newVal);
                    gatherer.Value[0] = string.Empty;
                    gatherer.Value[1] = newVal;
                    return gatherer;
                }


                if (valPeak.EndsWith("-"))
                {
                    string newVal = valPeak.Substring(0, valPeak.Length - 1);
                    gatherer.IsUlong = ISValues(newVal);
                    gatherer.Value[0] = newVal;
                    gatherer.Value[1] = string.Empty;
                    return gatherer;
                }

                // Only the first two pieces are kept, so '1-2-3' stores '1' and '2'.
                string[] strs = valPeak.Split("-");
                gatherer.IsUlong = ISValues(strs[0]) && ISValues(strs[1]);
                gatherer.Value[0] = strs[0];
                gatherer.Value[1] = strs[1];
                return gatherer;
            }
            else
            {
                gatherer.Type = ValType.Is;
                gatherer.IsUlong = ISValues(valPeak);
                gatherer.Value[0] = valPeak;
                return gatherer;
            }
        }
        /// <summary>
        /// The pattern is not anchored, so this is true when any hex digit appears anywhere: 'Z1'
        /// passes and 'XYZ' fails.
        /// </summary>
        private static bool ISValues(string val)
        {
            Regex regex = new Regex("[A-Fa-f0-9]+");
            return regex.IsMatch(val);
        }

        /// <summary>
        /// Value[0] holds the single value or the lower bound. Value[1] holds an upper bound and is
        /// set only for From.
        /// </summary>
        public string[] Value { get; set; } = new string[2];
    }

    public class FingerPrintPacketResponse
    {
        public string Name { get; set; }
        public List<FingerPrintValueGather> Val { get; set; }
    }
}
