/*
 * Plain data holders for what SNMP recognition reports about a device. BasicJsonData carries a
 * subset of BasicData's descriptive strings. BasicData adds version, type, name, endpoint, a
 * credentials flag and printer details, and keeps two extra strings behind get/set methods.
 * GetData flattens most of its fields into one comma-separated line.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using System;
using System.Net;

namespace welreTix.netcore.Controller.Recognizer.SNMP
{
    /// <summary>
    /// Holds only the six descriptive strings, with no version, type, name, endpoint or identifier.
    /// </summary>
    public class BasicJsonData
    {
        public string Location { get; set; }
        public string UpTime { get; set; }
        public string Contract { get; set; }
        public string SysServices { get; set; }
        public string FeaturesJson { get; set; }
        public string Description { get; set; }

    }

    public class BasicData
    {
        /// <summary>
        /// Set and read only through the paired Get/Set methods below; GetData does not include it.
        /// </summary>
        private string _MibString;
        private string _AdditionalData;

        public VersionCode Version { get; set; }
        public BaseType Type { get; set; }
        public string Location { get; set; }
        public string UpTime { get; set; }
        public string Contract { get; set; }
        public string Name { get; set; }
        public IPEndPoint Ip { get; set; }
        public string SysServices { get; set; }
        public bool IsWithCredentials { get; set; }
        public string FeaturesJson { get; set; }
        public string Description { get; set; }      
        /// <summary>
        /// Internal, so it is visible only within this assembly.
        /// </summary>
        internal Guid DeviceId { get; set; }
        /// <summary>
        /// Can stay null; GetData does not include it.
        /// </summary>
        public BasePrinterData PrinterData { get; set; }
        /// <summary>
        /// Writes an unset string as the literal text null, so a missing Location gives
        /// "Location:null". Ip, DeviceId, PrinterData and the two private strings are left out.
        /// </summary>
        public string GetData()
        {
            return "Version:" + Version.ToString() + ", Type:" + Type.ToString() + ", Location:" + (Location != null ? Location : "null")
            + ", UpTime:" + (UpTime != null ? UpTime : "null") + ", Contract:" + (Contract != null ? Contract : "null")
            + ", Name:" + (Name != null ? Name : "null") + ", SysServices:" + (SysServices != null ? SysServices : "null")
            + ", IsWithCredentials:" + IsWithCredentials.ToString()
            + ", FeaturesJson:" + (FeaturesJson != null ? FeaturesJson : "null") + ", Description:" + (Description != null ? Description : "null");
        }
        public string GetMIBString()
        {
            return _MibString;
        }
        public void SetMibString(string mib)
        {
            _MibString = mib;
        }
        public string GetAdditionalData()
        {
            return _AdditionalData;
        }
        public void SetAdditionalData(string data)
        {
            _AdditionalData = data;
        }
    }

    public class BasePrinterData
    {
        public string DeviceModel { get; set; }

        public string DeviceSerialNumber { get; set; }
        public string DeviceFirmWareVersion { get; set; }
    }
}
