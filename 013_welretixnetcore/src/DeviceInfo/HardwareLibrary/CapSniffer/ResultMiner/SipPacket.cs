/*
 * Parses SIP message text. The bytes are split into lines at CR, the first token of the first line
 * is tried as a RequestMethods name, and each later "name: value" line fills the matching
 * property. Compact header names t, f and c map to To, From and ContentType. TrySipPacket returns
 * true whenever there are at least two lines, even if nothing matched.
 */
using System;
using System.Linq;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    internal struct SipPacket
    {
        internal string From { get; set; }
        internal string To { get; set; }
        internal string Contact { get; set; }
        internal string CallId { get; set; }
        internal string ContentType { get; set; }
        internal string UserAgent { get; set; }
        internal RequestMethods? RequestMethod { get; set; }


        internal bool TrySipPacket(byte[] data)
        {
            var stringLines = MemoryUtil.Read(data);
            // A payload with zero or one line returns false and leaves every property unchanged.
            if (stringLines.Length > 1)
            {
                // This is the first space-separated token, such as "INVITE" from "INVITE
                // sip:user@host SIP/2.0". The enum parse is case-sensitive, and when it fails
                // RequestMethod keeps its previous value.
                var str = MemoryUtil.ExtractString(stringLines[0].AsMemory(), ' ').ElementAt(0);
                if (System.Enum.TryParse<RequestMethods>(str.ToString(), out var mode))
                {
                    RequestMethod = mode;
                }
                for (int i = 1; i < stringLines.Length; i++)
                {
                    if (stringLines[i].Contains(':'))
                    {
                        var listOfSipHeaders = MemoryUtil.ExtractString(stringLines[i].AsMemory(), ':');
                        var key = listOfSipHeaders.ElementAt(0).ToString().ToLower().Trim();
                        // The value is everything after the first colon, so colons in URIs
                        // survive: "To: <sip:user@host>" gives key "to" and value
                        // "<sip:user@host>".
                        var value = stringLines[i].Substring(stringLines[i].IndexOf(':') + 1).Trim();
                        // Lines with an empty name or an empty trimmed value, such as "Subject:",
                        // are skipped. The blank line before the body has no colon and is skipped
                        // too.
                        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                        {
                            // Names not listed here are ignored, so body lines only count if their
                            // text before the colon matches a case. A repeated header overwrites
                            // the earlier value.
                            switch (key)
                            {
                                case "to":
                                    To = value;
                                    break;
                                case "t":
                                    To = value;
                                    break;
                                case "from":
                                    From = value;
                                    break;
                                case "f":
                                    From = value;
                                    // Unlike "from", the compact "f" also fills Contact, but only
                                    // while Contact is still null: an earlier "contact" header is
                                    // kept, and a later one overwrites it.
                                    if(Contact==null)
                                        Contact = value;
                                    break;
                                case "contact":
                                    Contact = value;
                                    break;
                                case "call-id":
                                    CallId = value;
                                    break;
                                case "content-type":
                                    ContentType = value;
                                    break;
                                case "c":
                                    ContentType = value;
                                    break;
                                case "user-agent":
                                    UserAgent = value;
                                    break;
                                         
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

    }
}
