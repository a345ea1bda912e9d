/*
 * Facility codes stored as byte with explicit numbers; a cast from a parsed byte lands on a named
 * member only for listed values.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    enum Fascility : byte
    {
        Kernel_Messages = 0,
        User_level_messages = 1,
        MailSystem = 2,
        SystemDaemons = 3,
        SecurityOrAuthorizationMessage = 4,
        messagesgeneratedinternallybysyslogd = 5,
        lineprintersubsystem = 6,
        networknewssubsystem = 7,
        UUCPsubsystem = 8,
        ClockDaemon = 9,
        securityorauthorizationmessages = 10,
        FTPDaemon = 11,
        NTPSubsystem = 12,
        logAudit = 13,
        logAlert = 14,
        /// <summary>
        /// After 15 the numbering jumps: the next member, Local, is 0b10100, which is 20, leaving
        /// 16 to 19 unnamed.
        /// </summary>
        ClockDaemonA = 15,

        // Reserved for local use
        Local = 0b10100
    }
}
