/*
 * Builds a device record from an XML node: the descriptive fields come from BasicFingerPrint, and
 * the child elements under webuseragent_tests/test become WebAgent tests. GetMatch scores a
 * User-Agent string as the highest weight among the tests that match it. GetMax then packs the
 * descriptive fields, the ids and a weight given by the caller into a BasicFingerPrint, such as
 * the score from GetMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
	/// <summary>Struct holds a data-set for matching a User-Agent fields for devices</summary> 
	internal struct WebAgentLeaf
    {
        /// <summary>Name of the device</summary>
        public string Name { readonly get; set; }

        /// <summary>Name of the device OS</summary>
        public string OsName { readonly get; set; }

        /// <summary>Device OS classification</summary>
        public string OsClass { readonly get; set; }

        /// <summary>Device OS vendor</summary>
        public string OsVendor { readonly get; set; }

        /// <summary>Url with information about the device</summary>
        public string Url { readonly get; set; }

        /// <summary>Device type classification</summary>
        public string DeviceType { readonly get; set; }

        /// <summary>Device vendor</summary>
        public string DeviceVendor { readonly get; set; }

        /// <summary>Url with information about the device</summary>
        public string DeviceUrl { readonly get; set; }

        /// <summary>Collection holds data-sets of single user-agent string matching</summary>
        public Memory<WebAgent> Prints { readonly get; set; }

        /// <summary>Highest value of matching weight of user-agent string matching</summary>
        public int MaxMatch { readonly get; internal set; }
        
        /// <summary>
        /// The constructor leaves these ids as Guid.Empty. GetMax passes them on unchanged.
        /// </summary>
        internal Guid NameId { readonly get; set; }
        internal Guid DeviceNameId{ readonly get; set; }
        internal Guid DeviceGroupId{ readonly get; set; }    
        internal Guid OsDeviceId{ readonly get; set; }
        internal Guid OsDeviceGroupId{ readonly get; set; }
        /// <summary>Constructor for initializing a WebAgentLeaf from a XML document node</summary>
        public WebAgentLeaf(XPathNavigator navigator) 
        {
            #region Initialize struct with basic data
                // Every property must be assigned here. A leaf built only from these defaults has
                // no tests, so GetMatch returns 0.
                MaxMatch = 0;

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
                Prints = new Memory<WebAgent>();
            #endregion

            // A node with no attributes gives the empty leaf.
            if (navigator.HasAttributes)          
            {
                List<WebAgent> prints = new();
                 
                BasicFingerPrint basicPrint = new BasicFingerPrint(navigator);
                // Without a device name, the leaf keeps no tests and can never score above 0.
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

                    // The XPath is relative to the current node, so only this device's own test
                    // children are read.
                    foreach (XPathNavigator testNode in navigator.Select("webuseragent_tests/test"))
                    {
                        WebAgent print = new WebAgent(testNode);
                        // Tests with weight 0 to 2 are dropped. WebAgent sets weight 1 when the
                        // attribute is missing or unparsable, so such tests never survive. For
                        // example, weight="3" is kept and weight="2" is dropped.
                        if( print.Weight > 2)
                            prints.Add(print);
                    }

                    // The kept tests are copied into an array, which Prints then wraps.
                    Prints = new Memory<WebAgent>(prints.ToArray());
                }

             
            }
        }

        ///<summary>Determine the match rate of based on weights of user-agent strings</summary>
        public int GetMatch(string agent)
        {
            // A byte is enough because the weights are bytes. The result is 0 when no test
            // matches.
            byte match = 0;
            for (int i = 0; i < Prints.Length; i++)
            {
                // WebAgent.IsMatch accepts containment in either direction, so a short agent
                // string can match a long pattern.
                if (Prints.Span[i].IsMatch(agent))
                {
                    // Keeps the maximum, not the sum. For example, matching tests with weights 3
                    // and 7 give 7.
                    if (match < Prints.Span[i].Weight)
                        match = Prints.Span[i].Weight;
                }
            }

            return match;

        }

        /// <summary> Prepare basic information on the user-agent weights </summary>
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
            // The ids are copied as well as the text fields, so the result carries this leaf's
            // identifiers.
            print.NameId = NameId;
            print.DeviceNameId = DeviceNameId;
            print.DeviceGroupId = DeviceGroupId;
            print.OsDeviceId = OsDeviceId;
            print.OsDeviceGroupId = OsDeviceGroupId;
            // Weight takes whatever the caller passes, not a value computed here.
            print.Weight = val;
            return print;
        }



    }
}
