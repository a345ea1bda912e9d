/*
 * Describes one match rule: a soft flag, a name, regex text and a case flag, plus template strings
 * for product, version, info, host name, OS and device type. Every setter except IsIgnoringCase is
 * internal, so only this assembly fills the rule.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.ServiceModule
{
    class SubMatch
    {
        public bool Soft { get; internal set; }
        public string Name { get; internal set; }
        public string Regex { get; internal set; }
        public bool IsIgnoringCase {  get; set; }

        public string ProductTemplate { get; internal set; }
        public string VersionTemplate { get; internal set; }
        public string InfoTemplate { get; internal set; }
        public string HostNameTemplate { get; internal set; }
        public string OsTemplate { get; internal set; }
        public string DeviceType { get; internal set; }
        public List<string> CurrentTemplate { get; internal set; }
        public bool DoAll { get; internal set; }
    }
}
