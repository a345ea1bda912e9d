/*
 * Reads one DHCP fingerprint record from the attributes of an XML node and tests it against a
 * captured DHCPv4 packet's message type, option order, vendor class, IP TTL and parameter request
 * list. Any field left empty or null acts as a wildcard, and each field that is set must match
 * exactly. The private helpers turn the packet's option list into strings in the same form as the
 * record's fields, so Match compares them as plain strings.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using PacketDotNet;
using PacketDotNet.DhcpV4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// Stuct holds DHCP-Finger-Print of a device
    /// </summary>
    internal struct DhcpFingerprint
    {
        /// <summary>
        /// time to live number for the device
        /// </summary>
        public ushort? TTL { set; get; }

        /// <summary>
        /// Option 55 field of a Dhcp-Request call
        /// </summary>
        public string DhcpOption55 { set; get; }

        /// <summary>
        /// The rate of Match for vendor determination
        /// </summary>
        public int Weight { set; get; }

        public DhcpV4MessageType? MessageType { set; get; }
        
        public string OptionList { set; get; }

        public string Vendorcode { set; get; }

        internal DhcpFingerprint(XPathNavigator navigator)
        {
            // A struct constructor must assign every property before it returns. These defaults
            // are the wildcard values that Match skips.
            TTL = null;
            DhcpOption55 = "";
            Weight = 0;
            MessageType = null;
            OptionList = "";
            Vendorcode = "";
            // The do-while reads navigator.Name before moving, so the caller must already have the
            // navigator on the first attribute. The loop also moves the caller's own navigator,
            // because no Clone is taken.
            do
            {
                switch (navigator.Name)
                {
                    case "ipttl":
                        {
                            // A missing or unparsable TTL stays null, so Match does not check the
                            // TTL.
                            if (ushort.TryParse(navigator.Value, out ushort x))
                                TTL = x;

                            break;
                        }
                    case "dhcpvendorcode":
                        {
                            Vendorcode = navigator.Value;

                            break;
                        }
                    case "dhcpoption55":
                        {
                            DhcpOption55 = navigator.Value;
                            break;
                        }
                    case "weight":
                        {
                            if (int.TryParse(navigator.Value, out int x))
                                Weight = x;

                            break;
                        }
                    case "dhcpoptions":
                        {
                            OptionList = navigator.Value; 
                            break;
                        }
                    case "dhcptype":
                        {
                            // "Any" and unknown type names leave MessageType null, so the record
                            // matches every message type. The parse ignores case.
                            if(navigator.Value != "Any" && System.Enum.TryParse(navigator.Value, true,out DhcpV4MessageType e))
                                MessageType = e;
                            break;
                        }
                }
            } while (navigator.MoveToNextAttribute());
        }

        ///<summary>Determine if this finger-print is a match</summary>
        internal bool Match(DhcpV4MessageType? messageType, List<DhcpV4Option> options, int timeToLive)
        {
            // If the caller passes a null messageType, a record with a type set fails here.
            if (MessageType != null && messageType != MessageType)
                return false;

            // Order and repeats count. For example, options with codes 53, 61 and 55 give
            // "53;61;55", which does not equal "53;55;61".
            if (OptionList != "" && !CtreateOption(options).Equals(OptionList))
                return false;

            if (Vendorcode != "" && Vendorcode != IsVendorCode(options))
                return false;

            // A packet TTL of 64 matches only a stored ipttl of 64.
            if (TTL.HasValue && TTL.Value != timeToLive)
                return false;

            // Compares the bytes of the parameter request list joined by commas. For example, data
            // {1,3,6} gives "1,3,6".
            if (DhcpOption55 != "" && GetCodeValue(options) != DhcpOption55)
                return false;

            return true;
        }

        ///<summary>Find Option 55 of a Dhcp-Request call</summary>
        private string GetCodeValue(List<DhcpV4Option> list)
        {
            if (list.Count > 0)
            {
                // If the option appears more than once, the last one is used.
                var result = list.LastOrDefault(y => y.OptionType == DhcpV4OptionType.ParameterList);
                // An absent or empty parameter list gives "", so a record with DhcpOption55 set
                // fails.
                if(result != null && result.Data.Length > 0)
                    return string.Join(",", result.Data);

                return "";
            }

            return "";
        }

        ///<summary>Find the vendor class id of a Dhcp-Request call</summary>
        private string IsVendorCode(List<DhcpV4Option> list)
        {
            if (list.Count > 0)
            {
                // The last ClassId option is decoded to text by ByteConverter.ReadString and
                // compared with Vendorcode.
                var result = list.LastOrDefault(y => y.OptionType == DhcpV4OptionType.ClassId);
                if(result != null)
                    return ByteConverter.ReadString(result.Data);  

                return "";
            }

            return "";
        }

        ///<summary>Combine the Options </summary>
        private string CtreateOption(List<DhcpV4Option> list) 
        {
            if (list.Count > 0)
            {
                // The first code is written with no separator and each later code is prefixed with
                // ";". A single option 53 gives "53".
                string result = ((byte)list[0].OptionType).ToString();
                for(int i = 1; i < list.Count; i++) 
                {
                    result = result + ";" + ((byte)list[i].OptionType).ToString();
                }  

                return result;
            }

            // An empty option list gives "", which never equals a non-empty OptionList.
            return "";
        }
        
    }
}
