namespace welreTix.timetracking.Lib.WebAPI
{
    /// <summary>
    /// Session state of the remote session
    /// </summary>
    internal enum SessionState
    {
        /// <summary>
        /// The portal contact is offline
        /// </summary>
        Offline = 0,

        /// <summary>
        /// The session partner is online
        /// </summary>
        Online = 1,

        /// <summary>
        /// The portal contact is busy
        /// </summary>
        Busy = 2,

        /// <summary>
        /// The portal conact has moved to private
        /// </summary>
        Private = 3,
    }

    /// <summary>
    /// LoginChallengeTypes
    /// </summary>
    internal enum LoginChallengeType
    {
        /// <summary>
        /// Kind of login a challenge belongs to; the explicit values make it clear that these
        /// numbers are fixed.
        /// </summary>
        Other = 0,
        ClientLogin = 1,
        PortalLogin = 2,
        ReaderLogin = 3
    }
}
