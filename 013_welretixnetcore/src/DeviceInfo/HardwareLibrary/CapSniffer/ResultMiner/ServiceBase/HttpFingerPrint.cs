using System;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// Struct holds HTTP-Finger-Print
    /// </summary>
    internal struct HttpFingerPrint
    {
        /// <summary>Weight of the finger-print</summary>
        public byte Weight { readonly get; set; }

        /// <summary>If a matching has to be exact or not</summary>
        public bool IsExact { readonly get; set; }

        /// <summary>Value of the respective header in a HTTP-response </summary>
        public string? Val { readonly get; set; }


        /// <summary>Initialize a HttpFingerPrint from a XML document node</summary>
        public HttpFingerPrint(XPathNavigator navigator)
        {
            Weight = 1;
            IsExact = false;
            Val = null;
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
                    case "matchtype":
                        {
                            // Any match type other than exactly "exact", with the same case,
                            // selects substring matching.
                            IsExact = navigator.Value == "exact";
                            break;
                        }
                    case "webserver":
                        {
                            Val = navigator.Value;
                            break;
                        }
                }
            } while (navigator.MoveToNextAttribute());
        }

        ///<summary>Determine if a server field matches the finger print</summary>
        public bool IsMatch(string server)
        {
            if (IsExact)
                return Val == server;

            // Substring match: the record value only has to appear somewhere in the server header.
            return server.Contains(Val);
        }


    }
}
