using System.Collections.Generic;
using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Owns the warn limits of a platform: measures them on Ping and gives the configured limits whose level rose.
    /// </summary>
    public interface IFactory
    {
        void Ping();
        List<WarnLimitsDto> GetWarnLimitsToSend(List<WarnLimitsDto> new_Limits);
    }
}
