/*
 * Holds a router's identity and version details as plain string properties, with no parsing or
 * checking of their values.
 */
namespace welreTix.netcore.SmartHome.HuaweiRouter
{
    public class HuaweiRouterInfo
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string Imei { get; set; }
        public string Iccid { get; set; }
        public string Msisdn { get; set; }
        public string HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public string WebUIVersion { get; set; }
        public string MacAddress1 { get; set; }
        public string SimLockEnable { get; set; }
        public string Numeric { get; set; }
        /// <summary>
        /// Every property stays null until a caller sets it, and SimLockEnable is kept as text
        /// rather than a boolean.
        /// </summary>
        public HuaweiRouterInfo() { }
    }
}
