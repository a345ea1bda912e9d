using System;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore
{
    /// <summary>
    /// NLog-style calls (Info, Error, Debug, Trace, Warn, Fatal) on a Microsoft ILogger, as the
    /// agent's code writes them. The text is logged as it is, not read as a message template.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Trace(this ILogger logger, string message) => Write(logger, LogLevel.Trace, null, message);

        public static void Debug(this ILogger logger, string message) => Write(logger, LogLevel.Debug, null, message);

        public static void Info(this ILogger logger, string message) => Write(logger, LogLevel.Information, null, message);

        public static void Warn(this ILogger logger, string message) => Write(logger, LogLevel.Warning, null, message);

        public static void Warn(this ILogger logger, Exception exception, string message) => Write(logger, LogLevel.Warning, exception, message);

        public static void Error(this ILogger logger, string message) => Write(logger, LogLevel.Error, null, message);

        public static void Error(this ILogger logger, Exception exception, string message) => Write(logger, LogLevel.Error, exception, message);

        public static void Fatal(this ILogger logger, string message) => Write(logger, LogLevel.Critical, null, message);

        public static void Fatal(this ILogger logger, Exception exception, string message) => Write(logger, LogLevel.Critical, exception, message);

        private static void Write(ILogger logger, LogLevel level, Exception exception, string message)
        {
            logger.Log(level, default(EventId), message, exception, (text, ex) => text);
        }
    }
}
