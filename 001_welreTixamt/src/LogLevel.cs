namespace welreTix.amt
{
    /// <summary>
    /// Our LogLevels, based on LOG4NET
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// The info
        /// </summary>
        Info,

        /// <summary>
        /// The warning
        /// </summary>
        Warning,

        /// <summary>
        /// The error
        /// </summary>
        Error,

        /// <summary>
        /// The debug
        /// </summary>
        Debug
    }
}
