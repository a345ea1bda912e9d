using System.Collections.Generic;
using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// One warn limit the limits factory measures on each ping.
    /// </summary>
    public interface ILimit
    {
        bool IsActivState { get; set; }
        bool UseReverseValueOrder { get; set; }
        List<WarnLimitsDto> CurrWarnLimit { get; set; }
        bool ChangeLimitLevel();
        WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent);
    }
}
