using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// Struct holds a data-set for http response matchings for 
    /// device determination
    /// </summary>
    internal struct HttpFingerPrintLeaf
    {
        /// <summary>Name of a device</summary>
        public string Name { readonly get; set; }
        
        /// <summary>Name of a OS</summary>
        public string OsName { readonly get; set; }

        /// <summary>OS classification</summary>
        public string OsClass { readonly get; set; }

        /// <summary>OS vendor</summary>
        public string OsVendor { readonly get; set; }

        /// <summary>Reachable Url, where more information about the device is</summary>
        public string Url { readonly get; set; }

        /// <summary>Device type classification</summary>
        public string DeviceType { readonly get; set; }

        /// <summary>Device vendor</summary>
        public string DeviceVendor { readonly get; set; }

        /// <summary>Rechable Url, where more information about device</summary>
        public string DeviceUrl { readonly get; set; }

        /// <summary>Maximum of weights of the sub-tests</summary>
        internal int MaxMatch { readonly get; set; }


        internal Guid NameId { readonly get; set; }
        internal Guid DeviceNameId{ readonly get; set; }
        internal Guid DeviceGroupId{ readonly get; set; }    
        internal Guid OsDeviceId{ readonly get; set; }
        internal Guid OsDeviceGroupId{ readonly get; set; }

        /// <summary>Collection holds dataset for specific requests in the HTTP header</summary>
        public Memory<HttpFingerPrint> Prints { readonly get; set; }

        /// <summary>Initialize a HttpFingerPrintLeaf from an XML document node</summary>
        public HttpFingerPrintLeaf(XPathNavigator navigator)
        {
            #region Initialize struct with basic data

                NameId = Guid.Empty;
                DeviceNameId = Guid.Empty;
                DeviceGroupId = Guid.Empty;    
                OsDeviceId = Guid.Empty;
                OsDeviceGroupId = Guid.Empty;

                Name = "";
                OsName = "";
                OsClass = "";
                OsVendor = "";
                Url = "";
                DeviceType = "";
                DeviceVendor = "";
                DeviceUrl = "";
                MaxMatch = 0;
                Prints = new Memory<HttpFingerPrint>();
            #endregion

            // A node without attributes keeps every field empty and has no tests, so GetMatch
            // always returns 0 for it.
            if (navigator.HasAttributes)          
            {
                List<HttpFingerPrint> prints = new();
                 
                BasicFingerPrint basicPrint = new BasicFingerPrint(navigator);
                // Records without a name are skipped whole, including their tests.
                if (!string.IsNullOrEmpty(basicPrint.Name))
                {
                    Name = basicPrint.Name;
                    OsClass = basicPrint.OsClass;
                    OsVendor = basicPrint.OsVendor;
                    Url = basicPrint.Url;
                    OsName = basicPrint.OsName;
                    DeviceUrl = basicPrint.DeviceUrl;
                    DeviceType = basicPrint.DeviceType;
                    DeviceVendor = basicPrint.DeviceVendor;

                    foreach (XPathNavigator testNode in navigator.Select("webserver_tests/test"))
                    {
                        HttpFingerPrint print = new HttpFingerPrint(testNode);
                        // Tests with a weight of 2 or less, including the default of 1 when no
                        // weight is given, are dropped and never count towards a match.
                        if( print.Weight > 2)
                            prints.Add(print);
                    }

                    Prints = new Memory<HttpFingerPrint>(prints.ToArray());
                }

             
            }
        }

        /// <summary>Determine if the dataset matches a server field of a HTTP header</summary>
        public int GetMatch(string server)
        {
            byte match = 0;
            for (int i = 0; i < Prints.Length; i++)
            {
                if (Prints.Span[i].IsMatch(server))
                {
                    if (match < Prints.Span[i].Weight)
                        match = Prints.Span[i].Weight;
                }
            }

            return match;

        }

        /// <summary>Prepare basic inormation about highest MatchRate</summary>
        public BasicFingerPrint GetMax(int val)
        {
            BasicFingerPrint print = new BasicFingerPrint();
            print.Name = Name;
            print.OsClass = OsClass;
            print.OsVendor = OsVendor;
            print.Url = Url;
            print.OsName = OsName;
            print.DeviceUrl = DeviceUrl;
            print.DeviceType = DeviceType;
            print.DeviceVendor = DeviceVendor;      
            print.Weight = val;
            return print;
        }


        
    }
}
