/*
 * Represents one SMB fingerprint entry read from an XML fingerprint element: descriptive OS and
 * device fields plus weighted tests from its smb_tests/test children, each parsed by
 * SmbServiceFingerPrint. Unlike the SIP leaf, an element without attributes or without a name
 * yields a leaf with empty strings and no tests rather than an exception. GetMatch then scores an
 * observed native name against the stored tests and returns the best weight, or 0. The Guid
 * identifiers start as Guid.Empty and change only through their setters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;



using Microsoft.Win32;


using static System.Formats.Asn1.AsnWriter;
using static System.Net.WebRequestMethods;
using System.Threading.Tasks.Dataflow;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    internal struct SmbFingerPrintLeaf
    {
        private string emz;

        public string Name
        {
            readonly get
            {
                return emz;

            }
            set
            {
                emz = value;
            }
        }

        private string ena;
        public string OsName
        {
            readonly get
            {
                return ena;
            }
            set
            {
                ena = value;
            }
        }

        private string enb;

        public string OsClass
        {
            readonly get
            {
                return enb;
            }
            set
            {
                enb = value;
            }
        }


        private string ene;
        public string OsVendor
        {
            readonly get
            {
                return ene;
            }
            set
            {
                ene = value;
            }
        }


        private string enf;

        public string Url
        {
            readonly get
            {
                return enf;
            }
            set
            {
                enf = value;
            }
        }



        private string eng;

        public string DeviceType
        {
            readonly get
            {
                return eng;
            }
            set
            {
                eng = value;
            }
        }

        private string enh;

        public string DeviceVendor
        {
            readonly get
            {
                return enh;
            }
            set
            {
                enh = value;
            }
        }


        private string eni;
        public string DeviceUrl
        {
            readonly get
            {
                return eni;
            }
            set
            {
                eni = value;
            }

        }


        private Guid enj;
        internal Guid NameId
        {
            readonly get
            {
                return enj;
            }
            set
            {
                enj = value;
            }
        }

        private Guid enk;
        internal Guid DeviceNameId
        {
            readonly get
            {
                return enk;
            }
            set
            {
                enk = value;
            }
        }


        private Guid enl;
        internal Guid DeviceGroupId
        {
            readonly get
            {
                return enl;
            }
            set
            {
                enl = value;
            }
        }

        private Guid enm;
        internal Guid OsDeviceId
        {
            readonly get
            {
                return enm;
            }
            set
            {
                enm = value;
            }
        }

        private Guid enn;
        internal Guid OsDeviceGroupId
        {
            readonly get
            {
                return enn;
            }
            set
            {
                enn = value;
            }
        }


        /// <summary>
        /// Empty until the constructor finds a named entry; copies of the struct share the backing
        /// array.
        /// </summary>
        private Memory<SmbServiceFingerPrint> eno;

        public Memory<SmbServiceFingerPrint> Prints
        {
            readonly get
            {
                return eno;
            }
            set
            {
                eno = value;
            }
        }

        public SmbFingerPrintLeaf(XPathNavigator navigator)
        {
            enj = Guid.Empty;
            enk = Guid.Empty;
            enl = Guid.Empty;
            enm = Guid.Empty;
            enn = Guid.Empty;

            // Every string starts empty, so a leaf built from an unusable element returns empty
            // strings rather than null.
            this.Name = "";
            this.OsName = "";
            this.OsClass = "";
            this.OsVendor = "";
            this.Url = "";
            this.DeviceType = "";
            this.DeviceVendor = "";
            this.DeviceUrl = "";

            // A default Memory has Length 0, so GetMatch returns 0 for such a leaf.
            this.Prints = new Memory<SmbServiceFingerPrint>();

            // Elements without attributes are skipped before BasicFingerPrint reads them, which
            // leaves the empty defaults in place.
            if (navigator.HasAttributes)
            {
                List<SmbServiceFingerPrint> prints = new List<SmbServiceFingerPrint>();
                BasicFingerPrint fingerPrint = new BasicFingerPrint(navigator);
                // An unnamed entry also keeps the defaults, including an empty Prints.
                if (!String.IsNullOrEmpty(fingerPrint.Name))
                {
                    this.Name = fingerPrint.Name;
                    this.OsClass = fingerPrint.OsClass;
                    this.OsVendor = fingerPrint.OsVendor;
                    this.Url = fingerPrint.Url;
                    this.OsName = fingerPrint.OsName;
                    this.DeviceUrl = fingerPrint.DeviceUrl;
                    this.DeviceType = fingerPrint.DeviceType;
                    // DeviceVendor receives the DeviceVendor value.
                    this.DeviceVendor = fingerPrint.DeviceVendor;
                    foreach (XPathNavigator child in navigator.Select("smb_tests/test"))
                    {
                        // child is passed as is; SmbServiceFingerPrint clones it before walking
                        // its attributes, so the iteration is unaffected.
                        SmbServiceFingerPrint print = new SmbServiceFingerPrint(child);
                        // Tests weighted 2 or less are dropped. This includes tests whose weight
                        // attribute is missing or is not a byte, since their weight stays 0.
                        if (print.Weight > 2)
                        {
                            prints.Add(print);
                        }
                    }
                    this.Prints = new Memory<SmbServiceFingerPrint>(prints.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns the largest weight among tests whose stored native name is contained in man, or
        /// 0 when none matches or man is null or empty. For man "Alpha Beta 7" with tests "Alpha"
        /// weighted 3 and "Beta 7" weighted 6, the result is 6; any nonzero result is at least 3.
        /// </summary>
        public byte GetMatch(string man)
        {
            byte res = 0;

            for (int i = 0; i < Prints.Length; i++)
            
            {
                if (Prints.Span[i].IsMatch(man))
                {
                    if (res < Prints.Span[i].Weight)
                    {
                        res = Prints.Span[i].Weight;
                    }
                }
            }
            return res;
        }

    }
}
