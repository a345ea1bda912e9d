using welreTix.netcore.WebAPI;
using System;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    /// <summary>
    /// Holds identity and busy or blocked state for one SSH limit handler; NewTicket is raised to
    /// hand a device ticket to subscribers.
    /// </summary>
    class SshCustomLimitFactory
    {
        #region Atr
        internal bool Blocked { get; set; }
        public event EventHandler<CreateDeviceTicketDto> NewTicket;

        public Guid SSHId { get; internal set; }
        public bool IsBusy { get; internal set; }
        public string DeviceLink { get; internal set; }
        public Guid ServiceId { get; internal set; }
        #endregion
    }
}
