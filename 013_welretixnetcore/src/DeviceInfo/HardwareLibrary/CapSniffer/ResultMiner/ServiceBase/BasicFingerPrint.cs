using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.XPath;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>
    /// What a fingerprint entry says about a device (name, OS, device type and vendor), and a match's
    /// Weight. Read from a &lt;fingerprint&gt; node of the fingerprint files (attributes name, os_name,
    /// os_class, os_vendor, os_url, device_type, device_vendor, device_url, lastupdated); the ids are
    /// derived from the names, so entries naming the same OS, device or class share them.
    /// </summary>
    internal class BasicFingerPrint
    {
        public BasicFingerPrint()
        {
        }

        public BasicFingerPrint(XPathNavigator navigator)
        {
            Name = navigator.GetAttribute("name", string.Empty);
            OsName = navigator.GetAttribute("os_name", string.Empty);
            OsClass = navigator.GetAttribute("os_class", string.Empty);
            OsVendor = navigator.GetAttribute("os_vendor", string.Empty);
            Url = navigator.GetAttribute("os_url", string.Empty);
            DeviceType = navigator.GetAttribute("device_type", string.Empty);
            DeviceVendor = navigator.GetAttribute("device_vendor", string.Empty);
            DeviceUrl = navigator.GetAttribute("device_url", string.Empty);
            LastUpdated = DateTime.TryParse(navigator.GetAttribute("lastupdated", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out var updated) ? updated : default;
            NameId = IdOf(Name);
            OsDeviceId = IdOf(OsName);
            OsDeviceGroupId = IdOf(OsClass);
            DeviceNameId = IdOf(DeviceVendor);
            DeviceGroupId = IdOf(DeviceType);
        }

        public string Name { get; set; }
        public string OsName { get; set; }
        public string OsClass { get; set; }
        public string OsVendor { get; set; }
        public string Url { get; set; }
        public string DeviceType { get; set; }
        public string DeviceVendor { get; set; }
        public string DeviceUrl { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>Score of the match that produced this record.</summary>
        public int Weight { get; set; }
        internal Guid NameId { get; set; }
        internal Guid DeviceNameId { get; set; }
        internal Guid DeviceGroupId { get; set; }
        internal Guid OsDeviceId { get; set; }
        internal Guid OsDeviceGroupId { get; set; }

        private static Guid IdOf(string name)
        {
            return string.IsNullOrEmpty(name) ? Guid.Empty : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name.ToLowerInvariant())));
        }
    }
}
