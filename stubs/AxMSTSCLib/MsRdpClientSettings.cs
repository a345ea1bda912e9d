// Stands for the settings objects of the Remote Desktop ActiveX control (MSTSCLib's
// IMsRdpClientAdvancedSettings8 and IMsRdpClientSecuredSettings2), with the members 004 sets.
// The stand-in control reads ClearTextPassword for its logon; the rest are kept as set.
namespace MSTSCLib
{
    public class MsRdpClientAdvancedSettings
    {
        public string ClearTextPassword { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool EnableAutoReconnect { get; set; }
        public int PerformanceFlags { get; set; }
        public bool RedirectDrives { get; set; }
        public bool SmartSizing { get; set; }
        public int EnableWindowsKey { get; set; }
        public int allowBackgroundInput { get; set; }
    }

    public class MsRdpClientSecuredSettings
    {
        public int KeyboardHookMode { get; set; }
    }
}
