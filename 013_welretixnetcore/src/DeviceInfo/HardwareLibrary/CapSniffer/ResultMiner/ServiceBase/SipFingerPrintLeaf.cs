/*
 * Represents one SIP-server fingerprint entry read from an XML fingerprint element: descriptive OS
 * and device fields plus weighted tests taken from its sipserver_tests/test children. Construction
 * copies the fields from BasicFingerPrint, keeps only tests whose weight exceeds 2, and throws
 * when the entry has no name. A caller scores a server string with Match, then passes that score
 * to GetMax. GetMax returns a BasicFingerPrint that carries the entry's fields and identifiers,
 * with the score as its weight. The Guid identifiers stay Guid.Empty unless they are set through
 * their properties after construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.XPath;




namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    internal struct SipFingerPrintLeaf
    {
        private string emk;

        public string Name
        {
            readonly get
            {
                return emk;

            }
            set
            {
                emk = value;
            }
        }

        private string eml;
        public string OsName
        {
            readonly get
            {
                return eml;
            }
            set
            {
                eml = value;
            }
        }

        private string emm;

        public string OsClass
        {
            readonly get
            {
                return emm;
            }
            set
            {
                emm = value;
            }
        }


        private string emn;
        public string OsVendor
        {
            readonly get
            {
                return emn;
            }
            set
            {
                emn = value;
            }
        }


        private string emo;

        public string Url
        {
            readonly get
            {
                return emo;
            }
            set
            {
                emo = value;
            }
        }



        private string emp;

        public string DeviceType
        {
            readonly get
            {
                return emp;
            }
            set
            {
                emp = value;
            }
        }

        private string emq;

        public string DeviceVendor
        {
            readonly get
            {
                return emq;
            }
            set
            {
                emq = value;
            }
        }


        private string emr;
        public string DeviceUrl
        {
            readonly get
            {
                return emr;
            }
            set
            {
                emr = value;
            }

        }

        /// <summary>
        /// The constructor sets this to 0, and no method in this struct reads it.
        /// </summary>
        private int ems;

        internal int MaxMatch
        {
            readonly get
            {
                return ems;

            }
            set
            {
                ems = value;
            }

        }

        private Guid emt;
        internal Guid NameId
        {
            readonly get
            {
                return emt;
            }
            set
            {
                emt = value;
            }
        }

        private Guid emu;
        internal Guid DeviceNameId
        {
            readonly get
            {
                return emu;
            }
            set
            {
                emu = value;
            }
        }


        private Guid emv;
        internal Guid DeviceGroupId
        {
            readonly get
            {
                return emv;
            }
            set
            {
                emv = value;
            }
        }

        private Guid emw;
        internal Guid OsDeviceId
        {
            readonly get
            {
                return emw;
            }
            set
            {
                emw = value;
            }
        }

        private Guid emx;
        internal Guid OsDeviceGroupId
        {
            readonly get
            {
                return emx;
            }
            set
            {
                emx = value;
            }
        }

        /// <summary>
        /// Backed by an array built once in the constructor; copies of the struct share that array.
        /// </summary>
        private Memory<SipFingerPrint> emy;

        public Memory<SipFingerPrint> Prints
        {
            readonly get
            {
                return emy;
            }
            set
            {
                emy = value;
            }
        }

        /// <summary>
        /// The navigator must be positioned on a fingerprint element, because both BasicFingerPrint
        /// and the sipserver_tests/test path are read relative to it.
        /// </summary>
        internal SipFingerPrintLeaf(XPathNavigator navigator)
        {
            ems = 0;
            emt = Guid.Empty;
            emu = Guid.Empty;
            emv = Guid.Empty;
            emw = Guid.Empty;
            emx = Guid.Empty;

            List<SipFingerPrint> prints = new List<SipFingerPrint>();
            BasicFingerPrint fingerPrint = new BasicFingerPrint(navigator);
            // An entry without a name aborts construction with an exception, so no leaf with empty
            // fields is produced, and callers must catch the exception to skip such entries.
            if (!String.IsNullOrEmpty(fingerPrint.Name))
            {
                this.Name = fingerPrint.Name;
                this.OsClass = fingerPrint.OsClass;
                this.OsVendor = fingerPrint.OsVendor;
                this.Url = fingerPrint.Url;
                this.OsName = fingerPrint.OsName;
                this.DeviceUrl = fingerPrint.DeviceUrl;
                this.DeviceType = fingerPrint.DeviceType;
                this.DeviceVendor = fingerPrint.DeviceVendor;
                foreach (XPathNavigator child in navigator.Select("sipserver_tests/test"))
                {
                    // The clone is moved instead of child, so the iterator's current node stays
                    // where it is. The result of MoveToFirstAttribute is not checked, so a test
                    // with no attributes reaches SipFingerPrint still positioned on the element.
                    XPathNavigator testNode = child.Clone();
                    testNode.MoveToFirstAttribute();
                    SipFingerPrint print = new SipFingerPrint(testNode);
                    // Tests weighted 2 or less are dropped and can never contribute to Match.
                    if (print.Weight > 2)
                    {
                        prints.Add(print);
                    }
                }
                this.Prints = new Memory<SipFingerPrint>(prints.ToArray());
            }
            else
            {
                throw new Exception();
            }
        }



        /// <summary>
        /// Returns the highest weight among tests whose IsMatch accepts the server string, or -1
        /// when none does. For example, if tests weighted 3 and 5 both match, the result is 5.
        /// Since every stored test weighs more than 2, any result other than -1 is at least 3.
        /// </summary>
        public int Match(string server)
        {
            int res = -1;

            for (int i = 0; i < Prints.Length; i++)
            {
                if (Prints.Span[i].IsMatch(server))
                {
                    if (Prints.Span[i].Weight >= res)
                    {
                        res = Prints.Span[i].Weight;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Performs no comparison itself. It copies this entry's fields and identifiers into a new
        /// BasicFingerPrint and stores val as its Weight.
        /// </summary>
        public BasicFingerPrint GetMax(int val)
        {
            BasicFingerPrint poResult = new BasicFingerPrint();
            poResult.Name = this.Name;
            poResult.OsClass = this.OsClass;
            poResult.OsVendor = this.OsVendor;
            poResult.Url = this.Url;
            poResult.OsName = this.OsName;
            poResult.DeviceUrl = this.DeviceUrl;
            poResult.DeviceType = this.DeviceType;
            poResult.DeviceVendor = this.DeviceVendor;
            poResult.NameId = this.NameId;
            poResult.DeviceNameId = this.DeviceNameId;
            poResult.DeviceGroupId = this.DeviceGroupId;
            poResult.OsDeviceId = this.OsDeviceId;
            poResult.OsDeviceGroupId = this.OsDeviceGroupId;

            poResult.Weight = val;


            return poResult;
        }
    }
}
