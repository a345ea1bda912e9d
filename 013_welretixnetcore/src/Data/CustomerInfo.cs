/*
 * Assignment values for a device, kept as strings, plus device type, mode and three flags; the
 * last five are nullable, so an unset value differs from zero or false.
 */
using System.Reflection;

namespace welreTix.netcore.Data
{
    public class CustomerInfo
    {
        /// <summary>
        /// Every property carries the same attribute, which excludes it from renaming so its name
        /// stays as written.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Retailer { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Customer { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Group { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Mandant { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Order { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public string Assignment { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public int? DeviceType { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public bool? AutoLicense { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public bool? AutoAutomateIt { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public int? ModeType { get; set; }
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public bool? PManagement { get; set; }
    }
}
