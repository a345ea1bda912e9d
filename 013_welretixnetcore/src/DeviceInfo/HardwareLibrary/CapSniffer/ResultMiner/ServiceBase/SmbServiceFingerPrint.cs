using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.XPath;




namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// One SMB test read from a "test" element's attributes. The weight must parse as a byte (0 to
    /// 255), otherwise it stays 0.
    /// </summary>
    internal struct SmbServiceFingerPrint
    {
        internal byte Weight { get; }

        internal string NativeName { get; }
        internal string SmbNativelanMan { get; }


        internal SmbServiceFingerPrint (XPathNavigator testXPathNavigator)
        {
            Weight = 0;
            NativeName = "";
            SmbNativelanMan = "";
            // The loop reads the attributes of the test node. Unknown names are skipped, and a
            // repeated name keeps its last value.
            testXPathNavigator = testXPathNavigator.Clone();
            if (testXPathNavigator.MoveToFirstAttribute())
            do
            {
                switch (testXPathNavigator.Name)
                {
                    case "weight":
                        byte weight;
                        if (byte.TryParse(testXPathNavigator.Value, out weight))
                        {
                            Weight = weight;
                        }
                        break;
                    case "smbnativename":
                        NativeName = testXPathNavigator.Value;
                        break;
                    case "smbnativelanman":
                        SmbNativelanMan = testXPathNavigator.Value;
                        break;
                }
            }
            while (testXPathNavigator.MoveToNextAttribute());
        }



        /// <summary>
        /// Substring test in one direction only: the observed native name must contain the stored
        /// text. An empty or null name on either side matches no test.
        /// </summary>
        internal bool IsMatch(string nativeName)
        {
           return !string.IsNullOrEmpty(nativeName) && !string.IsNullOrEmpty(NativeName) && nativeName.Contains(NativeName);
        }

    }
}
