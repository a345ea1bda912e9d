using System;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// Struct holds a data-set for matching the HTTP-User-Agent Field 
    /// in HTTP-Requests.
    /// </summary>
    internal struct WebAgent
    {
        /// <sumamary>Weight of finger-print</sumamary>
        public byte Weight { get; set; }

        /// <sumamary>Field holds User-Agent value</sumamary>
        public string WebuserAgent { get; set; }

        /// <summary>Constructor for initialization from XML document node</summary>
        public WebAgent(XPathNavigator navigator)
        {
            Weight = 1;
            WebuserAgent = null;
            navigator = navigator.Clone();
            if (navigator.MoveToFirstAttribute())
            do
            {
                switch (navigator.Name)
                {
                    case "weight":
                        {
                            if (byte.TryParse(navigator.Value, out byte x))
                                Weight = x;
                            break;
                        }
                    case "webuseragent":
                        {
                            WebuserAgent = navigator.Value;
                            break;
                        }
                }
            } while (navigator.MoveToNextAttribute());
        }

        ///<summary>Determine if this finger-print is contained in the user-agent string</summary>
        public bool IsMatch(string agent)
        {
            // Matches in both directions, so a captured agent that is only part of the record
            // value also counts.
            return agent.Contains(WebuserAgent) || WebuserAgent.Contains(agent);
        }



    }
}
