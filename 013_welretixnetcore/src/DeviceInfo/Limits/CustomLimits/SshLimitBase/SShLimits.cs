/*
 * Two ISSHLimit implementations that Transformer chooses between. Each keeps the service and SSH
 * ids from its constructor, and callers can set the command, user, value and state properties.
 * Their interface methods give fixed answers.
 */
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using System;
using welreTix.netcore.Data;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SshLimitBase
{
    #region SshValue

    /// <summary>
    /// Built by Transformer for commands without a warn setting, or with one that is not
    /// string-based; its constructors keep the expected value, and no constructor sets Name.
    /// </summary>
    internal class SSHNameLimit : ISSHLimit
    {
        #region Atr
        public Guid SshId { get; set; }
        public string Command { get; set; }
        public int Position { get; set; }
        public byte[] Script { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Reads and writes the private field that the constructors fill.
        /// </summary>
        public string Value { get => value; set => this.value = value; }
        public bool IsActivState { get; set; }
        public WarnLimitsDto CurrWarnLimit { get; set; }
        public Guid ServiceId { get; set; }
        public string Name { get; set; }


        private string value;
        private int? limitValue;
        private WarnLimitListDto warn;
        public TimeModel TimePlan { get; set; }
        #endregion
        #region ctor
        /// <summary>
        /// Used when the command has no warn setting.
        /// </summary>
        public SSHNameLimit(Guid serviceId, Guid sshId, string value, int? limitValue, int? reportValue, TimeModel model = null)
        {
            ServiceId = serviceId;
            SshId = sshId;
            this.value = value;
            this.limitValue = limitValue;
        }

        /// <summary>
        /// Used when a warn setting exists; it is kept in warn.
        /// </summary>
        public SSHNameLimit(Guid serviceId, Guid sshId, string value, int? limitValue, WarnLimitListDto warn, TimeModel model = null)
        {
            ServiceId = serviceId;
            SshId = sshId;
            this.value = value;
            this.limitValue = limitValue;
            this.warn = warn;
        }

        #endregion
        #region Func

        /// <summary>
        /// ChangeLimitLevel, Init and InitCommand answer false here without looking at their
        /// arguments.
        /// </summary>
        public bool ChangeLimitLevel() => false;
        public bool Init(byte[] script) => false;
        public bool InitCommand(string command) => false;

        /// <summary>
        /// Always answers null.
        /// </summary>
        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent) => null;

        #endregion

    }

    /// <summary>
    /// Chosen by Transformer when the warn setting has CurrentValue 0 and at least one threshold
    /// with a ValueString; its constructor keeps the ids and the name.
    /// </summary>
    internal class SShValueLimit : ISSHLimit
    {
        public TimeModel TimePlan { get; set; }

        #region ctor

        public SShValueLimit(Guid serviceId, Guid sshId, string name, int? limitValue, int? reportValue, WarnLimitListDto warn, TimeModel plan = null)
        {
            ServiceId = serviceId;
            SshId = sshId;
            Name = name;
        }
        #endregion

        public Guid ServiceId { get; set; }
        public Guid SshId { get; set; }
        public string Name { get; set; }
        public string Command { get; set; }
        public int Position { get; set; }
        public byte[] Script { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Value { get; set; }
        public bool IsActivState { get; set; }
        public WarnLimitsDto CurrWarnLimit { get; set; }

        /// <summary>
        /// These members answer false or null, as in SSHNameLimit.
        /// </summary>
        public bool ChangeLimitLevel() => false;

        public bool Init(byte[] script) => false;

        public bool InitCommand(string command) => false;

        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent) => null;
    }

    #endregion
}
