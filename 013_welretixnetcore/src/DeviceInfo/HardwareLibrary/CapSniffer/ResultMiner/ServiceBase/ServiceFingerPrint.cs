using System;
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    internal struct Response
    {
        internal string Match { get; }
    }

    /// <summary>
    /// structure for a tcp service fingerprint  
    /// </summary>
    internal struct ServiceFingerPrint
    {
        /// <summary>
        /// port numbers for matching
        /// </summary>
        internal Memory<int> Port { get; set; }

        /// <summary>
        /// SSL-Port numbers for matching
        /// </summary>
        internal Memory<int> SSLPort { get; set; }

        /// <summary>
        /// Request pattern for matching
        /// </summary>
        internal Request Request { get; set; }

        /// <summary>
        /// List of response patterns for matching
        /// </summary>
        internal Memory<Response> Response { get; set; }

        /// <summary>
        /// A server-Name string  matches some great number of fingerprints 
        /// </summary>
        /// <param name="response"></param>
        /// <returns>
        /// response result as provider of matching quantifiers
        /// </returns>
        internal Dictionary<string, string>? IsMatch(string response)
        {
            return null;

        }
    }
}
