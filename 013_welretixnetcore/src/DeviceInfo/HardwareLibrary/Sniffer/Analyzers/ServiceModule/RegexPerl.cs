/*
 * Holds a pattern string with case-ignore and match-all flags, settable only inside the assembly.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.ServiceModule
{
    class RegexPerl
    {
        public string Match {  get; internal set; }
        public bool IgnoreCases { get; internal set; }
        public bool MatchAll { get; internal set; }
    }
}
