using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SshLimitBase
{
    /// <summary>
    /// A custom limit measured by a command or script on a device over SSH.
    /// </summary>
    internal interface ISSHLimit
    {
        Guid ServiceId { get; set; }
        Guid SshId { get; set; }
        string Name { get; set; }
        string Command { get; set; }
        int Position { get; set; }
        byte[] Script { get; set; }
        Guid UserId { get; set; }
        string UserName { get; set; }
        string Value { get; set; }
        bool IsActivState { get; set; }
        WarnLimitsDto CurrWarnLimit { get; set; }
        TimeModel TimePlan { get; set; }

        bool ChangeLimitLevel();
        bool Init(byte[] script);
        bool InitCommand(string command);
        WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent);
    }
}
