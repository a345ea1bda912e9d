using System;
using Microsoft.AspNetCore.SignalR.Client;

namespace welreTix.netcore.RequestHelper
{
    /// <summary>
    /// Reconnect timing of the hub connection: the delays between the automatic reconnect
    /// attempts, and whether retrying goes on (Repeat) once those are used up.
    /// </summary>
    public class CustomRetryPolicy : IRetryPolicy
    {
        public bool Repeat { get; set; } = true;

        public TimeSpan[] RetryDelays { get; } = new[]
        {
            TimeSpan.Zero,
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Walks through RetryDelays, then keeps the last delay while Repeat is set; null stops.
        /// </summary>
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            if (retryContext.PreviousRetryCount < RetryDelays.Length)
            {
                return RetryDelays[retryContext.PreviousRetryCount];
            }
            return Repeat ? RetryDelays[RetryDelays.Length - 1] : null;
        }
    }
}
