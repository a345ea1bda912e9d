namespace welreTix.netcore.DeviceInfo.HardwareLibrary.HttptracerLogger
{
    /// <summary>
    /// Sync log interface.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Sends log to file or console.
        /// </summary>
        /// <param name="message"> Log string message. </param>
        void Log(string message);
    }
}
