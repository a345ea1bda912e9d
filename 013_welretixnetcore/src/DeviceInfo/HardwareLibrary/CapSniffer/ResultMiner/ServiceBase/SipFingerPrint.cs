using System;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// Struct holds SIP-FingerPrint
    /// </summary>
    internal struct SipFingerPrint
    {
        /// <summary>Weight of the finger-print</summary>
        internal byte Weight { readonly get; set; }

        /// <summary>If a matching has to be exact or not</summary>
        public bool IsExact { readonly get; set; }

        /// <summary>Value of the respective server header</summary>
        public string? Value { readonly get; set; }


        /// <summary>Initialize a SipFingerPrint from a XML document node</summary>
        internal  SipFingerPrint(XPathNavigator navigator)
        {
            Weight = 0;
            IsExact = false;
            Value = "";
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
                    case "matchtype":
                        {
                            IsExact = navigator.Value == "exact";
                            break;
                        }
                    case "webserver":
                        {
                            Value = navigator.Value;
                            break;
                        }
                }
            } while (navigator.MoveToNextAttribute());
        }

        ///<summary>Determine if a server field matches the finger print</summary>
        internal bool IsMatch(string server)
        {
            if (IsExact)
                return server == Value;

            // Substring match: with the default empty Value, every server string matches.
            return server.Contains(Value);
        }


    }
}
